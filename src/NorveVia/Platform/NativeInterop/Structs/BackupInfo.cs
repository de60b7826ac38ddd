/*
 * Managed copy of a native structure naming a backup by ID and name.
 */
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop.Structs;

public class BackupInfo : IUnknownStruct
{
    public uint ID;
    public string Name;
}
