namespace TalroVel.Api
{
    /// <summary>
    /// Statuses that a Dorvelix reply names in responsestatus.
    /// </summary>
    public enum DorvelixStatusEnum
    {
        OK = 0,
        UnknownError = 1001,
        InputParameterMissing
    }
}
