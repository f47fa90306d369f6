using System;
using System.Collections.Generic;
using Blenders.Models;
using Blenders.ViewModels;
using Xunit;

namespace Blenders.Tests;

public class ProjectViewModelTests
{
    /// <summary>A project as the program joins it: inside its version's column.</summary>
    static ProjectViewModel InVersion(BlenderProject project, BlendVersion? exeVersion)
    {
        var version = new VersionViewModel(new BlenderVersion { Name = "Blender", Projects = [project] })
        {
            ExeVersion = exeVersion
        };
        return version.Projects[0];
    }

    [Theory]
    [InlineData(null, "—")]
    [InlineData(0.2, "Justo ahora")]
    [InlineData(5.5, "Hace 5 min")]
    [InlineData(3 * 60.5, "Hace 3 h")]
    [InlineData(30 * 60.0, "Ayer")]
    [InlineData(5 * 24 * 60 + 1.0, "Hace 5 días")]
    public void LastOpenedDisplayNamesItsBand(double? minutesAgo, string expected)
    {
        var opened = minutesAgo is { } m ? DateTime.Now.AddMinutes(-m) : (DateTime?)null;
        Assert.Equal(expected, InVersion(new BlenderProject { LastOpened = opened }, null).LastOpenedDisplay);
    }

    [Fact]
    public void LastOpenedDisplayGivesTheDateAfterThirtyDays()
    {
        var opened = new DateTime(2024, 3, 9, 10, 0, 0);
        Assert.Equal("2024-03-09", InVersion(new BlenderProject { LastOpened = opened }, null).LastOpenedDisplay);
    }

    [Theory]
    [InlineData(4, 1, true, false, "Guardado con Blender 4.2, más reciente que esta versión (4.1)")]
    [InlineData(5, 0, false, true, "Guardado con Blender 4.2, anterior a esta versión (5.0)")]
    [InlineData(4, 2, false, false, "Guardado con Blender 4.2")]
    public void SavedVersionIsComparedWithTheOwnersBlender(int major, int minor, bool newer, bool older, string tooltip)
    {
        var project = InVersion(new BlenderProject { Path = TempFiles.Blend("BLENDER-v402") }, new BlendVersion(major, minor));
        Assert.Equal("4.2", project.SavedVersionLabel);
        Assert.Equal(newer, project.IsSavedByNewer);
        Assert.Equal(older, project.IsSavedByOlder);
        Assert.Equal(tooltip, project.SavedVersionTooltip);
    }

    [Fact]
    public void PathChangeRereadsTheSavedVersion()
    {
        var project = InVersion(new BlenderProject { Path = TempFiles.Blend("BLENDER-v402") }, null);
        Assert.Equal("4.2", project.SavedVersionLabel);
        var changed = new List<string?>();
        project.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        project.Path = TempFiles.Blend("BLENDER_v293");
        Assert.Equal("2.93", project.SavedVersionLabel);
        Assert.Contains(nameof(ProjectViewModel.SavedVersionLabel), changed);
        Assert.Contains(nameof(ProjectViewModel.Tooltip), changed);
    }
}
