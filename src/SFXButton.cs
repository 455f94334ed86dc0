/*
 * Binds a UIToggle to AudioManager.SFXOn and, when MusicToo is set, to MusicOn as well. Awake
 * finds or creates the persistent BackgroundMusic object, then applies the toggle once so the
 * playing audio matches the stored state.
 */
using UnityEngine;

public class SFXButton : MonoBehaviour
{
	GameObject m_bgMusic = null;
	
	public SFXButton ()
	{
	}
	
	void Awake()
	{
		this.gameObject.GetComponent<UIToggle>().startsActive = AudioManager.SFXOn;
		m_bgMusic = GameObject.Find("BackgroundMusic");
		if(m_bgMusic == null ){
			// Loaded from Resources and renamed so that later lookups by the name
			// "BackgroundMusic" find it without a clone suffix.
			m_bgMusic = (GameObject)Object.Instantiate(Resources.Load<GameObject>("BackgroundMusic"));
			m_bgMusic.name = "BackgroundMusic";
		}
		
		// Keeps the music object, and so the playing track, alive across scene loads.
		DontDestroyOnLoad(m_bgMusic);
		OnToggle();
	}
	
	public bool MusicToo = true;
	
	public void OnToggle()
	{
		bool sfxOn = this.gameObject.GetComponent<UIToggle>().value;
		AudioManager.SFXOn = sfxOn;
		
		if(MusicToo){
			AudioManager.MusicOn = sfxOn;
			
			if(m_bgMusic != null){
				if(AudioManager.MusicOn){
					// Play is skipped when the track is already running, so turning sound on does
					// not restart it.
					if(!m_bgMusic.GetComponent<AudioSource>().isPlaying){
						Common.logDebug("playing music");
						m_bgMusic.GetComponent<AudioSource>().Play();
					}
				}else{
					m_bgMusic.GetComponent<AudioSource>().Stop();
				}
			}
		}
	}
}
