using System;
using System.IO;
using System.Linq;
using System.Threading;
using Blenders.Models;
using Blenders.Services;
using Blenders.ViewModels;
using Xunit;

namespace Blenders.Tests;

public class MainViewModelTests
{
    readonly string _library = Path.Combine(TempFiles.Folder, Guid.NewGuid() + ".json");

    /// <summary>The window's view model over a library saved with these versions.</summary>
    MainViewModel Main(params BlenderVersion[] versions)
    {
        LibraryService.Save(_library, versions);
        return new MainViewModel(_library);
    }

    static BlenderVersion Version(string name, string exePath, params BlenderProject[] projects) =>
        new() { Name = name, ExePath = exePath, Projects = [.. projects] };

    static BlenderProject Project(string name, string path = "") => new() { Name = name, Path = path };

    [Fact]
    public void LibraryKeepsVersionsAndProjectsAcrossSaveAndLoad()
    {
        var opened = new DateTime(2026, 11, 30, 18, 5, 0);
        Main(Version("4.2", "/opt/blender-4.2/blender",
            new BlenderProject { Name = "Escena", Path = "/p/escena.blend", Notes = "Luces", LastOpened = opened }));
        var project = Assert.Single(Assert.Single(LibraryService.Load(_library)).Projects);
        Assert.Equal(("Escena", "/p/escena.blend", "Luces", opened), (project.Name, project.Path, project.Notes, project.LastOpened));
        Assert.Empty(LibraryService.Load(Path.Combine(TempFiles.Folder, "none.json")));
    }

    [Fact]
    public void QueryFindsProjectsAcrossVersionsInColumnOrder()
    {
        var main = Main(
            Version("4.2", "", Project("Escena Café"), Project("Cubo"), Project("cafetera")),
            Version("5.0", "", Project("CAFE final")));
        main.Query = "café";
        Assert.Equal(["Escena Café/4.2", "cafetera/4.2", "CAFE final/5.0"],
            main.Results.Select(r => r.ProjectName + "/" + r.VersionLabel));
        Assert.Equal([true, false, false], main.Results.Select(r => r.IsPreselected));
        main.Query = "";
        Assert.Empty(main.Results);
    }

    [Fact]
    public void OpenStartsTheOwnersBlenderAndRereadsTheHeaderWhenItExits()
    {
        var stub = Path.Combine(RepositoryRoot(), "stubs", "blender");
        var main = Main(Version("4.2", stub, Project("Escena", TempFiles.Blend("BLENDER_v293")), Project("Perdido", "/no/such.blend")),
            Version("4.1", Path.Combine(TempFiles.Folder, "moved", "blender"), Project("Movido", TempFiles.Blend("BLENDER_v293"))));
        var (project, missing, moved) = (main.Versions[0].Projects[0], main.Versions[0].Projects[1], main.Versions[1].Projects[0]);
        Assert.False(main.Open.CanExecute(missing));
        Assert.True(main.Open.CanExecute(project));
        Assert.Equal("2.93", project.SavedVersionLabel);

        main.Open.Execute(moved);
        Assert.Null(moved.LastOpened);

        main.Open.Execute(project);

        Assert.NotNull(project.LastOpened);
        Assert.Equal(project.LastOpened, LibraryService.Load(_library)[0].Projects[0].LastOpened);
        for (var i = 0; i < 100 && project.SavedVersionLabel != "4.2"; i++) Thread.Sleep(100);
        Assert.Equal("4.2", project.SavedVersionLabel);
    }

    [Fact]
    public void RemoveArmsThenRemovesAndSaves()
    {
        var main = Main(Version("4.2", "", Project("Escena"), Project("Cubo")));
        var project = main.Versions[0].Projects[0];
        main.Remove.Execute(project);
        Assert.True(project.IsRemoveArmed);
        Assert.Equal(2, main.Versions[0].Projects.Count);
        main.Remove.Execute(project);
        Assert.Equal(["Cubo"], main.Versions[0].Projects.Select(p => p.Name));
        Assert.Equal(["Cubo"], LibraryService.Load(_library)[0].Projects.Select(p => p.Name));
    }

    [Fact]
    public void AddedVersionsAndProjectsAreSavedWithTheirOwner()
    {
        var main = Main();
        main.AddVersion("/opt/blender-4.2/blender.exe");
        main.AddProject(main.Versions[0], "/p/Escena.blend");
        Assert.Same(main.Versions[0], main.Versions[0].Projects[0].Owner);

        var loaded = new MainViewModel(_library).Versions.Single();
        var project = loaded.Projects.Single();
        Assert.Equal(("blender-4.2", "/opt/blender-4.2/blender.exe"), (loaded.Name, loaded.ExePath));
        Assert.Equal(("Escena", "/p/Escena.blend"), (project.Name, project.Path));
        Assert.Same(loaded, project.Owner);
    }

    static string RepositoryRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "stubs", "blender"))) folder = folder.Parent!;
        return folder.FullName;
    }
}
