/*
 * One toggleable availability-status filter. Only IsOn raises change notifications, and
 * FilterViewModel uses them to mark its filter dirty.
 */
using UnityEngine;

namespace BraviLor.Scripts.ViewModels
{
    public class PlotStatusFilter : ViewModel<PlotStatusFilter>
    {
        private bool _isOn;
        
        public string FilterName { get; set; }
        
        public int Status { get; set; }
        
        public bool IsOn
        {
            get => _isOn;
            set => SetProperty(ref _isOn, value);
        }

        public Color Color { get; set; }
    }
}
