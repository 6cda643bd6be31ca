// Stand-in for the Unity engine: the UI components (UnityEngine.UI) and their events
// (UnityEngine.Events). Nothing is drawn; the host presses and types through these members.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Clone();
    }

    public class UnityEvent : UnityEventBase
    {
        private List<Action> listeners = new List<Action>();

        public void AddListener(Action call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (Action call in listeners.ToArray()) call();
        }

        internal override UnityEventBase Clone()
        {
            var clone = (UnityEvent)MemberwiseClone();
            clone.listeners = new List<Action>(listeners);
            return clone;
        }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        private List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T value)
        {
            foreach (Action<T> call in listeners.ToArray()) call(value);
        }

        internal override UnityEventBase Clone()
        {
            var clone = (UnityEvent<T>)MemberwiseClone();
            clone.listeners = new List<Action<T>>(listeners);
            return clone;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        /// <summary>
        /// Reads the Image on this same object; Unity's Selectable.image instead returns the target
        /// graphic as an Image, which can sit on another object.
        /// </summary>
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Toggle : Selectable
    {
        private bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            on = value;
        }

        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// A plain field: assigning it raises no event, whereas Unity's InputField.text setter
        /// raises onValueChanged.
        /// </summary>
        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();

        public class SubmitEvent : UnityEvent<string>
        {
        }
    }

    public class Dropdown : Selectable
    {
        private int selected;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => selected;
            set
            {
                // Unlike Unity, the value is neither clamped to the option indices nor ignored
                // while the option list is empty.
                if (selected != value)
                {
                    selected = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            selected = input;
        }

        public void ClearOptions()
        {
            options.Clear();
            selected = 0;
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
        }

        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        public Vector2 velocity;
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize;
    }
}
