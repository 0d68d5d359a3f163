/*
 * Holds one captcha choice as a numeric value and its display text.
 */
namespace TalmeNix.Api.Dto.Entities
{
    public class CaptchaAlternative
    {
        public int value;
        public string text;
    }
}
