/*
 * Describes a filter toggle for one plot status, with its name, an on flag and a System.Drawing
 * color.
 */
using System.Drawing;

namespace BraviLor.Scripts.Models.Property
{
    public class PlotStatusFilter
    {
        private bool _isOn;
        public string FilterName { get; set; }
        public int Status { get; set; }
        public bool IsOn;

        public Color Color { get; set; }
    }
}
