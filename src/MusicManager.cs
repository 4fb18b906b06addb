using UnityEngine;

/// <summary>
/// Background music: the first instance is kept across scenes and plays the music source, whose
/// volume the music slider sets and PlayerPrefs keeps as "MusicVolume".
/// </summary>
public class MusicManager : MonoBehaviour {

	public AudioSource musicSource;

	private static MusicManager instance;

	public static MusicManager Instance {
		get {
			return instance;
		}
	}

	private void Awake() {
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);

		// read in saved volume
		ValueChangeCheck(PlayerPrefs.GetFloat("MusicVolume", 1.0f));
		musicSource.Play();
	}

	// music bar var
	public void ValueChangeCheck(float vol) {
		PlayerPrefs.SetFloat("MusicVolume", vol);
		musicSource.volume = vol;
	}

	/// <summary>
	/// Starts the music again for the scene being loaded.
	/// </summary>
	public void ChangeScene() {
		musicSource.Stop();
		musicSource.Play();
	}
}
