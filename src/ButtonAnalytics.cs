/*
 * Logs each click to Google Analytics under ButtonName, which defaults to the object name and can
 * carry the scene as a suffix; the value is 1 only for a checked toggle.
 */
using UnityEngine;

public class ButtonAnalytics : MonoBehaviour 
{
	public bool IncludeSceneName;
	public string ButtonName = string.Empty;
	
	void Start () 
	{
		if(ButtonName == string.Empty)
		{
			ButtonName = gameObject.name;
		}
		if(IncludeSceneName)		
		{
			ButtonName += "." + Application.loadedLevelName;
		}
	}

	
	public void OnClick () 
	{
		int value = 0;
		if(UIToggle.current && UIToggle.current.value)
		{
			value = 1;
		}
		
		if(GoogleAnalytics.instance)
		{
			GoogleAnalytics.instance.LogEvent("UI", "Click", ButtonName, value);		
		}
	}
}
