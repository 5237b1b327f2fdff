// Stand-in for the game's GUI framework (GUIFramework): its input field is TextMesh Pro's.
using TMPro;

namespace GUIFramework;

public class GuiInputField : TMP_InputField
{
}
