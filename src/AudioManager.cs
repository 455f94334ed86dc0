using UnityEngine;

// static class manager of sound on/off settings
public static class AudioManager
{
	private static bool 	dirty; // settings for sound/music on/off has changed
	private static bool 	loaded; // default settings has been loaded
	private static bool 	sfxOn = true; // enables or disables sfx
	private static bool 	musicOn = true; // enables or disables music
	private static int 		trackNumber = 1; // default music track

	public static bool SFXOn 
	{
		get { 
			if (!loaded) {
				LoadSettings();
			}
			return sfxOn;
		}
		set { 
			// Comparing through the property loads stored settings first, which resets dirty, so
			// the flag reflects a real change against saved values.
			dirty |= (AudioManager.SFXOn != value); // set dirty flag only if settings has changed
			sfxOn = value;
			SaveSettings();
		}
	}

	public static bool MusicOn 
	{
		get { 
			if (!loaded) {
				LoadSettings();
			}
			return musicOn;
		}
		set { 
			dirty |= (AudioManager.MusicOn != value); // set dirty flag only if settings has changed
			musicOn = value;
			SaveSettings();
		}
	}

	public static int TrackNumber 
	{
		get {
			if (!loaded) {
				LoadSettings();
			}
			return trackNumber;
		}
		set {
			dirty |= (AudioManager.TrackNumber != value); // set dirty flag only if settings has changed
			trackNumber = value;
			SaveSettings();
		}
	}


	public static void LoadSettings ()  // load and set default settings from PlayerPrefs
	{
		// Missing keys mean on, and any stored value other than 1 reads as off.
		sfxOn = PlayerPrefs.GetInt("Audio.SFX", 1) == 1;
		musicOn = PlayerPrefs.GetInt("Audio.Music", 1) == 1;
		// Defaults to track 1 when nothing has been saved.
		trackNumber = PlayerPrefs.GetInt("Audio.Track", 1);
		loaded = true;
		// Freshly loaded values match storage, so there is nothing to save.
		dirty = false;
	}

	public static void SaveSettings () //  save current sound and music settings to PlayerPrefs
	{
		// Unchanged settings skip both the writes and the disk flush.
		if (dirty) { // if any changes, save them
			PlayerPrefs.SetInt("Audio.SFX", sfxOn ? 1 : 0);
			PlayerPrefs.SetInt("Audio.Music", musicOn ? 1 : 0);
			PlayerPrefs.SetInt("Audio.Track", trackNumber);
			PlayerPrefs.Save();
			dirty = false;
		}
	}
}
