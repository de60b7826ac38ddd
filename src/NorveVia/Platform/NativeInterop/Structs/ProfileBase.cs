/*
 * A profile's native name and its state as a raw int.
 */
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop.Structs;

public class ProfileBase : IUnknownStruct
{
    public string name;
    public int state;
}
