/*
 * Level-map marker for the boss battle. Selecting it opens the confirmation popup when the boss is
 * unlocked, tokens are available and the max boss level isn't reached; otherwise, below the max
 * level, it opens the shop. Token changes redraw the marker, and it listens for them only while
 * enabled.
 */
using UnityEngine;

public class BossLevelMarker : LevelMarker {
    public UILabel m_levelLabel;
    public UISprite m_levelBackground;
	
	public BossConfirmPopup m_entryPopup;
	
	public override bool Unlocked
	{
		get
        {
            return (SavedGameState.BossLevelUnlocked > 0 && BossBattleManager.BossEnabled);
        }
    }
	
	protected override bool ReachedThisLevel
	{
        get
        {        
            // Reaching the level also needs at least one token and BossLevel below MaxBossLevel,
            // so with 0 tokens the marker stays unlocked but unreachable.
            return (SavedGameState.BossLevelUnlocked > 0 && SavedGameState.BossTokens > 0 && SavedGameState.BossLevel < BossBattleManager.MaxBossLevel && BossBattleManager.BossEnabled);
        }
    }
	
	public void OnLevelSelected()
	{
        if (ReachedThisLevel && Unlocked)
        {
            if (m_entryPopup != null)
            {
                m_entryPopup.ShowPopup(this);
            }
        }
        else if (SavedGameState.BossLevel < BossBattleManager.MaxBossLevel)
        {
			ShopPanel.SetShopActive(true);
        }
    }
	
	internal void PlayLevel()
	{
		MapManager.SelectLevel(LevelNum,true);
	}

	void Start () 
	{
		GameObject entryPopup = GameObject.Find("EnterBossBattlePopup");
		if(entryPopup != null)
		{
			m_entryPopup = entryPopup.GetComponent<BossConfirmPopup>();
		}
		
		if(!BossBattleManager.BossEnabled)
		{
			gameObject.SetActive(false);
		}
	}
	
	void OnEnable()
	{
		SavedGameState.BossTokensChanged += CountersUpdated;
	}

    void OnDisable()
    {
        SavedGameState.BossTokensChanged -= CountersUpdated;
	}

	void Update () 
	{

	}
	
	internal void CountersUpdated(int newVal)
	{
		RefreshAppearance();
	}
	
	public override void RefreshAppearance()
	{
		Common.logDebug("BossLevelMarker::RefreshAppearance");
		base.RefreshAppearance();
        bool inReach = (ReachedThisLevel && Unlocked);

        if (m_levelBackground != null)
        {
			m_levelBackground.gameObject.SetActive(inReach);            
        }
		
		if (m_levelLabel != null)
		{             
			// BossLevel is shown one-based, e.g. a stored 0 displays as 1.
			m_levelLabel.text = (SavedGameState.BossLevel + 1).ToString();
        }
		
		UIButton button = gameObject.GetComponent<UIButton>();
		if(button!=null)
		{
			button.enabled = true;
			// Copying the normal sprite to every state makes the button look the same whether
			// pressed, hovered or disabled.
			button.pressedSprite = button.normalSprite;
			button.hoverSprite = button.normalSprite;
			button.disabledSprite = button.normalSprite;
		}
	}
}
