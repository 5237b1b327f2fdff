using System;
using System.Text;
using Splatform;

namespace NameMoreThings;

internal static class NameData
{
    /// <summary>
    /// Stable hashes, so the keys are the same on every machine and across saves.
    /// </summary>
    public static readonly int NameKey = "NameMoreThings_Name".GetStableHashCode();
    public static readonly int AuthorKey = "NameMoreThings_Author".GetStableHashCode();
    public static readonly int UidKey = "NameMoreThings_Uid".GetStableHashCode();

    /// <summary>Trim + strip control characters + rich text + configured length cap.</summary>
    public static string Sanitize(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return "";
        }

        StringBuilder sb = new StringBuilder(name.Length);
        foreach (char c in name)
        {
            // Control characters become spaces instead of being dropped, so words around a newline
            // stay apart.
            sb.Append(char.IsControl(c) ? ' ' : c);
        }

        string s = sb.ToString().RemoveRichTextTags().Trim();
        int limit = ModConfig.MaxNameLength.Value;
        // The cap applies after trimming and tag removal. Example: limit 20 with a high surrogate
        // at index 19 keeps 19 characters.
        if (s.Length > limit)
        {
            // Don't split a surrogate pair.
            if (char.IsHighSurrogate(s[limit - 1]))
            {
                limit--;
            }

            s = s.Substring(0, limit).TrimEnd();
        }

        return s;
    }

    /// <summary>Render a stored name for display: the user-generated-content
    /// filter runs for the author's platform user (none when the author is
    /// unknown or "host"), then rich text is removed.</summary>
    public static string Display(string raw, string author)
    {
        if (string.IsNullOrEmpty(raw))
        {
            return "";
        }

        // "host" and an empty author stand for no platform user, so the filter runs with the
        // default ID.
        PlatformUserID userId = string.IsNullOrEmpty(author) || author == "host"
            ? default
            : new PlatformUserID(author);
        return CensorShittyWords.FilterUGC(raw, UGCType.Text, userId).RemoveRichTextTags();
    }

    /// <summary>Platform user string for this machine, or "host" when not
    /// signed in.</summary>
    public static string LocalAuthor()
    {
        Splatform.ILocalUser local = Splatform.PlatformManager.DistributionPlatform.LocalUser;
        return local.IsSignedIn ? local.PlatformUserID.ToString() : "host";
    }
}
