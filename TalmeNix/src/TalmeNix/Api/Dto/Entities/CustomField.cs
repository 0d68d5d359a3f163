/*
 * Describes one custom form field: label, type, default and current value, list items, required
 * flag and sort order.
 */
namespace TalmeNix.Api.Dto.Entities
{
    public class CustomField
    {
        public string customfieldid;
        public string defaultvalue;
        public string description;
        public string label;
        public string listitems;
        public bool? required;
        public string type;
        public int? sortorder;
        public string value;
    }
}
