using UnityEngine;

public class AnalyticsLogScene : MonoBehaviour
{
	public bool StartSession;

	void Start ()
	{
		// Nothing is logged when no analytics instance exists yet.
		if(GoogleAnalytics.instance != null)
		{
			// Logs the loaded level's name once, when this object starts.
			GoogleAnalytics.instance.LogScreen(Application.loadedLevelName, StartSession);
		}
	}
}
