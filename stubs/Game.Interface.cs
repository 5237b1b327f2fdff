// Stand-in for the game's input, text, map and HUD classes and its helpers (global namespace).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GUIFramework;
using Splatform;
using TMPro;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>FNV-1a over the characters: the same on every machine and run.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }

    public static string RemoveRichTextTags(this string str) => Regex.Replace(str, "<[^>]*>", "");
}

public static class Utils
{
    private static readonly Random s_random = new();

    public static Camera GetMainCamera() => Camera.main;
    public static Vector3 WorldToScreenPointScaled(Camera camera, Vector3 point) => camera.WorldToScreenPoint(point);

    public static long GenerateUID()
    {
        long uid;
        do
        {
            uid = s_random.NextInt64(long.MinValue, long.MaxValue);
        }
        while (uid == 0L);
        return uid;
    }
}

/// <summary>Masks each word of its list with asterisks; the list is empty until filled.</summary>
public static class CensorShittyWords
{
    public static readonly HashSet<string> m_censoredWords = new(StringComparer.OrdinalIgnoreCase);

    public static string FilterUGC(string text, UGCType type, PlatformUserID user)
    {
        return Regex.Replace(text, @"\w+", m => m_censoredWords.Contains(m.Value) ? new string('*', m.Length) : m.Value);
    }
}

/// <summary>Buttons by name: added buttons follow their key, gamepad buttons are pressed by name.</summary>
public class ZInput
{
    private readonly Dictionary<string, Func<KeyCode>> m_buttons = new();

    public static readonly ZInput instance = new();
    /// <summary>Set by the host.</summary>
    public static bool m_gamepadActive;
    public static bool m_nonClassicFunctionality;

    public static bool IsGamepadActive() => m_gamepadActive;
    public static bool IsNonClassicFunctionality() => m_nonClassicFunctionality;

    public static bool GetButtonDown(string name)
    {
        return Input.GetButtonDown(name) || instance.m_buttons.TryGetValue(name, out Func<KeyCode> key) && Input.GetKeyDown(key());
    }

    public void AddButton(string name, Func<KeyCode> key) => m_buttons[name] = key;

    public string GetBoundKeyString(string name, bool emptyNoneKey = false)
    {
        if (!m_buttons.TryGetValue(name, out Func<KeyCode> key))
        {
            return "";
        }
        return key() == KeyCode.None && emptyNoneKey ? "" : key().ToString();
    }
}

public class Localization
{
    private readonly Dictionary<string, string> m_words = new();

    public static readonly Localization instance = new();
    public string m_language = "English";

    public string GetSelectedLanguage() => m_language;
    public void AddWord(string key, string text) => m_words[key] = text;

    /// <summary>"$token" words found in the table are replaced; others stay.</summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft,
        Center
    }

    public static MessageHud instance;
    public string m_lastMessage;

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => m_lastMessage = text;
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

/// <summary>The game's text box: a panel with a topic and a field; Enter hands the text to the
/// receiver.</summary>
public class TextInput : MonoBehaviour
{
    private TextReceiver m_queuedSign;

    public static TextInput instance;
    public GameObject m_panel;
    public TMP_Text m_topic;
    public GuiInputField m_inputField;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_panel.activeSelf;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_panel.SetActive(true);
        m_topic.text = Localization.instance.Localize(topic);
        m_inputField.text = sign.GetText();
        m_inputField.characterLimit = charLimit;
        m_inputField.ActivateInputField();
    }

    private void Update()
    {
        if (IsVisible() && Input.GetKeyDown(KeyCode.Return))
        {
            m_panel.SetActive(false);
            m_inputField.DeactivateInputField();
            m_queuedSign.SetText(m_inputField.text);
        }
    }
}

public class Minimap : MonoBehaviour
{
    public enum MapMode
    {
        None,
        Small,
        Large
    }

    public enum PinType
    {
        Icon3,
        None
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public Sprite m_icon;
        public bool m_save;
        public bool m_checked;
    }

    public static Minimap instance;
    public MapMode m_mode = MapMode.Small;
    public List<PinData> m_pins = new();
    public Dictionary<PinType, Sprite> m_icons = new();
    /// <summary>Set when pins change, so the map redraws them.</summary>
    public bool m_pinUpdateRequired;

    private void Awake() => instance = this;

    private void Update() => UpdateDynamicPins(Time.deltaTime);

    /// <summary>The game's own moving pins (players, pings) are not stood in for.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateDynamicPins(float dt)
    {
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        PinData pin = new PinData { m_pos = pos, m_type = type, m_name = name, m_save = save, m_checked = isChecked };
        m_pins.Add(pin);
        m_pinUpdateRequired = true;
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
        m_pinUpdateRequired = true;
    }

    public Sprite GetSprite(PinType type) => m_icons.GetValueOrDefault(type);
}

/// <summary>The HUD over creatures: a root for the huds and a base hud with a "Name" text to copy.</summary>
public class EnemyHud : MonoBehaviour
{
    public static EnemyHud instance;
    public GameObject m_hudRoot;
    public GameObject m_baseHud;

    private void Awake() => instance = this;

    /// <summary>The game's own creature huds are not stood in for.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
    }
}
