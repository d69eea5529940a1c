/*
 * A mutable value pair of latitude and longitude as doubles, both zero by default.
 */
namespace BraviLor.Scripts.Models.LocalArea
{
    public struct BasicGeoposition
    {
        public double Latitude;
        public double Longitude;
    }
}
