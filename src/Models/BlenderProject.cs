using System;

namespace Blenders.Models;

/// <summary>Un .blend abierto con una versión de Blender.</summary>
public class BlenderProject
{
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;

    /// <summary>Última vez que se abrió desde el programa; <c>null</c> si nunca.</summary>
    public DateTime? LastOpened { get; set; }
}
