// Stand-in for the AdColony video ads plugin (AdColony, ADCVideoZoneType), written from the game's
// calls. There is no ad network here: no video is ready unless a test says so, and showing a ready
// video finishes it at once and reports its reward.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ADCVideoZoneType
{
    None,
    Interstitial,
    V4VC
}

public static class AdColony
{
    class Video
    {
        public int amount;
        public string currency;
    }

    static readonly HashSet<string> s_zones = new HashSet<string>();
    static readonly Dictionary<string, Video> s_ready = new Dictionary<string, Video>();

    public static Action<bool> OnVideoFinished;
    public static Action<bool, string, int> OnV4VCResult;

    public static void Configure(string appVersion, string appId, params string[] zoneIds)
    {
        Debug.Log("AdColony: configured " + appId + " (" + appVersion + ")");
        foreach (string zone in zoneIds)
            s_zones.Add(zone);
    }

    public static bool IsV4VCAvailable(string zone)
    {
        return s_zones.Contains(zone) && s_ready.ContainsKey(zone);
    }

    public static int GetV4VCAmount(string zone)
    {
        return IsV4VCAvailable(zone) ? s_ready[zone].amount : 0;
    }

    public static bool OfferV4VC(bool postPopup, string zone)
    {
        return ShowV4VC(postPopup, zone);
    }

    public static bool ShowV4VC(bool postPopup, string zone)
    {
        if (!IsV4VCAvailable(zone))
            return false;
        Video video = s_ready[zone];
        s_ready.Remove(zone);
        if (OnVideoFinished != null)
            OnVideoFinished(true);
        if (OnV4VCResult != null)
            OnV4VCResult(true, video.currency, video.amount);
        return true;
    }

    /// <summary>Not an AdColony API, for the host/tests: a video worth that reward is ready in the
    /// zone (once the game has configured the zone); showing it uses it up.</summary>
    public static void SetVideoReady(string zone, int amount, string currency = "Gems")
    {
        s_ready[zone] = new Video { amount = amount, currency = currency };
    }
}
