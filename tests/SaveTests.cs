/*
 * Drives the static saved-game state, audio settings, cheats and experiment groups directly, with
 * no scene objects, and calls the host's Restart to prove each value is written out and read back.
 * Each test starts from a fresh save, so defaults show up in the asserts: a balance of 0, two
 * lives and the fairy Aisha already owned. One test edits the stored text in PlayerPrefs by hand
 * to check that a tampered save is thrown away on load.
 */
using UnityEngine;
using Xunit;

public class SaveTests : TestHost
{
    [Fact]
    public void SavedStateIsReadBackAfterARestart()
    {
        // 200 goes in, then 50 for Bloom and 10 for each spell come out, which leaves the 130
        // Balance checked after the restart; 50 + 10 + 10 gives the 70 in Spent.
        SavedGameState.AddCurrency(200);
        Assert.True(SavedGameState.BuyFairy(WinxFairy.Bloom, 50));
        SavedGameState.SetStarsForLevel("111", new bool[] { true, false, true });
        Assert.True(SavedGameState.BuySpell(0, 10));
        Assert.True(SavedGameState.BuySpell(0, 10));
        // Two spells bought and one used leaves a count of 1 for spell 0.
        Assert.True(SavedGameState.UseSpell(0));
        SavedGameState.Tutorials = "1,2";
        SavedGameState.HighQuality = false;

        Restart();

        Assert.Equal(130, SavedGameState.Balance);
        Assert.Equal(70, SavedGameState.Spent);
        Assert.True(SavedGameState.FairyIsUnlocked(WinxFairy.Bloom));
        // Aisha is owned without being bought, as in a new game.
        Assert.True(SavedGameState.FairyIsUnlocked(WinxFairy.Aisha));
        Assert.False(SavedGameState.FairyIsUnlocked(WinxFairy.Stella));
        Assert.Equal(new bool[] { true, false, true }, SavedGameState.GetStarsForLevel("111"));
        Assert.Equal(1, SavedGameState.SpellCount(0));
        Assert.Equal("1,2", SavedGameState.Tutorials);
        Assert.False(SavedGameState.HighQuality);
    }

    [Fact]
    public void AStateEditedByHandLoadsAsANewGame()
    {
        SavedGameState.AddCurrency(100);
        string state = PlayerPrefs.GetString("Game.State");
        // Changing only the balance inside the stored text makes the load reject the whole state
        // and start over with defaults.
        PlayerPrefs.SetString("Game.State", state.Replace("\"balance\":100", "\"balance\":99999"));
        PlayerPrefs.Save();

        Restart();

        Assert.Equal(0, SavedGameState.Balance);
        Assert.Equal(WinxFairy.Aisha, SavedGameState.LastSelectedFairy);
    }

    [Fact]
    public void StarsAddUpAndCount()
    {
        // A level that was never given stars reads -1, not 0.
        Assert.Equal(-1, SavedGameState.GetNumStarsForLevel("5"));
        SavedGameState.SetStarsForLevel("5", new bool[] { false, true, false });
        Assert.Equal(1, SavedGameState.GetNumStarsForLevel("5"));
        // Stars already earned stay when a later run earns others.
        SavedGameState.SetStarsForLevel("5", new bool[] { true, false, false });
        Assert.Equal(2, SavedGameState.GetNumStarsForLevel("5"));
        // With the third slot added, all three are set and the count reaches 3.
        SavedGameState.SetStarsForLevel("5", new bool[] { false, false, true });
        Assert.Equal(3, SavedGameState.GetNumStarsForLevel("5"));
        // An unlocked level never played counts as -1 and shows no star.
        SavedGameState.AddCurrency(10);
        Assert.True(SavedGameState.UnlockLevel("6", 10));
        Assert.Equal(-1, SavedGameState.GetNumStarsForLevel("6"));
        Assert.Equal(new bool[3], SavedGameState.GetStarsForLevel("6"));
    }

    [Fact]
    public void PurchasesNeedTheBalanceAndExtraLivesStopAtFour()
    {
        SavedGameState.AddCurrency(49);
        Assert.False(SavedGameState.BuyExtraLife(50));
        Assert.False(SavedGameState.BuyFairy(WinxFairy.Stella, 50));
        Assert.False(SavedGameState.BuySpell(1, 50));
        Assert.False(SavedGameState.UnlockLevel("7", 50));
        // A negative price is refused even though the balance would cover it.
        Assert.False(SavedGameState.BuySpell(1, -1));
        Assert.Equal(49, SavedGameState.Balance);
        Assert.Equal(2, SavedGameState.MaxLives);

        SavedGameState.AddCurrency(151);
        // 49 + 151 = 200. Two lives at 50 each take MaxLives from 2 to the limit and leave 100, so
        // the third buy fails on the limit, not on the balance.
        Assert.True(SavedGameState.BuyExtraLife(50));
        Assert.True(SavedGameState.BuyExtraLife(50));
        Assert.False(SavedGameState.BuyExtraLife(50));
        Assert.Equal(SavedGameState.MaxLivesLimit, SavedGameState.MaxLives);
        Assert.Equal(100, SavedGameState.Balance);
        // A fairy already owned is not sold twice.
        Assert.False(SavedGameState.BuyFairy(WinxFairy.Aisha, 0));
    }

    [Fact]
    public void SoundSettingsSurviveARestart()
    {
        Assert.True(AudioManager.SFXOn);
        AudioManager.SFXOn = false;
        AudioManager.MusicOn = false;
        AudioManager.TrackNumber = 3;

        Restart();

        Assert.False(AudioManager.SFXOn);
        Assert.False(AudioManager.MusicOn);
        Assert.Equal(3, AudioManager.TrackNumber);
    }

    [Fact]
    public void CheatsToggleAndUnknownCodesAreRefused()
    {
        // Toggle returns the cheat's new state, so the second call reports false as it switches
        // the cheat off.
        Assert.True(CheatManager.Toggle("LANGUAGES"));
        Assert.True(CheatManager.isActive(Cheat.LANGUAGES));
        Assert.False(CheatManager.Toggle("LANGUAGES"));
        Assert.False(CheatManager.isActive(Cheat.LANGUAGES));
        // An unknown code switches nothing on and leaves Cheat.UNKNOWN inactive.
        Assert.False(CheatManager.Toggle("NOSUCHCHEAT"));
        Assert.False(CheatManager.isActive(Cheat.UNKNOWN));
    }

    [Fact]
    public void AnExperimentGroupIsDrawnOnceAndKept()
    {
        // Option 1 stores its group under the key Experiment.1, which is read straight from
        // PlayerPrefs after the restart.
        Experiment.Current = (ExperimentalOption)1;
        int group = Experiment.Group;
        Assert.InRange(group, 0, 1);

        Restart();

        Assert.Equal(group, PlayerPrefs.GetInt("Experiment.1", -1));
        Assert.Equal(group, Experiment.Group);
        // With no experiment selected, the group reads 0.
        Experiment.Current = ExperimentalOption.None;
        Assert.Equal(0, Experiment.Group);
    }
}
