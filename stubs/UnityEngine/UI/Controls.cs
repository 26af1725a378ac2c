// Stand-in for Unity UI's Slider, Scrollbar, ScrollRect, Dropdown and InputField (stubs/UnityEngine/UI): values kept in range, changes raised through UnityEvents.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float current;
        float max = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                this.value = current;
            }
        }

        public float value
        {
            get => current;
            set
            {
                // The lower bound is always 0 here, whereas Unity's Slider clamps to its minValue,
                // which is 0 unless changed; this stub has no minValue.
                var clamped = Mathf.Clamp(value, 0f, max);
                if (clamped == current)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        float current;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get => current;
            set
            {
                var clamped = Mathf.Clamp01(value);
                if (clamped == current)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        float horizontal;

        public float horizontalNormalizedPosition { get => horizontal; set => horizontal = Mathf.Clamp01(value); }
    }

    /// <summary>A list of option texts and the chosen index; without options any index from 0 up is kept.</summary>
    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        readonly List<string> options = new List<string>();
        int current;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => current;
            set
            {
                // While there are no options, Unity's Dropdown ignores a new value at play time,
                // whereas this stub keeps any value that is not negative.
                var clamped = options.Count > 0 ? Mathf.Clamp(value, 0, options.Count - 1) : Mathf.Max(value, 0);
                if (clamped == current)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
        }

        public void AddOptions(List<string> options) => this.options.AddRange(options);
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string current = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get => current;
            set
            {
                var newText = value ?? "";
                if (newText == current)
                {
                    return;
                }
                current = newText;
                onValueChanged.Invoke(newText);
            }
        }
    }
}
