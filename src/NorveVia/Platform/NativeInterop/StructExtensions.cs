using System;
using System.Reflection;
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Platform.NativeInterop;

public static class StructExtensions
{
    /// <summary>
    /// A new object of the same type with its public fields copied; nested structures are copied too.
    /// </summary>
    public static IUnknownStruct DeepCopyStruct(this IUnknownStruct source)
    {
        var copy = (IUnknownStruct)Activator.CreateInstance(source.GetType());
        foreach (var field in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            var value = field.GetValue(source);
            field.SetValue(copy, value is IUnknownStruct nested ? nested.DeepCopyStruct() : value);
        }

        return copy;
    }
}
