namespace NorveVia.Platform.NativeInterop;

/// <summary>
/// The kind of a profile, the part of its native name before '$'.
/// </summary>
public enum ProfileName
{
    Backup,
    Restore,
}
