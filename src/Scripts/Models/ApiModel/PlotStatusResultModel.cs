/*
 * Holds a plot status id, name and colour as received from the API.
 */
using JetBrains.Annotations;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class PlotStatusResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }
}
