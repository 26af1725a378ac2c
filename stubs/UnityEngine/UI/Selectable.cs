// Stand-in for Unity UI's Selectable, Button and Toggle/ToggleGroup (stubs/UnityEngine/UI): state and working UnityEvents, no input handling.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public Image image => GetComponent<Image>();

        /// <summary>Only highlights the control in the engine; nothing here is drawn, so nothing changes.</summary>
        public void Select()
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>Groups the toggles below its own object.</summary>
    public class ToggleGroup : MonoBehaviour
    {
        public IEnumerable<Toggle> ActiveToggles() => GetComponentsInChildren<Toggle>().Where(t => t.isOn);
    }
}
