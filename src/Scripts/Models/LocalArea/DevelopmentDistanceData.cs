/*
 * Pairs a starting point of interest with a route's length, time and icon, all kept as text.
 */
namespace BraviLor.Scripts.Models.LocalArea
{
    public class DevelopmentDistanceData
    {
        public PointOfInterest StartPoint { get; set; }
        public string Length { get; set; }
        public string Time { get; set; }
        public string RouteIcon { get; set; }
    }
}
