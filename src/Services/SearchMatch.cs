using System;
using System.Globalization;

namespace Blenders.Services;

/// <summary>Búsqueda de un texto dentro de otro, sin distinguir mayúsculas ni acentos.</summary>
public static class SearchMatch
{
    /// <summary>
    ///     Inicio y longitud de la primera coincidencia de <paramref name="query" /> en
    ///     <paramref name="text" />; la longitud es la del texto coincidente, que puede
    ///     diferir de la consulta. (-1, 0) si no hay coincidencia o la consulta está vacía.
    /// </summary>
    public static (int Start, int Length) Find(string text, string query)
    {
        if (query.Length == 0) return (-1, 0);
        var start = CultureInfo.CurrentCulture.CompareInfo.IndexOf(
            text.AsSpan(), query.AsSpan(), CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace, out var length);
        return start < 0 ? (-1, 0) : (start, length);
    }
}
