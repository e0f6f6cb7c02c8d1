// Stand-in for the Unity engine (UnityEngine.UI): Text, Image, Toggle, Slider and LayoutRebuilder (no layout engine).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
    }

    public class Text : Graphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";

        [field: SerializeField]
        public int fontSize { get; set; } = 14;

        // Half the font size a character of the longest line.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines()) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight => Lines().Length * fontSize;

        private string[] Lines()
        {
            return (text ?? "").Replace("\r", "").Split('\n');
        }
    }

    public class Image : Graphic
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }
    }

    public class Selectable : Behaviour
    {
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool on;

        public ToggleEvent onValueChanged = new ToggleEvent();

        // Fires onValueChanged only on a change.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            on = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The event data is ignored, so any button toggles; Unity's Toggle reacts only to the
            // left button and only when interactable.
            if (enabled && gameObject.activeInHierarchy) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float min, max = 1, current;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                this.value = current;
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                this.value = current;
            }
        }

        // Clamped to [minValue, maxValue]; fires onValueChanged only on a change.
        public float value
        {
            get { return current; }
            set
            {
                float v = value < min ? min : value > max ? max : value;
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity recalculates the layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
