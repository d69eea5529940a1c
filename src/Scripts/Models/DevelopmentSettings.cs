/*
 * Carries a currency string and two boolean toggles, which default to null and false.
 */
namespace BraviLor.Scripts.Models
{
    public class DevelopmentSettings
    {
        public string Currency { get; set; }
        public bool ShouldAvailabilityListsOpenPlotDetail { get; set; }
        public bool IsDefaultLocalAreaToggleStatusOn { get; set; }
    }
}
