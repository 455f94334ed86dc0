/*
 * In one call, resets the saved game state, clears stored transactions and the recovery flag, and
 * forgets used coupons.
 */
using UnityEngine;

public class TestResetGameState : MonoBehaviour
{
    public void DoIt()
    {
        SavedGameState.ResetEverything();
        Unibiller.clearTransactions();
        PlayerPrefs.DeleteKey("Transactions Checked"); // clear recovery
        WebServiceManager.instance.ForgetUsedCoupons();
    }
}
