/*
 * Half a second after start, clears the remembered coupon codes, subscribes to the manager's
 * coupon event and sends every configured coupon code to be checked. Each result is matched to the
 * first untested expectation with the same code. It is compared by type, then by gem amount or
 * cheat name, and counted as passed or failed. A summary is logged once the counts cover every
 * expectation.
 */
using UnityEngine;

using System;

public class TestCouponCodes : MonoBehaviour {
	[Serializable]
	public class CouponTestExpectation {
		public string CouponCode;
		public CouponType ExpectedType;
		public int ExpectedAmount;
		public Cheat ExpectedCheat;

		[HideInInspector]
		public bool Tested;
	}

	public CouponTestExpectation[] CouponTests;

	/// <summary>
	/// Tells wether tests were successful.
	/// </summary>
	private int numTestsPassed, numTestsFailed;

	// Use this for initialization
	void Start () {
		Invoke("BeginTests", 0.5f);
	}

	private void BeginTests() {
		Debug.Log("BeginTests", this);

		// If the manager has not registered itself by now, the tests stop here and no results are
		// ever counted.
		if (WebServiceManager.instance == null) {
			Debug.LogError("No WebServiceManager yet");
			return;
		}

		// Forget all used coupon codes
		WebServiceManager.instance.ForgetUsedCoupons();

		WebServiceManager.instance.CouponCodeEvent += GotCouponResult;
		
		foreach (CouponTestExpectation exp in CouponTests) {
			WebServiceManager.instance.CheckCouponCode(exp.CouponCode);
		}
	}

	private void GotCouponResult(CouponValue result) {
		Common.logDebug("GotCouponResult " + result);
		
		foreach (CouponTestExpectation exp in CouponTests) {
			if (exp.Tested)
				continue;
			// When two expectations share a code, each result marks only the first untested one,
			// so both need their own result.
			if (exp.CouponCode == result.Code) {
				exp.Tested = true;

				if (result.Type != exp.ExpectedType) {
					Common.logDebug("FAILED expected " + exp.ExpectedType);
					++numTestsFailed;
				}
				else if (result.Type == CouponType.GEMS
					&& result.Value != exp.ExpectedAmount) {
					Common.logDebug("FAILED expected "
					                + exp.ExpectedAmount + " gems");
					++numTestsFailed;
				}
				else if (result.Type == CouponType.CHEAT
					&& result.CheatCode != exp.ExpectedCheat.ToString()) {
					Common.logDebug("FAILED expected cheat "
					                + exp.ExpectedCheat);
					++numTestsFailed;
				}
				else {
					++numTestsPassed;
					Common.logDebug("PASSED");
				}
				break;
			}
		}

		// A code that never produces a result keeps the sum below the array length, so the summary
		// is never logged.
		if (numTestsPassed + numTestsFailed == CouponTests.Length) {
			Common.logDebug("ALL TESTS COMPLETED\nPASSED: " + numTestsPassed
			+ ", FAILED: " + numTestsFailed);
		}
	}
}
