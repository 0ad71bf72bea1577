/*
 * Round-trips typed values through JSONSaveSystem in a fresh temporary folder per test, checks
 * that loading an unsaved slot throws, and that RandomData carries a CRandom's state so a loaded
 * game draws the same outcomes.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// In the Engine collection, so xUnit never runs these in parallel with the other tests there that
/// also set PersistentDataPath.
/// </summary>
[Collection("Engine")]
public class SaveTests
{
    static SaveTests()
    {
        var config = new GameObject("Config", typeof(GConfig), typeof(DConfig));
        GConfig.Define();
    }

    static string NewSaveFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "tribecode-save-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        ApplicationHost.PersistentDataPath = folder;
        return folder;
    }

    [Fact]
    public void SavedSlot_LoadsBackWhatWasSaved_AndIsNotPlainText()
    {
        string folder = NewSaveFolder();
        var save = new JSONSaveSystem();
        save.Initialise("game", 2, true, false);
        save.SetInt("day", 14);
        save.SetBool("tutorial_done", true);
        save.SetString("elder", "Shaman");
        save.SetFloat("scale_gluttony", 2.5f);
        save.Save();

        var load = new JSONSaveSystem();
        load.Initialise("game", 2, true, false);
        load.Load();

        Assert.Equal(14, load.GetInt("day"));
        Assert.True(load.GetBool("tutorial_done"));
        Assert.Equal("Shaman", load.GetString("elder"));
        Assert.Equal(2.5f, load.GetFloat("scale_gluttony"));
        // A key never set reads as the default 0.
        Assert.Equal(0, load.GetInt("missing"));
        // The slot's file, named from "game" and slot 2, holds no plain copy of the stored string.
        Assert.DoesNotContain("Shaman", File.ReadAllText(Path.Combine(folder, "game2.age")));
    }

    [Fact]
    public void LoadingAnEmptySlot_Throws()
    {
        NewSaveFolder();
        var load = new JSONSaveSystem();
        load.Initialise("game", 5, true, false);

        // Slot 5 was never saved in this new folder, so there is no file to read.
        Assert.Throws<FileNotFoundException>(() => load.Load());
    }

    [Fact]
    public void LoadedGame_DrawsTheSameRandomOutcomesAsTheSavedOne()
    {
        var played = new CRandom();
        played.Initialize(77);
        for (int i = 0; i < 9; i++) played.Int(0, 100);
        var data = new RandomData();
        data.SetValues(played);

        var loaded = new CRandom();
        data.GetValues(loaded);

        for (int i = 0; i < 5; i++) Assert.Equal(played.Int(0, 100), loaded.Int(0, 100));
    }
}
