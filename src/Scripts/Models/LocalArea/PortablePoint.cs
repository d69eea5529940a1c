/*
 * Holds a pair of doubles as public x and y fields, which the constructor sets together.
 */
namespace BraviLor.Scripts.Models.LocalArea
{
    public class PortablePoint
    {
        public double x;
        public double y;

        public PortablePoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
