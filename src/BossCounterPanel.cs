/*
 * Shows the boss token count and toggles a shop button. The counter text refreshes on Start and
 * whenever SavedGameState raises BossTokensChanged, and the button is rechecked about every 0.2
 * seconds in Update. The panel hides itself unless bosses are enabled, a boss level is unlocked
 * and the LevelMap scene is loaded; OnDestroy removes the subscription.
 */
using UnityEngine;

public class BossCounterPanel : MonoBehaviour {
    public UILabel m_lblCounterNum;
    public UIButton m_shopButton;

    void Start () {
		UpdateCounterText();
		SavedGameState.BossTokensChanged += CountersUpdated;
	}

    void OnEnable()
	{
	}

    private void UpdateShopButton()
    {
        // The button shows only when the player has no tokens and the shop is closed; the
        // activeSelf checks avoid redundant SetActive calls.
        if (SavedGameState.BossTokens > 0 || ShopPanel.GetShopActive())
        {
            if (m_shopButton.gameObject.activeSelf)
            {
                m_shopButton.gameObject.SetActive(false);
            } 
        }
        else
        {
            if (!m_shopButton.gameObject.activeSelf)
            {
                m_shopButton.gameObject.SetActive(true);
            }
        }
    }

    void OnDestroy()
    {
        SavedGameState.BossTokensChanged -= CountersUpdated;
    }
	
	private void UpdateCounterText()
	{
		if(!BossBattleManager.BossEnabled || SavedGameState.BossLevelUnlocked <= 0 || Application.loadedLevelName != "LevelMap")
		{
			gameObject.SetActive(false);
		}
        else
        {
            gameObject.SetActive(true);
        }
		
        if (m_lblCounterNum != null)
        {
            m_lblCounterNum.text = SavedGameState.BossTokens.ToString() + "/" + BossBattle.MaxTokenAmount;
        }
		
		if(SavedGameState.BossTokens > 0)
		{
			m_shopButton.gameObject.SetActive(false);
		}
		else
		{
			m_shopButton.gameObject.SetActive(true);			
		}
    }
	float m_timeSinceLastCheck = 0.0f;
    void Update () 
	{
		m_timeSinceLastCheck += Time.deltaTime;
		if(m_timeSinceLastCheck > 0.2)
		{
            UpdateShopButton();

			m_timeSinceLastCheck = 0.0f;
		}
	}
	
	internal void CountersUpdated(int newVal)
	{
		UpdateCounterText();
	}
	
	public void OpenShop()
	{
		if(!ShopPanel.GetShopActive())
		{
			ShopPanel.SetShopActive(true);
			UpdateShopButton();
		}
	}
}
