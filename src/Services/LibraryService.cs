using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Blenders.Models;

namespace Blenders.Services;

/// <summary>Biblioteca de versiones y proyectos, guardada en un archivo JSON.</summary>
public static class LibraryService
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>Blenders\library.json en la carpeta de datos de aplicación del usuario.</summary>
    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Blenders", "library.json");

    /// <summary>Lee la biblioteca; un archivo que no existe es una biblioteca vacía.</summary>
    public static List<BlenderVersion> Load(string path)
    {
        if (!File.Exists(path)) return [];
        return JsonSerializer.Deserialize<List<BlenderVersion>>(File.ReadAllText(path)) ?? [];
    }

    public static void Save(string path, IEnumerable<BlenderVersion> versions)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(versions, Options));
    }
}
