using System.Globalization;
using System.Resources;

namespace Blenders.Services;

/// <summary>Textos del programa, leídos de Resources/Strings.resx.</summary>
public static class LocalizationService
{
    private static readonly ResourceManager Strings =
        new("Blenders.Resources.Strings", typeof(LocalizationService).Assembly);

    /// <summary>
    ///     Texto guardado bajo <paramref name="key" />, formateado con <paramref name="args" />;
    ///     una clave que no existe se devuelve tal cual.
    /// </summary>
    public static string Get(string key, params object?[] args)
    {
        var text = Strings.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        return string.Format(CultureInfo.CurrentCulture, text, args);
    }
}
