using System.Collections.Generic;

namespace Blenders.Models;

/// <summary>Una versión de Blender instalada y los proyectos abiertos con ella.</summary>
public class BlenderVersion
{
    public string Name { get; set; } = string.Empty;
    public string ExePath { get; set; } = string.Empty;
    public List<BlenderProject> Projects { get; set; } = [];
}
