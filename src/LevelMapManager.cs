using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// The LevelMap scene: places a marker for each entry of levels/level_map (from the patch when
/// one is installed), starts the level a marker chooses, and shows friends' portraits.
/// </summary>
public class LevelMapManager : MonoBehaviour
{
    private List<LevelMarker> m_markers = new List<LevelMarker>();

    public List<LevelMarker> Markers
    {
        get { return m_markers; }
    }

    void Start()
    {
        string contents;
        if (Patcher.IsPatched && Patcher.IsPatchValid)
        {
            contents = System.Text.Encoding.UTF8.GetString(Patcher.getPatchedFileStream("level_map.txt").ToArray());
        }
        else
        {
            contents = Resources.Load<TextAsset>("levels/level_map").text;
        }

        // Numbered as Game.getLevelLabel numbers them: from 1, over the lines without "#".
        string[] lines = contents.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        int number = 1;
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Contains("#"))
            {
                continue;
            }
            LevelMapEntry entry = new LevelMapEntry(lines[i].Split(','));
            bool boss = entry.Category == LevelMapEntry.LevelCategory.Boss;
            GameObject obj = (GameObject)Instantiate(Resources.Load<GameObject>(boss ? "BossLvlMarker" : "LvlMarker"));
            obj.transform.parent = transform;
            obj.transform.localPosition = new Vector3(entry.Position.x, entry.Position.y, 0.0f);
            LevelMarker marker = boss ? obj.GetComponent<BossLevelMarker>() : obj.GetComponent<LevelMarker>();
            marker.MapEntry = entry;
            marker.LevelNum = number;
            marker.MapManager = this;
            marker.RefreshAppearance();
            m_markers.Add(marker);
            number++;
        }

        // Facebook only refreshes on its first scores, so a map opened later puts them on itself.
        if (WebServiceManager.instance != null && WebServiceManager.instance.GetComponent<FacebookManager>() != null)
        {
            RefreshPortraits();
        }
    }

    /// <summary>
    /// Starts the level at that place on the map, as BossBattleManager.startBossLevel does.
    /// </summary>
    public void SelectLevel(int levelNum, bool confirmed)
    {
        LevelMarker marker = m_markers[levelNum - 1];
        SavedGameState.SelectedLevelNumber = levelNum;
        SavedGameState.LastSelectedLevel = marker.MapEntry.LevelId;

        GameObject objMusic = GameObject.Find("BackgroundMusic");
        if (objMusic != null)
        {
            Destroy(objMusic);
        }

        Application.LoadLevel("Game");
    }

    /// <summary>
    /// Puts each friend's portrait, as FacebookManager lists them by level, on that level's marker.
    /// </summary>
    public void RefreshPortraits()
    {
        FacebookManager fbManager = GameObject.Find("WebServiceManager").GetComponent<FacebookManager>();
        for (int i = 0; i < m_markers.Count; i++)
        {
            List<FaceBookProfile> profiles = fbManager.getPlayerList(m_markers[i].LevelNum);
            Transform portraits = m_markers[i].transform.Find("Portraits");
            for (int p = 0; p < profiles.Count; p++)
            {
                portraits.Find("Portrait" + p).GetComponent<Renderer>().material.mainTexture = profiles[p].Image;
            }
        }
    }
}
