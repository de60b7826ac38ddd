/*
 * Holds a profile's settings as IUnknownStruct, so any settings type fits, such as
 * FileSyncProfile.
 */
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop.Structs;

public class Cfg : IUnknownStruct
{
    public IUnknownStruct settings;
}
