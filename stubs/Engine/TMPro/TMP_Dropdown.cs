// Stand-in for TextMesh Pro's TMP_Dropdown: its options and chosen value; choosing another value
// invokes the listeners of onValueChanged. Nothing renders the list.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace TMPro
{
    public class TMP_Dropdown : UIBehaviour
    {
        private List<OptionData> _options = new();
        private int _value;

        public List<OptionData> options
        {
            get => _options;
            set => _options = value ?? new List<OptionData>();
        }

        public DropdownEvent onValueChanged { get; } = new();

        public int value
        {
            get => _value;
            set
            {
                // With no options the value is kept as given and listeners hear it, whereas
                // TMP_Dropdown at play time ignores the set then.
                int chosen = _options.Count > 0 ? Math.Clamp(value, 0, _options.Count - 1) : value;
                if (chosen == _value)
                    return;
                _value = chosen;
                onValueChanged.Invoke(chosen);
            }
        }

        [Serializable]
        public class OptionData
        {
            public string text;
        }

        public class DropdownEvent
        {
            private readonly List<Action<int>> _listeners = new();

            public void AddListener(Action<int> call) => _listeners.Add(call);
            public void RemoveListener(Action<int> call) => _listeners.Remove(call);

            public void Invoke(int value)
            {
                foreach (Action<int> listener in _listeners.ToArray())
                    listener(value);
            }
        }
    }
}
