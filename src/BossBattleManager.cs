/*
 * Menu-side controller for entering a boss battle. On start it shows the saved token count and the
 * next boss level, and disables the battle button when no tokens remain. startBossLevel then loads
 * the Game scene.
 */
using UnityEngine;

public class BossBattleManager : MonoBehaviour {
    internal static bool BossEnabled = true;

public GameObject m_TokensLabel;
public GameObject m_LevelLabel;
public GameObject m_BossBattleButton;
private UILabel m_lblTokens;
private UILabel m_lblLevel;
private UIButton m_btnBossBattle;

internal static int MaxBossLevel = 10;
// Use this for initialization
void Start () {
    m_lblTokens = m_TokensLabel.GetComponent<UILabel>();
    m_lblLevel = m_LevelLabel.GetComponent<UILabel>();
    m_btnBossBattle = m_BossBattleButton.GetComponent<UIButton>();
    m_lblTokens.text = SavedGameState.BossTokens.ToString();
    // Saved levels count from zero, so a saved level of 0 shows as "1".
    m_lblLevel.text = (SavedGameState.BossLevel + 1).ToString();

    bool enabled = SavedGameState.BossTokens > 0;
    m_btnBossBattle.enabled = enabled;
    if(!enabled) {
        m_btnBossBattle.SetState(UIButtonColor.State.Disabled, true);
    }
}

// Update is called once per frame
void Update () {

}

public void startBossLevel() {
    SavedGameState.LastSelectedLevel = "201";

    // Any background music object is destroyed before the scene loads.
    GameObject objMusic = GameObject.Find("BackgroundMusic");
    if(objMusic != null) {
        Object.Destroy(objMusic);
    }

    Application.LoadLevel("Game");
}
}
