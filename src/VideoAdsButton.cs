/*
 * Shows a button for rewarded video ads and fades it in or out depending on whether VideoAdManager
 * reports an ad ready, while pulsing an underlay sprite's alpha. Availability is polled every 30
 * seconds. UpdateState advances fades each frame, and SetState applies the visible state when a
 * state is entered. Pressing the button asks VideoAdManager to show its ad popup.
 */
using UnityEngine;
    
public class VideoAdsButton : MonoBehaviour 
{
	private enum ButtonState
	{
		None,
		FadingIn,
		Active,
		FadingOut,
		Inactive
	}

	UIWidget m_container;
	UIWidget m_sprAdUnderlay;
	GameObject m_objButtonContainer;
	
	float m_pulseTime;
	float MinPulseAlpha = 0.3f;
	float TotalPulseTime = 2f;

	static float SecondsBetweenAdChecks = 30;
	/// <summary>
	/// Starts at the interval so the first availability check happens on the first frame.
	/// </summary>
	float m_timeSinceLastAdCheck = SecondsBetweenAdChecks;

	float TotalFadeTime = 1f;


	ButtonState m_currentState;

	void Start()
	{
		m_container = gameObject.GetComponent<UIWidget>();
		GameObject objSprAdUnderlay = Common.Find(this.gameObject, "sprAdUnderlay", true);
		if(objSprAdUnderlay != null)
		{
			m_sprAdUnderlay = objSprAdUnderlay.GetComponent<UIWidget>();
		}

		m_objButtonContainer = Common.Find(this.gameObject, "objButtonContainer", true);

		SetState(ButtonState.Inactive);
	}

	void Update()
	{
		UpdateBackgroundPulse();

		UpdateState();

		CheckAdsAvailable();
	}

	void UpdateState()
	{
		switch(m_currentState)
		{
		case ButtonState.FadingIn:
			{
				// Alpha moves by deltaTime / TotalFadeTime each frame, so a full fade takes about
				// one second. Reaching the end switches state, and the new state sets the exact
				// final alpha.
				float delta = Time.deltaTime / TotalFadeTime;
				float alpha = m_container.alpha + delta;
				if(alpha >= 1)
				{
					SetState(ButtonState.Active);
				}
				else
				{
					m_container.alpha = alpha;
				}
			}
			break;

		case ButtonState.FadingOut:
			{
				float delta = Time.deltaTime / TotalFadeTime;
				float alpha = m_container.alpha - delta;
				if(alpha<=0)
				{
					SetState(ButtonState.Inactive);
				}
				else
				{
					m_container.alpha = alpha;
				}
			}
			break;
		case ButtonState.Active:
		case ButtonState.Inactive:
			break;
		}
	}

	void SetState(ButtonState newState)
	{
		switch(newState)
		{
		case ButtonState.FadingIn:
			// Alpha is reset to 0 only when the container was hidden, so fading in from a partial
			// fade-out continues from the current alpha.
			if(!m_objButtonContainer.activeSelf)
			{
				m_container.alpha = 0;
				m_objButtonContainer.SetActive(true);
			}
			break;
		// The container stays active while fading out and is hidden only when Inactive is entered.
		case ButtonState.FadingOut:
			break;
		case ButtonState.Active:
			m_container.alpha = 1;
			if(!m_objButtonContainer.activeSelf)
			{
				m_objButtonContainer.SetActive(true);
			}
			break;
		case ButtonState.Inactive:
			m_container.alpha = 0;
			if(m_objButtonContainer.activeSelf)
			{
				m_objButtonContainer.SetActive(false);
			}
			break;
		}
		m_currentState = newState;
	}

	void CheckAdsAvailable()
	{
		m_timeSinceLastAdCheck += Time.deltaTime;
		if(m_timeSinceLastAdCheck > SecondsBetweenAdChecks)
		{
			if(VideoAdManager.Instance != null && VideoAdManager.Instance.IsAdReady())
			{
				// A fade starts only when the state would change, so a fade already heading that
				// way is not restarted.
				if(m_currentState == ButtonState.FadingOut || m_currentState == ButtonState.Inactive)
				{
					SetState(ButtonState.FadingIn);
				}
			}
			else
			{
				if(m_currentState == ButtonState.FadingIn || m_currentState == ButtonState.Active)
				{
					SetState(ButtonState.FadingOut);
				}
			}
			m_timeSinceLastAdCheck = 0;
		}
	}

	public void PlayVideoAd()
	{
		if(VideoAdManager.Instance != null)
		{
			VideoAdManager.Instance.PlayAdVideo();
		}
	}
	void UpdateBackgroundPulse()
	{
		m_pulseTime += Time.deltaTime;
		if (m_pulseTime > TotalPulseTime)
		{
			m_pulseTime -= TotalPulseTime;
		}

		if (m_sprAdUnderlay != null) 
		{
			float position = m_pulseTime / TotalPulseTime;
			// t follows a sine wave over the 2-second period. Position 0.25 gives t = 1 and alpha
			// 1, and position 0.75 gives t = 0 and alpha 0.3 (MinPulseAlpha).
			float t = (1 + Mathf.Sin (position * 2 * Mathf.PI)) / 2;
			float alpha = MinPulseAlpha + (1-MinPulseAlpha)*t;
			m_sprAdUnderlay.alpha = alpha;
		}
	}
}
