// Stand-in for Unity's UI types (not the engine): UnityEngine.UI Graphic, Image, Text, Selectable,
// Slider and Toggle; UnityEngine.Events UnityEvent<T>; and a blank Sprite. Nothing is drawn:
// the elements keep their text, colour, sprite and fill, and the controls call their listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>A blank placeholder image.</summary>
    public class Sprite : Object
    {
        public static Sprite Create(string name) => new Sprite { name = name };
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent<T0>
    {
        // A listener on a component keeps its target as a field, so Instantiate remaps it to the
        // clone, as Unity does with listeners set in the inspector.
        [Serializable]
        private class Listener
        {
            public Object target;
            public UnityAction<T0> call;
        }

        private List<Listener> listeners = new List<Listener>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(new Listener { target = call.Target as Object, call = call });
        }

        public void Invoke(T0 arg0)
        {
            foreach (Listener l in listeners.ToArray())
            {
                UnityAction<T0> call = l.call;
                if (!ReferenceEquals(l.target, null) && !ReferenceEquals(l.target, call.Target))
                    call = (UnityAction<T0>)Delegate.CreateDelegate(typeof(UnityAction<T0>), l.target, call.Method);
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        [SerializeField] private float m_FillAmount = 1f;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        /// <summary>Stub-only: the element last selected (Unity keeps this in its event system).</summary>
        public static Selectable current { get; private set; }

        public void Select() { current = this; }
    }

    public class Slider : Selectable
    {
        public float minValue = 0f;
        public float maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        [SerializeField] private float m_Value;

        /// <summary>Clamped to min..max; the listeners are called only when the value changes.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        [SerializeField] private bool m_IsOn;

        /// <summary>The listeners are called only when the value changes.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (value == m_IsOn) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
