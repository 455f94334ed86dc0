/*
 * Keeps one persistent component that runs web-service calls as coroutines and passes results to
 * callbacks or events. Each public method only starts a coroutine. That coroutine gets a request
 * from the WebServices client, runs it to completion with StartCoroutine, then reads Status and
 * Result. Settings are fetched whenever SettingsLanguage is set and are read through GetSetting.
 * Coupon results are cached in memory and written to PlayerPrefs as a comma-joined list when the
 * component is disabled. Purchase verification sends a random nonce with the receipt and calls
 * back only when the reply checks out against it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Alnero;
using Boomlagoon.JSON;

/// <summary>
/// Webservice manager is a singleton for accessing web services.
/// </summary>
public class WebServiceManager : MonoBehaviour {
	[HideInInspector]
	public static WebServiceManager instance;

	public string ServerUrl = "https://multi.example";

	public Action GotSettingsEvent;

	public Action<CouponValue> CouponCodeEvent;

	public delegate void PurchaseVerified(string receipt, PurchasableItem item);

	public delegate void RequestCallback(IRequest<JSONObject> request);

	private WebServices webService;

	private JSONObject settings;

	private string settingsLang = string.Empty;

	private IDictionary<string, CouponValue> couponCache;

	private bool cacheSaved = true;

	/// <summary>
	/// The first instance survives scene loads and builds the client from ServerUrl as set at
	/// Awake; any later copy destroys its whole game object.
	/// </summary>
	private void Awake() {
		if (WebServiceManager.instance == null) {
			WebServiceManager.instance = this;
			DontDestroyOnLoad(gameObject);
			webService = new WebServices(
                ServerUrl,
                "abyss");
		}
		else {
			Destroy(this.gameObject);
		}
	}

	// Use this for initialization
	void Start () {
		if (Localization.language == null)
			Localization.language = "en";
		// Assigning the property is what starts the first settings fetch.
		SettingsLanguage = Localization.language;
	}

	void OnDisable() {
		SaveCouponCache();
	}

	public bool SettingsAvailable {
		get {
			return settings != null;
		}
	}

	/// <summary>
	/// Returns defValue both before any settings have loaded and when the key is absent.
	/// </summary>
	public string GetSetting(string key, string defValue = "") {
		if (!SettingsAvailable)
			return defValue;
		if (!settings.ContainsKey(key))
			return defValue;
		return settings.GetString(key);
	}

	/// <summary>
	/// Gets or sets the settings language.
	/// </summary>
	public string SettingsLanguage {
		get {
			// Holds the language the server reported, not the one requested, and keeps its old
			// value until a successful reply arrives.
			return settingsLang;
		}
		set {
			StartCoroutine(GetSettingsCoroutine(value));
		}
	}

	/// <summary>
	/// Checks the coupon code.
	/// Use CouponCodeEvent to get the result.
	/// </summary>
	public void CheckCouponCode(string code) {
		StartCoroutine(CheckCouponCoroutine(code));
	}

	/// <summary>
	/// Coupon codes are remembered locally so that the server is is not
	/// asked again when user re-enters the same coupon code.
	/// This method forgets all the coupon codes, for testing purposes.
	/// </summary>
	public void ForgetUsedCoupons() {
		PlayerPrefs.SetString("WebServiceManager.Coupons", string.Empty);
		PlayerPrefs.Save();
		couponCache = new Dictionary<string, CouponValue>();
		cacheSaved = true;
	}

	public void VerifyPurchase(PurchaseEvent purchase,
		PurchaseVerified purchaseVerifiedCallback)
	{
		StartCoroutine(VerifyPurchaseCoroutine(purchase,
			purchaseVerifiedCallback));
	}

	/// <summary>
	/// Gets the server time.
	/// Callback method gets an JSONObject with a key "timestamp" with value
	/// in seconds from year 1970 (UTC).
	/// </summary>
	/// <param name="callback">Callback method will be called with
	/// RequestResult.</param>
	public void GetServerTime(RequestCallback callback) {
		StartCoroutine(GetServerTimeCoroutine(callback));
	}

	/// <summary>
	/// Gets the scores of the specified boardId.
	/// Callback method gets JSONObject in format suitable for
	/// BoardData.JsonToData()
	/// </summary>
	/// <param name="callback">Callback method will be called with
	/// RequestResult.</param>
	/// <param name="scoreboard">ScoreBoard identifier.</param>
	/// <param name="playerIds">Extra Player IDs that should return a score.</param>
	public void GetScores(RequestCallback callback, string scoreboard,
		string[] playerIds) {
		StartCoroutine(GetScoresCoroutine(callback, scoreboard, playerIds));
	}

	public void PostScore(RequestCallback callback, string scoreboard,
		string playerId, int score) {
		StartCoroutine(PostScoreCoroutine(callback, scoreboard, playerId, score));
	}

	IEnumerator GetSettingsCoroutine(string lang) {
		IRequest<JSONObject> settingsRequest = webService.GetSettings(lang);
		// Yielding the started coroutine resumes this one only after the request enumerator has
		// finished.
		yield return StartCoroutine(settingsRequest);

		// A failed request changes nothing and raises no event; a reply missing a key keeps the
		// previous value for it.
		if (settingsRequest.Status == RequestStatus.STATUS_OK) {
			JSONObject response = settingsRequest.Result;
			if (response.ContainsKey("strings")) {
				settings = response.GetObject("strings");
			}
			if (response.ContainsKey("lang")) {
				settingsLang = response.GetString("lang");
			}
			if (GotSettingsEvent != null)
				GotSettingsEvent();
		}
	}

	IEnumerator GetServerTimeCoroutine(RequestCallback callback) {
		IRequest<JSONObject> timeRequest = webService.GetServerTime();
		yield return StartCoroutine(timeRequest);
		callback(timeRequest);
	}

	IEnumerator CheckCouponCoroutine(string code) {
		if (couponCache == null) {
			LoadCouponCache();
		}

		// Codes already in the cache are answered at once without a server call; the cache is
		// loaded lazily on the first check.
		if (code != null && couponCache.ContainsKey(code)) {
			if (CouponCodeEvent != null)
				CouponCodeEvent(couponCache[code]);
			Common.logDebug("Cached coupon " + couponCache[code]);
			yield break;
		}

		CouponValue result = new CouponValue(code);
		// Only space characters are trimmed, so a code of tabs still goes to the server.
		if (code == null || code.Trim(new char[]{' '}) == string.Empty) {
			result.Type = CouponType.INVALID;
			if (CouponCodeEvent != null)
				CouponCodeEvent(result);
			Common.logDebug("Invalid coupon " + result);
			yield break;
		}

		IRequest<JSONObject> couponRequest = webService.RedeemCoupon(code);
		yield return StartCoroutine(couponRequest);

		// Other statuses, and an OK reply with neither key, leave the type as constructed.
		switch (couponRequest.Status) {
		case RequestStatus.FAIL_NOT_FOUND:
			result.Type = CouponType.INVALID;
			break;

		case RequestStatus.STATUS_OK:
			JSONObject reply = couponRequest.Result;
			if (reply.ContainsKey("cheat")) {
				result.Type = CouponType.CHEAT;
				result.CheatCode = reply.GetString("cheat");
			}
			else if (reply.ContainsKey("gems")) {
				result.Type = CouponType.GEMS;
				result.Value = (int)reply.GetNumber("gems");
			}
			break;

		default:
			Debug.LogWarning("Coupon service returned " + couponRequest.Status);
			break;
		}

		// Listeners get GEMS on this first redemption; the cached copy is marked ALREADY_USED so
		// later checks of the code report that instead.
		if (CouponCodeEvent != null)
			CouponCodeEvent(result);

		if (result.Type == CouponType.GEMS) {
			result.Type = CouponType.ALREADY_USED;
		}
		// Cheat results are reused for this session, but only ALREADY_USED entries are persisted;
		// invalid results are not cached and can be retried.
		if (result.Type == CouponType.ALREADY_USED
			|| result.Type == CouponType.CHEAT) {
			couponCache[code] = result;
			cacheSaved = false;
		}
	}

	private void LoadCouponCache() {
		couponCache = new Dictionary<string, CouponValue>();

		string pref = PlayerPrefs.GetString("WebServiceManager.Coupons",
		                                    string.Empty);

		// The stored format is codes joined by commas. Every stored code is treated as already
		// used; empty entries are no codes.
		foreach (string code in pref.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
			CouponValue value = new CouponValue(code);
			value.Type = CouponType.ALREADY_USED;
			couponCache[code] = value;
		}

		cacheSaved = true;
	}

	private void SaveCouponCache() {
		// Nothing is written when no change is pending or the cache was never loaded.
		if (cacheSaved || couponCache == null)
			return;
		
		// Codes fill the array from the start, so skipped cheat entries leave nulls only at the
		// end: for two used codes and one cheat, the array is A, B, null; Join gives "A,B," and
		// the trim gives "A,B".
		string[] toBeSaved = new string[couponCache.Count];
		int whereTo = 0;
		foreach (CouponValue value in couponCache.Values) {
			if (value.Type == CouponType.ALREADY_USED) {
				toBeSaved[whereTo++] = value.Code;
			}
		}

		string savedCoupons = string.Join(",", toBeSaved).Trim(new char[]{',', ' '});
		PlayerPrefs.SetString("WebServiceManager.Coupons", savedCoupons);
		PlayerPrefs.Save();
		Common.logDebug("WebServiceManager.Coupons: " + savedCoupons);

		cacheSaved = true;
	}

	public static DateTime m_lastTimeCheck = DateTime.MinValue;

	IEnumerator VerifyPurchaseCoroutine(PurchaseEvent purchase,
		PurchaseVerified purchaseVerifiedCallback)
	{
		byte[] nonceBytes = new byte[4];
		new RNGCryptoServiceProvider().GetBytes(nonceBytes);
		// The remainder ranges 0 to 989999998, so the nonce is between 10000000 and 999999998,
		// always eight or nine digits.
		string nonce = (10000000u
			+ BitConverter.ToUInt32(nonceBytes, 0) % 989999999u).ToString();
		
		string receipt = purchase.Receipt;
		IRequest<JSONObject> verifyRequest =
			webService.VerifyPurchase(receipt, nonce);
		yield return StartCoroutine(verifyRequest);

		// A non-OK status is logged with its numeric value, and the callback is not called.
		if (verifyRequest.Status != RequestStatus.STATUS_OK) {
			Debug.LogWarning("Purchase rejected " + purchase.Receipt);
			GoogleAnalytics.instance.LogEvent("Shop", "Reject " + (int)verifyRequest.Status,
				purchase.PurchasedItem.Id, 0);
			yield break;
		}

		// Even an OK reply must pass the nonce check; otherwise it is logged as fake with no
		// callback.
		if (webService.CheckVerifiedPurchaseResult(verifyRequest.Result, nonce)) {
			purchaseVerifiedCallback(purchase.Receipt, purchase.PurchasedItem);
		}
		else {
			GoogleAnalytics.instance.LogEvent("Shop", "Reject Fake",
				purchase.PurchasedItem.Id, 0);
		}
	}

	private IEnumerator GetScoresCoroutine(RequestCallback callback,
		string scoreboard, string[] playerIds) {
		IRequest<JSONObject> req = webService.GetScores(scoreboard, playerIds);
		yield return StartCoroutine(req);
		// The callback is optional here, while GetServerTimeCoroutine invokes its callback without
		// checking for null.
		if (callback != null)
			callback(req);
	}

	private IEnumerator PostScoreCoroutine(RequestCallback callback,
		string scoreboard, string playerId, int score) {
		IRequest<JSONObject> req = webService.PutScore(scoreboard, playerId, score);
		yield return StartCoroutine(req);
		if (callback != null)
			callback(req);
	}
}
