// Stand-in for UnityEngine.UI.Button: a click (IPointerClickHandler, as the EventSystem sends it)
// invokes the listeners of its onClick event.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : UIBehaviour, IPointerClickHandler
    {
        public ButtonClickedEvent onClick { get; } = new();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled)
                onClick.Invoke();
        }

        public class ButtonClickedEvent
        {
            private readonly List<Action> _listeners = new();

            public void AddListener(Action call) => _listeners.Add(call);
            public void RemoveListener(Action call) => _listeners.Remove(call);

            public void Invoke()
            {
                foreach (Action listener in _listeners.ToArray())
                    listener();
            }
        }
    }
}
