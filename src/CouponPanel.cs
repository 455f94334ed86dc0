/*
 * Coupon entry panel. Submit sends the trimmed, upper-cased code to WebServiceManager and
 * subscribes to CouponCodeEvent. GotCouponResult unsubscribes, shows a localized outcome, applies
 * gems or cheat toggles, and closes after five seconds. The busy flag records a live subscription
 * so OnDisable can drop it.
 */
using UnityEngine;

public class CouponPanel : MonoBehaviour
{
	public GameObject OKButton;
	public GameObject CancelButton;
	
	public UILabel CouponLabel;
	public UILabel MessageLabel;
	
	public AudioSource RewardSound;
	
	private enum MessageState { Normal, Success, Failed }
	
	private UIInput inputScript;
	private bool busy = false;
	
	void Awake()
	{
		inputScript = gameObject.GetComponent<UIInput>();
		// Pressing return submits the input.
		inputScript.onReturnKey = UIInput.OnReturnKey.Submit;
	}
	
	/// <summary>
	/// Resets buttons, labels and input on every activation so each opening starts blank with the
	/// field focused.
	/// </summary>
	void OnEnable()
	{
		if (OKButton != null)
			OKButton.SetActive(true);
		
		if (CancelButton != null)
			CancelButton.SetActive(true);
		
		if (MessageLabel != null)
			MessageLabel.text = string.Empty;
		
		if (CouponLabel != null)
			CouponLabel.text = string.Empty;
		
		inputScript.enabled = true;
		inputScript.value = string.Empty;
		inputScript.isSelected = true;
		inputScript.UpdateLabel();
	}
	
	/// <summary>
	/// Disabling mid-request unsubscribes so a late reply is ignored, and cancels any pending
	/// five-second auto-close.
	/// </summary>
	void OnDisable()
	{
		if (busy)
		{
			WebServiceManager.instance.CouponCodeEvent -= GotCouponResult;
			busy = false;
		}
		
		CancelInvoke("Cancel");
	}
	
	public void Open()
	{
		// Toggling off then on forces OnDisable and OnEnable, which resets the panel even when it
		// is already open.
		gameObject.SetActive(false);
		gameObject.SetActive(true);
		SetMessageState(MessageState.Normal);
		SetMessage("ENTER_CODE");
		
	}
	
	public void Cancel()
	{
		gameObject.SetActive(false);
	}
	
	public void Submit()
	{
		// Reads the label, not the input value. Blank or whitespace-only text does nothing, and "
		// ab1 " becomes "AB1".
		string coupon = CouponLabel.text.Trim().ToUpper();
		if (coupon == string.Empty)
			return;
		
		Common.logDebug("Submit code " + coupon);
		HideButtons();
		
		if (WebServiceManager.instance == null)
		{
			Debug.LogError("No WebServiceManager yet");
			SetMessageState(MessageState.Failed);
			SetMessage("WEBERR");
			// Without a web service, the error stays visible for five seconds before the panel
			// closes.
			Invoke("Cancel", 5f);
		}
		else
		{
			// Set before subscribing, so OnDisable knows to unsubscribe.
			busy = true;
			inputScript.enabled = false;
			SetMessageState(MessageState.Normal);
			SetMessage("CHECKING");
			WebServiceManager.instance.CouponCodeEvent += GotCouponResult;
			WebServiceManager.instance.CheckCouponCode(coupon);
		}
	}
	
	private void HideButtons()
	{
		if (OKButton != null)
			OKButton.SetActive(false);
	}
	
	private void SetMessage(string mesgCode, params object[] args)
	{
		// Clears the typed code so only the message shows. args fill the localized format
		// placeholders.
		CouponLabel.text = string.Empty;
		MessageLabel.text = string.Format(Localization.Get(mesgCode), args);
	}
	
	private void SetMessageState(MessageState state)
	{
	}
	
	private void GotCouponResult(CouponValue result)
	{
		Common.logDebug("GotCouponResult " + result);
		// Unsubscribes first so each request is handled once.
		WebServiceManager.instance.CouponCodeEvent -= GotCouponResult;
		busy = false;
		
		switch (result.Type)
		{
		case CouponType.ALREADY_USED:
			SetMessageState(MessageState.Failed);
			SetMessage("CODEUSED");
			break;
		
		case CouponType.GEMS:
			SetMessageState(MessageState.Success);
			SetMessage("GOTGEMS", result.Value);
			SavedGameState.AddCurrency(result.Value, false);
			MakeRewardSound();
			break;
		
		case CouponType.INVALID:
			SetMessageState(MessageState.Failed);
			SetMessage("INVALID");
			break;
		
		// Toggle's return value picks the on or off message, and the cheat name comes from
		// localizing "CHEAT_" plus its code.
		case CouponType.CHEAT:
			// Toggle the cheat state
			bool cheatResult = CheatManager.Toggle(result.CheatCode);
			
			SetMessageState(MessageState.Success);
			
			if (cheatResult)
			{
				SetMessage("CHEATON", Localization.Get("CHEAT_" + result.CheatCode));
			}
			else
			{
				SetMessage("CHEATOFF", Localization.Get("CHEAT_" + result.CheatCode));
			}
			
			MakeRewardSound();
			break;
		
		default:
			SetMessageState(MessageState.Failed);
			SetMessage("WEBERR");
			break;
		}
		
		// Every outcome closes the panel five seconds later.
		Invoke("Cancel", 5f);
	}
	
	private void MakeRewardSound()
	{
		if (RewardSound != null && AudioManager.SFXOn)
			RewardSound.Play();
	}
}
