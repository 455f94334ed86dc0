using UnityEngine;

public class VideoAdManager : MonoBehaviour
{
	internal const string AdColonyID  = "YOUR_ADCOLONY_APP_ID";
	private const string GoogleAppID  = "YOUR_ADCOLONY_APP_ID";
	private const string AmazonAppID  = "YOUR_AMAZON_APP_ID";

	internal const string AdColonyZoneIDrewardType = "YOUR_ADCOLONY_ZONE_ID";
	private const string GoogleZoneID = "YOUR_ADCOLONY_ZONE_ID";
	private const string AmazonZoneID = "YOUR_AMAZON_ZONE_ID";

	internal static VideoAdManager Instance;

	private GameObject m_PopupRewardMessage;
	private UILabel m_txtPopupDescription;
	private DelayedTextWrapper m_txtPopupDescriptionWrap;
	private GameObject m_btnpopupVideoOk;
	private GameObject m_btnpopupVideoCancel;
	private GameObject m_btnpopupVideoDismiss;

	private static bool AdColonySetUp = false;

	private static bool m_showVideoAds = false;

	private static bool OverideAdsForLanguage = false;

	float m_startFontSize;

	void Awake()
	{
		Instance = this;

		SetUpAdColony (); 

		GameObject descriptionObj = Common.Find(gameObject, "PopupDescription", true);
		m_PopupRewardMessage = Common.Find(this.gameObject, "GeneralPopup", true);

		if(descriptionObj != null)
		{
			m_txtPopupDescription = descriptionObj.GetComponent<UILabel>();

			m_txtPopupDescriptionWrap = descriptionObj.GetComponent<DelayedTextWrapper>();

			m_startFontSize = m_txtPopupDescription.fontSize;
			if(m_PopupRewardMessage != null)
			{
				UISprite popupWidget = m_PopupRewardMessage.GetComponent<UISprite>();

				if(popupWidget != null)
				{
					float screenScale = Screen.height / 600f;
					Common.logDebug("popupWidget.GetAtlasSprite().height:" + popupWidget.GetAtlasSprite().height);
					Common.logDebug("popupWidget.height:" + popupWidget.height);
					int scaledFontSize = Mathf.FloorToInt(m_startFontSize * screenScale);

					if (screenScale < 1f) {
						m_txtPopupDescription.effectStyle = UILabel.Effect.None;
					}

					m_txtPopupDescription.fontSize = scaledFontSize;
                }
			}
		}

		m_btnpopupVideoOk = Common.Find(this.gameObject, "btnpopupVideoYes", true);
		m_btnpopupVideoDismiss = Common.Find(this.gameObject, "btnpopupVideoDismiss", true);
		m_btnpopupVideoCancel = Common.Find(this.gameObject, "btnpopupVideoNo", true);


		HidePopup();

		if (m_showVideoAds) 
		{
			// Register a callback for receiving a notification when an ad finishes
			AdColony.OnVideoFinished += VideoFinished;

			// Check for pending V4VC event results
			AdColony.OnV4VCResult = OnV4VCResult;
		}
	}

	void OnDestroy()
	{
		AdColony.OnVideoFinished -= VideoFinished;
	}

	internal static void SetUpAdColony()
	{
		if(!Application.isEditor)
		{
	#if UNITY_IPHONE
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{

				if(AdsAvailableForLanguage(Application.systemLanguage))
				{
					m_showVideoAds = true;
				}
			}
	#elif UNITY_ANDROID
		if (Application.platform == RuntimePlatform.Android)
		{
				if (AdsAvailableForLanguage (Application.systemLanguage)) {
					m_showVideoAds = true;
				}
		}
	#endif
		}

		if (m_showVideoAds && !AdColonySetUp) {
			TextAsset appVersion = Resources.Load<TextAsset> ("textfiles/version");
			string versionText = "1.0.2";
			if (appVersion != null) {
				versionText = appVersion.text;
			}
			#if UNITY_IPHONE
			string AppStore = "iosexclusive";
			#else
			#if UNITY_XBOX360
			string AppStore = "amazonkindle";
			#else
			string AppStore = "google";
			#endif
			#endif

			AdColony.Configure (
				"version:" + versionText + ",store:" + AppStore,
				AdColonyID,
				AdColonyZoneIDrewardType);
				AdColonySetUp = true;
		}
	}

	//for Marketing reasons only enable ads in some languages
	private static bool AdsAvailableForLanguage(SystemLanguage sysLanguage)
	{
		if (OverideAdsForLanguage) {
			return true;
		}
		switch (sysLanguage) {
		case SystemLanguage.Thai:
		case SystemLanguage.Turkish:
		case SystemLanguage.Vietnamese:
		case SystemLanguage.Portuguese:
		case SystemLanguage.Russian:
		case SystemLanguage.Chinese:
		case SystemLanguage.Indonesian:
			return true;
		default:
			return false;
		}
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	void HidePopup()
	{
		if (m_PopupRewardMessage) 
		{
				m_PopupRewardMessage.SetActive(false);
				m_PopupRewardMessage.transform.localPosition = new Vector3(0,0,3000);
		}
	}

	void ShowRewardAdPopup(string strText, bool showOK)
	{
		if (m_txtPopupDescription != null && m_txtPopupDescriptionWrap != null)
		{
			m_txtPopupDescription.text = string.Empty;
			m_txtPopupDescriptionWrap.TextToWrap = strText;
		}

		if(m_btnpopupVideoOk != null)
		{
			if(m_btnpopupVideoOk.activeSelf != showOK)
			{
				m_btnpopupVideoOk.SetActive(showOK);
			}
		}

		if(m_btnpopupVideoCancel != null)
		{
			if(m_btnpopupVideoCancel.activeSelf != showOK)
			{
				m_btnpopupVideoCancel.SetActive(showOK);
			}
		}

		if(m_btnpopupVideoDismiss != null)
		{
			if(m_btnpopupVideoDismiss.activeSelf == showOK)
			{
				m_btnpopupVideoDismiss.SetActive(!showOK);
			}
		}

		if(m_btnpopupVideoOk != null)
		{
			if(m_btnpopupVideoOk.activeSelf != showOK)
			{
				m_btnpopupVideoOk.SetActive(showOK);
			}
		}

		if (m_PopupRewardMessage != null)  
		{
			m_PopupRewardMessage.SetActive(true);
			m_PopupRewardMessage.transform.localPosition = new Vector3(0,0,-30f);
		}
	}

	void paddedWrappedText(UILabel label, string text, int numLines)
	{
		text = text.Replace('\u00A0', ' ');
		string wrappedText = string.Empty;
		Common.logDebug("text:" + text);
		label.Wrap(text, out wrappedText);
		Common.logDebug("wrappedtext:" + wrappedText);
		string[] splitWrapped = wrappedText.Split('\n');

		int numExtraLines = numLines - splitWrapped.Length;
		Common.logDebug("splitWrapped.Length:" + splitWrapped.Length + "numExtraLines:" + numExtraLines);
		for(int i = 0; i < numExtraLines/2; i++)
		{
			wrappedText = '\n' + wrappedText + '\n';
		}
		label.text = wrappedText;
	}

	public void CloseRewardPopup()
	{
		HidePopup();
	}

	private bool VideoRewardAdAvailable()
	{
		if (m_showVideoAds) 
		{
			return AdColony.IsV4VCAvailable (AdColonyZoneIDrewardType);
		}
		return false;
	}

	// ------------------------------
	// Ad Callback Functions
	// ------------------------------

	void VideoFinished (bool adShown)
	{
		Debug.Log ("AdColony:VideoFinished");
	}

	public void PlayVideoConfirmed()
	{
		HidePopup();

		PlayV4VCAd (AdColonyZoneIDrewardType, false, false);
	}

	internal void PlayAdVideo()
	{
		if(AdColony.IsV4VCAvailable(AdColonyZoneIDrewardType))
		{
			int amount = AdColony.GetV4VCAmount(AdColonyZoneIDrewardType);

			string strPopup = Localization.Get("ADCOL_WATCH_POP");
			Common.logDebug(strPopup);
			if(strPopup.Contains("(0)"))
			{
				strPopup = strPopup.Replace("(0)", amount.ToString());
			}
			ShowRewardAdPopup(strPopup, true);
		}
		else
		{
			string strPopup = Localization.Get("ADCOL_NO_VID_POP");
			Common.logDebug(strPopup);
			ShowRewardAdPopup(strPopup, false);
		}
	}

	internal bool IsAdReady()
	{
		return Instance != null && m_showVideoAds && AdColony.IsV4VCAvailable(AdColonyZoneIDrewardType);
	}

	public void PlayV4VCAd (string zoneID, bool prePopup, bool postPopup)
	{
		if(AdColony.IsV4VCAvailable(zoneID))
		{
			Debug.Log("AdColony:Play AdColony V4VC Ad");

			// Play ad by offering prepopup and/or a post popup using the default informational text in dashboard or in-app purchase if reward has already been reached:
			if(prePopup) AdColony.OfferV4VC (postPopup, zoneID);

			// Skip pre-popup:
			else AdColony.ShowV4VC (postPopup, zoneID);
		}
		else
		{
			Debug.Log("AdColony:V4VC Ad Not Available");
		}
	}

	private void AddGemsReward(int amount)
	{
		SavedGameState.AddCurrency(amount, false);
	}

	void OnV4VCResult (bool success,string name, int amount)
	{
		if(success)
		{
			Debug.Log("AdColony:V4VC SUCCESS: name = " + name + ", amount = " + amount);
			AddGemsReward(amount);
			string strPopup = Localization.Get("ADCOL_REWARD_POP");
			if(strPopup.Contains("(0)"))
			{
				strPopup = strPopup.Replace("(0)", amount.ToString());
			}
			ShowRewardAdPopup(strPopup, false);
		}
		else
		{
			Debug.Log("AdColony:V4VC FAILED!");
		}
	}
}
