// Stand-in for the Google Analytics plugin's GoogleAnalytics component, written from the game's
// calls. There is no analytics service here: it keeps what it is given and logs it.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour
{
    static GoogleAnalytics s_instance;

    /// <summary>Not a plugin API, for the host/tests: every event, screen and purchase given.</summary>
    public readonly List<string> Logged = new List<string>();

    /// <summary>The scene's analytics object; made (kept across scenes) when there is none.</summary>
    public static GoogleAnalytics instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("GoogleAnalytics");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<GoogleAnalytics>();
            }
            return s_instance;
        }
    }

    void Awake()
    {
        if (s_instance == null)
            s_instance = this;
    }

    void Keep(string entry)
    {
        Logged.Add(entry);
        Debug.Log("GoogleAnalytics: " + entry);
    }

    public void LogEvent(string category, string action, string label, int value)
    {
        Keep("Event " + category + " / " + action + " / " + label + " / " + value);
    }

    public void LogPurchase(string receipt, PurchasableItem item)
    {
        Keep("Purchase " + item.Id + " / " + item.localizedPriceString + " / " + receipt);
    }

    public void LogScreen(string screen, bool startSession)
    {
        Keep("Screen " + screen + (startSession ? " / session start" : ""));
    }
}
