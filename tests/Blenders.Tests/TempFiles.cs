using System;
using System.IO;
using System.Text;

namespace Blenders.Tests;

/// <summary>Files in a fresh folder of the test run.</summary>
internal static class TempFiles
{
    public static readonly string Folder = Directory.CreateTempSubdirectory("blenders-tests").FullName;

    /// <summary>A new file holding just the given header bytes.</summary>
    public static string Blend(string header)
    {
        var path = Path.Combine(Folder, Guid.NewGuid() + ".blend");
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(header));
        return path;
    }
}
