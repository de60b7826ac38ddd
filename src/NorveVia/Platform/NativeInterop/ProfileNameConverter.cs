using System;

namespace NorveVia.Platform.NativeInterop;

/// <summary>
/// A native name is a kind, optionally followed by '$' and an instance: "Backup", "Backup$2".
/// </summary>
public static class ProfileNameConverter
{
    public static bool TryParseNativeName(string nativeName, ref ProfileName profileName)
    {
        var kind = nativeName?.Split('$')[0];
        // IsDefined on a string matches names only, so numbers do not parse.
        if (kind is null || !Enum.IsDefined(typeof(ProfileName), kind))
        {
            return false;
        }

        profileName = (ProfileName)Enum.Parse(typeof(ProfileName), kind);
        return true;
    }

    public static ProfileName ParseNativeName(string nativeName)
    {
        ProfileName profileName = default;
        if (!TryParseNativeName(nativeName, ref profileName))
        {
            throw new ArgumentException($"Unknown profile name '{nativeName}'.", nameof(nativeName));
        }

        return profileName;
    }
}
