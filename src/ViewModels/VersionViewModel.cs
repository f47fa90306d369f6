using System.Collections.ObjectModel;
using System.Linq;
using Blenders.Models;

namespace Blenders.ViewModels;

/// <summary>Columna de una versión de Blender con sus proyectos.</summary>
public class VersionViewModel : ViewModelBase
{
    // Versión del ejecutable, leída una sola vez.
    private BlendVersion? _exeVersion;
    private bool _exeVersionRead;

    public VersionViewModel(BlenderVersion model)
    {
        Model = model;
        Projects = new ObservableCollection<ProjectViewModel>(
            model.Projects.Select(p => new ProjectViewModel(p) { Owner = this }));
    }

    public BlenderVersion Model { get; }

    public string Name => Model.Name;

    public string ExePath => Model.ExePath;

    /// <summary>Versión del ejecutable de Blender, o <c>null</c> si no se puede leer.</summary>
    public BlendVersion? ExeVersion
    {
        get
        {
            if (!_exeVersionRead)
            {
                _exeVersion = BlendVersion.OfExe(Model.ExePath);
                _exeVersionRead = true;
            }

            return _exeVersion;
        }
        internal set
        {
            _exeVersion = value;
            _exeVersionRead = true;
            OnPropertyChanged(nameof(ExeVersion));
        }
    }

    public ObservableCollection<ProjectViewModel> Projects { get; }

    /// <summary>Añade el proyecto a la columna y a su modelo.</summary>
    public void Add(ProjectViewModel project)
    {
        Model.Projects.Add(project.Model);
        project.Owner = this;
        Projects.Add(project);
    }

    /// <summary>Quita el proyecto de la columna y de su modelo.</summary>
    public void Remove(ProjectViewModel project)
    {
        Model.Projects.Remove(project.Model);
        Projects.Remove(project);
        project.Owner = null;
    }
}
