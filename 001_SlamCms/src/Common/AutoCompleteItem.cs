/*
 * Plain data holder pairing a label string with a value string.
 */
namespace SlamCms.Common
{
    public class AutoCompleteItem
    {
        public string label { get; set; }
        public string value { get; set; }
    }
}
