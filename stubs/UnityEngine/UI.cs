// Stand-in for the Unity engine's UI (UnityEngine.UI) and events (UnityEngine.Events): plain components that keep
// their values and fire their events as Unity fires them. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Components keep their settings as plain fields, and only Toggle, Slider and InputField do
    /// work in their setters. The event classes hold listeners in a list, invoke a snapshot of it,
    /// and can copy themselves with each delegate's target mapped through a function.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy(Func<object, object> target);

        // A call on an object of the copied hierarchy goes to its copy, as a prefab's wired calls do.
        internal static T Remap<T>(T call, Func<object, object> target) where T : Delegate
        {
            object to = call.Target == null ? null : target(call.Target);
            return to == call.Target ? call : (T)Delegate.CreateDelegate(typeof(T), to, call.Method);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { _calls.Add(call); }
        public void RemoveListener(UnityAction call) { _calls.Remove(call); }
        public void RemoveAllListeners() { _calls.Clear(); }
        public void Invoke() { foreach (UnityAction a in _calls.ToArray()) a(); }
        internal override UnityEventBase Copy(Func<object, object> target)
        {
            var e = (UnityEvent)MemberwiseClone();
            e._calls = _calls.ConvertAll(a => Remap(a, target));
            return e;
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _calls.Remove(call); }
        public void RemoveAllListeners() { _calls.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in _calls.ToArray()) a(arg0); }
        internal override UnityEventBase Copy(Func<object, object> target)
        {
            var e = (UnityEvent<T0>)MemberwiseClone();
            e._calls = _calls.ConvertAll(a => Remap(a, target));
            return e;
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Outline : Behaviour
    {
        public Color effectColor = Color.black;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Found with GetComponent and read-only in this stub, unlike Unity, where it is the target
        /// graphic cast to Image and can be set.
        /// </summary>
        public Image image { get { return GetComponent<Image>(); } }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get { return _isOn; }
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float _value;
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (_value == v) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = "";
        public Text textComponent;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public string text
        {
            get { return _text; }
            set { _text = value ?? ""; if (textComponent != null) textComponent.text = _text; }
        }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        /// <summary>
        /// These are plain stored values here: setting them moves no content, unlike Unity, which
        /// computes them from the content's bounds.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float horizontalNormalizedPosition { get; set; }
    }
}
