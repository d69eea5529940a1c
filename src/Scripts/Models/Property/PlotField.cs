/*
 * Holds one custom field shown for a plot: its field id, label, value text and whether it shows
 * currency.
 */
namespace BraviLor.Scripts.Models.Property
{
    public class PlotField
    {
        public int CustomFieldId { get; set; }
        public string DisplayName { get; set; }
        public string FieldValue { get; set; }
        public bool DisplaysCurrency { get; set; }
    }
}
