using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EarlyTests
{
    public EarlyTests()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json"));
        PlayerPrefs.Reload();
        AudioManager.LoadSettings();
        CheatManager.Clear();
    }

    [Fact]
    public void SoundSettingsSurviveARestart()
    {
        AudioManager.SFXOn = false;
        AudioManager.MusicOn = false;
        AudioManager.TrackNumber = 3;
        PlayerPrefs.Reload();
        AudioManager.LoadSettings();
        Assert.False(AudioManager.SFXOn);
        Assert.False(AudioManager.MusicOn);
        Assert.Equal(3, AudioManager.TrackNumber);
    }

    [Fact]
    public void CheatsToggleAndUnknownCodesAreRefused()
    {
        Assert.True(CheatManager.Toggle("LANGUAGES"));
        Assert.False(CheatManager.Toggle("LANGUAGES"));
        Assert.False(CheatManager.Toggle("NOSUCHCHEAT"));
        Assert.False(CheatManager.isActive(Cheat.UNKNOWN));
    }
}
