/*
 * Holds the id, number and name shared by plots and plot containers, plus a filter-boundary flag.
 */
namespace BraviLor.Scripts.Models.Property
{
    public class PlotBase
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }

        public bool IsInFilterBoundary { get; set; }

        private bool _isInFilterBoundary = true;
    }
}
