using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Blenders.Models;

/// <summary>
///     Versión de Blender, mayor.menor, tal como la escribe Blender ("4.2", "2.93").
/// </summary>
public sealed record BlendVersion(int Major, int Minor) : IComparable<BlendVersion>
{
    // Lecturas de cabecera por ruta; se consulta también desde otros hilos (al salir Blender).
    private static readonly ConcurrentDictionary<string, BlendVersion?> SavedCache = new();

    public int CompareTo(BlendVersion? other)
    {
        if (other is null) return 1;
        return Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor);
    }

    public static bool operator <(BlendVersion a, BlendVersion b) => a.CompareTo(b) < 0;

    public static bool operator >(BlendVersion a, BlendVersion b) => a.CompareTo(b) > 0;

    public override string ToString() => $"{Major}.{Minor}";

    /// <summary>
    ///     Versión escrita en la cabecera de un .blend, o <c>null</c> si no se puede leer.
    ///     La lectura queda en caché por ruta; <paramref name="reread" /> vuelve a leer el
    ///     archivo y reemplaza la lectura guardada.
    /// </summary>
    public static BlendVersion? SavedIn(string path, bool reread)
    {
        if (!reread && SavedCache.TryGetValue(path, out var cached)) return cached;
        return SavedCache[path] = ReadHeader(path);
    }

    /// <summary>Versión de un ejecutable de Blender según su versión de archivo.</summary>
    public static BlendVersion? OfExe(string exePath)
    {
        if (!File.Exists(exePath)) return null;
        var info = FileVersionInfo.GetVersionInfo(exePath);
        if (info.ProductMajorPart == 0 && info.ProductMinorPart == 0) return null;
        return new BlendVersion(info.ProductMajorPart, info.ProductMinorPart);
    }

    // Cabecera clásica de 12 bytes: "BLENDER", '_' o '-', 'v' o 'V' y tres dígitos
    // ("BLENDER-v402"). Desde 5.0, 17 bytes: "BLENDER", tamaño de cabecera en dos dígitos,
    // '-', versión del formato en dos dígitos, 'v' o 'V' y cuatro dígitos ("BLENDER17-01v0500").
    private static BlendVersion? ReadHeader(string path)
    {
        string header;
        try
        {
            // Un archivo que no existe cae en el catch como cualquier otro que no se puede abrir.
            using var stream = File.OpenRead(path);
            var bytes = new byte[17];
            header = Encoding.ASCII.GetString(bytes, 0, stream.ReadAtLeast(bytes, bytes.Length, false));
        }
        catch
        {
            return null;
        }

        if (!header.StartsWith("BLENDER", StringComparison.Ordinal)) return null;

        if (header.Length >= 12 && header[7] is '_' or '-' && header[8] is 'v' or 'V' && Digits(header, 9, 3))
            return new BlendVersion(header[9] - '0', int.Parse(header.AsSpan(10, 2)));

        if (header.Length >= 17 && Digits(header, 7, 2) && header[9] == '-' && Digits(header, 10, 2)
            && header[12] is 'v' or 'V' && Digits(header, 13, 4))
            return new BlendVersion(int.Parse(header.AsSpan(13, 2)), int.Parse(header.AsSpan(15, 2)));

        return null;
    }

    private static bool Digits(string text, int start, int count)
    {
        for (var i = start; i < start + count; i++)
            if (!char.IsAsciiDigit(text[i])) return false;
        return true;
    }
}
