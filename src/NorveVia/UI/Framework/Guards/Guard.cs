/*
 * Checks that throw: ArgumentNullException for a null argument, ArgumentException for a false
 * condition, and InvalidOperationException for a failed assertion.
 */
using System;

namespace NorveVia.UI.Framework.Guards;

public static class Guard
{
    public static void ArgumentIsNotNull(object argument, string argumentName = null)
    {
        if (argument is null)
        {
            throw new ArgumentNullException(argumentName);
        }
    }

    public static void Argument(bool condition)
    {
        if (!condition)
        {
            throw new ArgumentException("Argument does not meet the condition.");
        }
    }

    public static void Assert(bool condition, string message)
    {
        if (!condition)
        {
            throw new InvalidOperationException(message);
        }
    }

    /// <summary>
    /// Returns the value so the check fits inside an expression; the thrown exception carries no
    /// parameter name.
    /// </summary>
    public static T EnsureArgumentIsNotNull<T>(T value)
    {
        ArgumentIsNotNull(value);
        return value;
    }
}
