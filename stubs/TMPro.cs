// Stand-in for TextMesh Pro (TMPro): text and input fields as plain data; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions
{
    Left,
    Bottom
}

public enum TextWrappingModes
{
    NoWrap
}

public enum TextOverflowModes
{
    Overflow,
    Ellipsis
}

public class TMP_Text : Graphic
{
    public string text = "";
    public float fontSize = 36f;
    public bool enableAutoSizing;
    public bool richText = true;
    public TextAlignmentOptions alignment;
    public TextWrappingModes textWrappingMode;
    public TextOverflowModes overflowMode;

    public float alpha { get => color.a; set => color = color with { a = value }; }

    /// <summary>Half the font size a character, on one line.</summary>
    public Vector2 GetPreferredValues(string text) => new(text.Length * fontSize / 2f, fontSize);
}

public class TextMeshProUGUI : TMP_Text
{
}

public class TMP_InputField : MonoBehaviour
{
    public string text = "";
    public int characterLimit;
    public bool interactable = true;
    public bool onFocusSelectAll = true;

    public bool isFocused { get; private set; }

    public void ActivateInputField() => isFocused = true;
    public void DeactivateInputField() => isFocused = false;
}
