/*
 * Mirrors AudioManager.MusicOn in a UIToggle: Awake seeds the toggle's start state from the flag,
 * and OnToggle writes the toggle value back and starts or stops the audio source on the object
 * named BackgroundMusic.
 */
using UnityEngine;

public class MusicButton : MonoBehaviour
{
	public MusicButton ()
	{
	}
	
	void Awake()
	{
		this.gameObject.GetComponent<UIToggle>().startsActive = AudioManager.MusicOn;
	}
	
	public void OnToggle()
	{
		AudioManager.MusicOn = this.gameObject.GetComponent<UIToggle>().value;

		if (AudioManager.MusicOn) {
			Common.logDebug("playing music");
            GameObject.Find("BackgroundMusic").GetComponent<AudioSource>().Play();	
        } else {
			GameObject.Find("BackgroundMusic").GetComponent<AudioSource>().Stop();	
        }
	}
}
