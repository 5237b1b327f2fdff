/*
 * Connects the game's text input to one named object: GetText returns the current name, and
 * SetText applies the typed name unless the dialog locks it, then saves the dialog's checkboxes.
 */
using UnityEngine;

namespace NameMoreThings;

/// <summary>
/// The text receiver behind the name box.
/// </summary>
internal class NameReceiver : TextReceiver
{
  private readonly NamedObject _target;

  public NameReceiver(NamedObject target)
  {
    _target = target;
  }

  public string GetText()
  {
    return !_target ? "" : _target.DisplayName;
  }

  public void SetText(string text)
  {
    if (!_target || !_target.IsValid)
      return;

    if (!NameDialog.NameLocked && text != _target.DisplayName)
      _target.SetName(text);

    // Runs even when the name is locked or unchanged, so toggling alone still saves the
    // preferences.
    DisplayPrefs.Set(_target.Uid, NameDialog.ShowNameChecked, NameDialog.ShowOnMapChecked);
  }
}
