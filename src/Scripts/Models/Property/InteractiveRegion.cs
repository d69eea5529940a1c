/*
 * Describes a rectangle with position and size that targets a plot or container by id, and can
 * hold a direct Plot reference.
 */
namespace BraviLor.Scripts.Models.Property
{
    public class InteractiveRegion
    {
        private Plot _targetPlot;

        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsTargetAContainer { get; set; }
        public int TargetId { get; set; }

        public Plot TargetPlot;

        /// <summary>
        /// Copies every value, but the copy shares the same TargetPlot object as the original.
        /// </summary>
        public InteractiveRegion Clone()
        {
            return new InteractiveRegion()
            {
                TargetId = TargetId,
                PositionX = PositionX,
                PositionY = PositionY,
                Height = Height,
                Width = Width,
                IsTargetAContainer = IsTargetAContainer,
                TargetPlot = TargetPlot,
            };
        }
    }
}
