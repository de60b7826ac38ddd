/*
 * Thrown for a value that has no case; the message shows the value and its runtime type.
 */
using System;

namespace NorveVia.UI.Framework.Exceptions;

public sealed class UnexpectedValueException : Exception
{
    public UnexpectedValueException(object value)
        : base($"Unexpected value '{value}' of type {value?.GetType().FullName ?? "null"}.")
    {
    }
}
