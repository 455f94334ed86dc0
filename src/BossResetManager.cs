/*
 * Shows a countdown to the next boss reset and performs the reset when it is due. At most every 30
 * minutes, or when the device clock seems to have moved back, it asks a time server for the
 * current time. FinishWebRequest stores the offset between server and device time and flags a
 * reset if the server time is past the saved reset date. Update checks each frame; once a check is
 * done it shows the countdown on the corrected clock, and when time runs out it resets the boss
 * level and grants tokens. The request callback and Update share m_testDone, m_resetDue and
 * m_timeDiff.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System;
using System.Net;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class BossResetManager : MonoBehaviour {
    public HttpWebRequest m_request;
    public UILabel m_lblTimeRemaining;
    public string TimeUrl = "https://game-server.example/app/multi/time";

    public TimeSpan m_timeDiff = TimeSpan.FromSeconds(0);
    private bool m_testDone;
    private bool m_clockEnabled;
    public bool m_resetDue;
	public void Start () {
  // Replaces the process-wide certificate callback, so every HttpWebRequest depends on Validator's
  // answer.
  ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(BossResetManager.Validator);

        // A check is needed when the last one is more than 30 minutes away or lies in the future.
        // Otherwise the countdown starts at once with m_timeDiff still zero, which means it runs
        // on the device clock.
        if (Math.Abs((DateTime.Now - WebServiceManager.m_lastTimeCheck).TotalMinutes) > 30 || DateTime.Now < WebServiceManager.m_lastTimeCheck) {
            m_testDone = false;
            DoCheck();
        } else {
            m_testDone = true;
        }
	}

    void DoCheck() {
        // Same guard as Start, re-run every frame from Update, so a fresh request goes out at most
        // once per 30 minutes while a boss level is unlocked.
        if (Math.Abs((DateTime.Now - WebServiceManager.m_lastTimeCheck).TotalMinutes) > 30 || DateTime.Now < WebServiceManager.m_lastTimeCheck) {
            m_testDone = false;
            Common.logDebug("starting check");
           m_lblTimeRemaining.gameObject.SetActive(false);

            if (SavedGameState.BossLevelUnlocked > 0) {
                m_request = (HttpWebRequest)WebRequest.Create(TimeUrl);
                // Disables caching so that each request returns the current server time.
                m_request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                m_request.BeginGetResponse(new AsyncCallback(FinishWebRequest), this);
                // Stamped only when a request is sent, so the next check follows 30 minutes later
                // or a clock moved back, and a locked boss level is checked again until unlocked.
                WebServiceManager.m_lastTimeCheck = DateTime.Now;
            }
            // The countdown stays hidden until m_testDone turns true.
            enableClock(false);
        }
    }

    private void enableClock(bool enable) {
        if (m_clockEnabled != enable) {
            m_lblTimeRemaining.gameObject.SetActive(enable);
            m_clockEnabled = enable;
        }
    }
	// Update is called once per frame
    void Update() {
        
        DoCheck();
        if(m_testDone && !m_clockEnabled) {
            enableClock(true);
        }
        if (m_testDone){
            // Device time shifted by the server offset.
            DateTime timeNow = DateTime.Now + m_timeDiff;

            TimeSpan remainingTime = SavedGameState.DateBossReset - timeNow;
            if (remainingTime < TimeSpan.Zero) {
                m_resetDue = true;
                remainingTime = TimeSpan.Zero;
            }



            // Only the hours, minutes and seconds components are shown; for example, 5 h 3 min 9 s
            // reads "05:03:09".
            m_lblTimeRemaining.text = remainingTime.Hours.ToString().PadLeft(2, '0') + ":" + remainingTime.Minutes.ToString().PadLeft(2, '0') + ":" + remainingTime.Seconds.ToString().PadLeft(2, '0');
            if(m_resetDue) {
                // The next reset is scheduled from the corrected time, and the flag is cleared so
                // the reset runs once.
                resetBossBattle(DateTime.Now + m_timeDiff);
                m_resetDue = false;
            }
        }
    }

    public static bool Validator(object sender, X509Certificate certificate, X509Chain chain,
                        SslPolicyErrors sslPolicyErrors) {
             // Accepts a certificate only when there are no SSL policy errors.
             return sslPolicyErrors == SslPolicyErrors.None;
 
     }

    /// <summary>
    /// Runs as the BeginGetResponse callback when the response arrives; the manager instance comes
    /// in through AsyncState.
    /// </summary>
    static void FinishWebRequest(IAsyncResult result) {
        BossResetManager manager = (BossResetManager)result.AsyncState;
        HttpWebRequest request = manager.m_request;

        try {

            HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result);

            // if a response has been found
            if (response.StatusCode == HttpStatusCode.OK) {

                // get the response stream
                StreamReader reader = new StreamReader(response.GetResponseStream());

                // read the response into memory and log it
                string jsonResponse = reader.ReadToEnd();
                Common.logDebug("Response=" + jsonResponse);
                // parse the response into a JSON object
                JSONObject challenge = JSONObject.Parse(jsonResponse);
                string sDate = challenge.GetString("iso");
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-GB");
                // AssumeUniversal reads a time without an offset as UTC and returns it in local
                // time, so it can be compared with DateTime.Now.
                DateTime serverTime = DateTime.Parse(sDate, culture, System.Globalization.DateTimeStyles.AssumeUniversal);
                // m_testDone is set only on an OK response that parses. Any exception is logged
                // and leaves it and m_timeDiff unchanged.
                manager.m_testDone = true;
                if(serverTime > SavedGameState.DateBossReset) {
                    manager.m_resetDue =true;
                }
                // For example, a server time of 12:00:10 against a device time of 12:00:00 gives
                // +10 seconds.
                manager.m_timeDiff = serverTime -DateTime.Now;
            }
            response.Close();
        } catch (Exception e) {
            Debug.LogError("error " + e);
            return;
        }

    }

    public void resetBossBattle(DateTime timeNow) {
        // The next reset is 20 hours after the given time, and the boss level returns to 0.
        DateTime reset = timeNow.AddHours(20);
        Common.logDebug("Reset Due " + reset);
        SavedGameState.DateBossReset = reset;
        SavedGameState.BossLevel = 0;
        // Each reset grants BossBattle.DefaultTokenAmount tokens, capped at BossBattle.MaxTokenAmount.
        // For example, 45 tokens become 50.
        SavedGameState.BossTokens+= BossBattle.DefaultTokenAmount;
        if(SavedGameState.BossTokens > BossBattle.MaxTokenAmount) {
            SavedGameState.BossTokens = BossBattle.MaxTokenAmount;
        }
    }
}
