// Stand-ins for Unity's UI (UnityEngine.UI Image, Slider, Button; UnityEngine.Events.UnityEvent)
// and TextMeshPro (TMPro). They hold their values; the host program shows them and plays the user.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] float m_Value;
        /// <summary>Raised when the user drags the slider, not when code sets the value.</summary>
        public UnityEvent onValueChanged { get; } = new UnityEvent();
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        /// <summary>-1 while a placeholder shows.</summary>
        public int value;
    }
}
