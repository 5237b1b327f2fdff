// Stand-in for Unity's UI (UnityEngine.UI): the graphics and the toggle that the naming dialog
// builds, as plain data; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public Color color = new(1f, 1f, 1f, 1f);
    public Material material;
    public bool raycastTarget = true;

    public RectTransform rectTransform => (RectTransform)transform;
}

public class Image : Graphic
{
    public enum Type
    {
        Simple,
        Sliced
    }

    public Sprite sprite;
    public Type type;
    public bool fillCenter = true;
    public float pixelsPerUnitMultiplier = 1f;
}

public struct Navigation
{
    public enum Mode
    {
        None,
        Automatic
    }

    public Mode mode;
}

public class Toggle : MonoBehaviour
{
    public class ToggleEvent
    {
        private readonly List<Action<bool>> _listeners = new();

        public void AddListener(Action<bool> listener) => _listeners.Add(listener);

        public void Invoke(bool value)
        {
            foreach (Action<bool> listener in _listeners.ToArray())
            {
                listener(value);
            }
        }
    }

    private bool _isOn;

    public Graphic targetGraphic;
    public Graphic graphic;
    /// <summary>
    /// A new toggle's navigation mode is None here, whereas Unity's selectables start as Automatic.
    /// </summary>
    public Navigation navigation;
    public ToggleEvent onValueChanged = new();

    /// <summary>A change fires onValueChanged, as a click does.</summary>
    public bool isOn
    {
        get => _isOn;
        set
        {
            // Unity's toggle also fades graphic in or out on a change, but this one only stores
            // the value and notifies.
            if (_isOn != value)
            {
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public void SetIsOnWithoutNotify(bool value) => _isOn = value;
}
