namespace NorveVia.UI.Framework.Eka.NativeStructs;

/// <summary>
/// Implemented by every managed copy of a native structure.
/// </summary>
public interface IUnknownStruct
{
}
