// Stand-in for Jotunn's custom localization: translations go into the game's word table.
using System.Collections.Generic;

namespace Jotunn.Entities;

public class CustomLocalization
{
    /// <summary>Words of the language the game shows are added to Localization.instance.</summary>
    public void AddTranslation(ref string language, Dictionary<string, string> tokenValue)
    {
        if (language != Localization.instance.GetSelectedLanguage())
        {
            return;
        }
        foreach (KeyValuePair<string, string> word in tokenValue)
        {
            Localization.instance.AddWord(word.Key, word.Value);
        }
    }
}
