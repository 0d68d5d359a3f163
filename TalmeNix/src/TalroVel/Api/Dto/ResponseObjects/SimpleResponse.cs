/*
 * Response wrapping one string; the parameterless constructor leaves it null.
 */
namespace TalroVel.Api.Dto.ResponseObjects
{
  public class SimpleResponse : BaseResponse
  {
    public string data;

    public SimpleResponse()
    {
    }

    public SimpleResponse(string data)
    {
      this.data = data;
    }
  }
}
