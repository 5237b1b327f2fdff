// Stand-in for Jotunn's managers: buttons reach the game's input, translations its localization,
// and the two style calls give a plain look, since a stand-in has none of Jotunn's.
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers;

public class InputManager
{
    public static InputManager Instance { get; } = new();

    /// <summary>The game's input knows the button by name and reads its key from the config entry
    /// each time, so a changed key takes effect at once.</summary>
    public void AddButton(string modGuid, ButtonConfig button)
    {
        ZInput.instance.AddButton(button.Name, () => button.Config.Value);
    }
}

public class LocalizationManager
{
    public static LocalizationManager Instance { get; } = new();

    public CustomLocalization GetLocalization() => new();
}

public class GUIManager
{
    private static readonly Color Wood = new(0.45f, 0.3f, 0.18f, 1f);
    private static readonly Color Gold = new(1f, 0.8f, 0.35f, 1f);

    public static GUIManager Instance { get; } = new();

    public void ApplyWoodpanelStyle(Transform transform)
    {
        Image image = transform.GetComponent<Image>() ?? transform.gameObject.AddComponent<Image>();
        image.color = Wood;
    }

    public void ApplyToogleStyle(Toggle toggle)
    {
        toggle.targetGraphic.color = Wood;
        toggle.graphic.color = Gold;
    }
}
