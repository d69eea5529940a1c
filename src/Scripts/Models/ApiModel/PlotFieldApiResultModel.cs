/*
 * Carries one custom field of a plot as a display name and text value, plus a currency flag.
 */
namespace BraviLor.Scripts.Models.ApiModel
{
    public class PlotFieldApiResultModel
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string FieldValue { get; set; }
        public bool DisplaysCurrency { get; set; }
    }
}
