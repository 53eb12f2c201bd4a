// Stand-in for Unity's uGUI (UnityEngine.UI), its events and TextMeshPro (TMPro): property holders,
// except that the controls raise their change events as Unity's do. Nothing is drawn or laid out.
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private Action<T0> _calls;

        public void AddListener(Action<T0> call) => _calls += call;
        public void Invoke(T0 arg0) => _calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic { }

    public class GraphicRaycaster : Component { }

    public class RectMask2D : Component { }

    public class CanvasScaler : Component
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
    }

    public class ScrollRect : Component
    {
        public enum MovementType { Clamped }

        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }
        public bool horizontal { get; set; }
        public bool vertical { get; set; }
        public MovementType movementType { get; set; }
        public float scrollSensitivity { get; set; }
    }

    public class GridLayoutGroup : Component
    {
        public enum Corner { UpperLeft }
        public enum Axis { Horizontal }
        public enum Constraint { FixedColumnCount }

        public Vector2 cellSize { get; set; }
        public Vector2 spacing { get; set; }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public TextAnchor childAlignment { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; }
    }

    public class ContentSizeFitter : Component
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class Toggle : Component
    {
        private bool _isOn;

        public Graphic graphic { get; set; }
        public UnityEvent<bool> onValueChanged { get; } = new();

        public bool isOn
        {
            get => _isOn;
            set
            {
                // The graphic is left untouched here, while Unity fades it in or out.
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Component
    {
        private float _value;

        /// <summary>
        /// Changing minValue, maxValue or wholeNumbers doesn't re-clamp value here, as Unity does,
        /// and fillRect never moves.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public RectTransform fillRect { get; set; }
        public UnityEvent<float> onValueChanged { get; } = new();

        /// <summary>
        /// Kept between minValue and maxValue, and whole when wholeNumbers is set.
        /// </summary>
        public float value
        {
            get => _value;
            set
            {
                value = Math.Clamp(value, minValue, maxValue);
                if (wholeNumbers) value = MathF.Round(value);
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }

    public enum FontStyles { Normal, Bold }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public FontStyles fontStyle { get; set; }
    }

    public class TMP_InputField : UnityEngine.Component
    {
        public string text { get; set; } = "";
        public TextMeshProUGUI textComponent { get; set; }
        /// <summary>
        /// Raised with the text when the player finishes editing.
        /// </summary>
        public UnityEvent<string> onEndEdit { get; } = new();
    }
}
