using UnityEngine;

/// <summary>
/// A level's marker on the map, placed and set up by LevelMapManager. It shows whether the level
/// can be played ("Lock" child) and the stars saved for it ("Star0".."Star2" children).
/// </summary>
public class LevelMarker : MonoBehaviour
{
    public LevelMapEntry MapEntry;
    // The level's place on the map, counted from 1 as Game counts it.
    public int LevelNum;
    public LevelMapManager MapManager;

    /// <summary>
    /// The first level, each level after one that was finished, and levels bought open.
    /// </summary>
    public virtual bool Unlocked
    {
        get
        {
            return LevelNum <= SavedGameState.HighestLevelIndex + 1 || SavedGameState.LevelIsUnlocked(MapEntry.LevelId);
        }
    }

    protected virtual bool ReachedThisLevel
    {
        get { return Unlocked; }
    }

    public virtual void RefreshAppearance()
    {
        transform.Find("Lock").gameObject.SetActive(!ReachedThisLevel);
        int stars = SavedGameState.GetNumStarsForLevel(MapEntry.LevelId);
        for (int i = 0; i < 3; i++)
        {
            transform.Find("Star" + i).gameObject.SetActive(i < stars);
        }
    }

    /// <summary>
    /// A click reaches the marker's own OnLevelSelected, which a boss marker declares anew.
    /// </summary>
    void OnClick()
    {
        SendMessage("OnLevelSelected");
    }

    public void OnLevelSelected()
    {
        if (ReachedThisLevel)
        {
            MapManager.SelectLevel(LevelNum, false);
        }
    }
}
