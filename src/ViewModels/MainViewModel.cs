using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Blenders.Models;
using Blenders.Services;

namespace Blenders.ViewModels;

/// <summary>
///     ViewModel de la ventana principal: las columnas de versión, la búsqueda y las
///     acciones sobre proyectos, guardadas en la biblioteca.
/// </summary>
public class MainViewModel : ViewModelBase
{
    private readonly string _libraryPath;
    private string _query = string.Empty;

    public MainViewModel(string libraryPath)
    {
        _libraryPath = libraryPath;
        Versions = new ObservableCollection<VersionViewModel>(
            LibraryService.Load(libraryPath).Select(v => new VersionViewModel(v)));
        // Un proyecto cuyo archivo no existe no se puede abrir.
        Open = new RelayCommand(p => OpenProject((ProjectViewModel)p!), p => p is ProjectViewModel { Exists: true });
        Remove = new RelayCommand(p => RemoveProject((ProjectViewModel)p!));
    }

    public ObservableCollection<VersionViewModel> Versions { get; }

    /// <summary>Proyectos de todas las columnas que coinciden con <see cref="Query" />, en orden de columna.</summary>
    public ObservableCollection<SearchResultViewModel> Results { get; } = [];

    public RelayCommand Open { get; }

    /// <summary>La primera llamada arma el borrado; la segunda quita el proyecto.</summary>
    public RelayCommand Remove { get; }

    public string Query
    {
        get => _query;
        set
        {
            if (!SetProperty(ref _query, value)) return;
            Results.Clear();
            foreach (var version in Versions)
            foreach (var project in version.Projects)
                if (SearchMatch.Find(project.Name, value).Start >= 0)
                    Results.Add(new SearchResultViewModel(version, project) { IsPreselected = Results.Count == 0 });
        }
    }

    /// <summary>Renueva los textos relativos ("Hace N min") de todos los proyectos.</summary>
    public void RefreshLabels()
    {
        foreach (var project in Versions.SelectMany(v => v.Projects)) project.RefreshLabels();
    }

    public void AddProject(VersionViewModel version, string path)
    {
        version.Add(new ProjectViewModel(new BlenderProject
        {
            Name = Path.GetFileNameWithoutExtension(path),
            Path = path
        }));
        Save();
    }

    /// <summary>Añade una versión con el nombre de la carpeta de su ejecutable.</summary>
    public void AddVersion(string exePath)
    {
        Versions.Add(new VersionViewModel(new BlenderVersion
        {
            Name = Path.GetFileName(Path.GetDirectoryName(exePath)) ?? exePath,
            ExePath = exePath
        }));
        Save();
    }

    /// <summary>Escribe la biblioteca, también lo editado en su sitio (nombres, notas, rutas).</summary>
    public void Save()
    {
        LibraryService.Save(_libraryPath, Versions.Select(v => v.Model));
    }

    // Abre el .blend con el Blender de su columna; al cerrarse Blender se relee la cabecera.
    private void OpenProject(ProjectViewModel project)
    {
        var process = new Process
        {
            StartInfo = new ProcessStartInfo(project.Owner!.ExePath) { ArgumentList = { project.Path } },
            EnableRaisingEvents = true
        };
        process.Exited += (_, _) =>
        {
            project.RefreshSavedVersion(true);
            process.Dispose();
        };
        try
        {
            process.Start();
        }
        catch (Win32Exception)
        {
            // El ejecutable de la versión se movió o se desinstaló: el proyecto no se abrió.
            process.Dispose();
            return;
        }

        project.LastOpened = DateTime.Now;
        Save();
    }

    private void RemoveProject(ProjectViewModel project)
    {
        if (!project.IsRemoveArmed)
        {
            project.IsRemoveArmed = true;
            return;
        }

        project.Owner?.Remove(project);
        Save();
    }
}
