/*
 * Confirmation popup for the boss battle. A marker opens it and is remembered, confirm plays that
 * marker's level, and cancel only hides the popup. Both clear the stored marker so a later click
 * cannot reuse it.
 */
using UnityEngine;

public class BossConfirmPopup : MonoBehaviour {
	public UILabel m_lblTitle;
	public UILabel m_lblText;
	public UIPanel m_pnlPopup;

	private BossLevelMarker m_bossMarker;
	
	void Start()
	{
		string strTitle = Localization.Get("BOSS_CONFIRM_TITLE");
		string strText = Localization.Get("BOSS_CONFIRM_TEXT");
		
		m_lblTitle.text = string.Format(strTitle, SavedGameState.BossLevel + 1);
		m_lblText.text = strText;
	}
	
	void Update () {
	}

    internal void ShowPopup(BossLevelMarker bossMarker)
    {
        m_bossMarker = bossMarker;
		m_pnlPopup.gameObject.SetActive(true);
	}
	
	public void PlayBossBattle()
	{
		m_pnlPopup.gameObject.SetActive(false) ;
        if (m_bossMarker != null)
        {
            m_bossMarker.PlayLevel();
        }
        m_bossMarker = null;
    }
	
	public void CancelBossBattle()
	{
		m_pnlPopup.gameObject.SetActive(false);
        m_bossMarker = null;
	}
}
