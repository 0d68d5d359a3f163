/*
 * Pairs one text key with its value, as listed in a language response.
 */
namespace TalmeNix.Api.Dto.Entities
{
    public class LanguageItem
    {
        public string key;
        public string value;
    }
}
