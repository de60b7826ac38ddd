/*
 * Negations of Any: None is true for an empty sequence, or, with a predicate, when no element
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveVia.UI.Framework.Extensions.Enumerables;

public static class Enumerables
{
    public static bool None<T>(this IEnumerable<T> source) => !source.Any();

    public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate) => !source.Any(predicate);
}
