/*
 * Bundles Unity's pointer down, enter, exit and up handler interfaces into one.
 */
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.Views.Navigation.List
{
    public interface IListNavigationEventHandler : IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
    {
    }
}
