/*
 * Holds the game's audio sources and clips. At start it copies the saved music and sound flags
 * into two UI toggles and the source volumes. When switched, it flips those flags and saves them.
 * One-shot clips are played over two sound sources.
 */
using UnityEngine;

using UnityEngine.UI;


public class AudioController : MonoBehaviour
{
	public static AudioController instance;
	public AudioSource musicSource;
	public AudioSource soundSource;
	public AudioSource soundSource2;
	public AudioClip blockPlantSide;
	public AudioClip blockPlantTop;
	public AudioClip newRecord;
	public AudioClip gameOver;
	public Toggle musicToggle;
	public Toggle soundToggle;
	// Start is called before the first frame update
	void Start()
	{
		// Assigned in Start, so scripts reading instance before this component has started get
		// null.
		AudioController.instance = this;
		musicToggle.isOn = Service.instance.data.music;
		soundToggle.isOn = Service.instance.data.sound;
		// Muting sets volume to 0 or 1, so sources keep playing while switched off.
		soundSource.volume = Service.instance.data.sound ? 1 : 0;
		soundSource2.volume = Service.instance.data.sound ? 1 : 0;
		musicSource.volume = Service.instance.data.music ? 1 : 0;
	}

	// Update is called once per frame
	void Update()
	{

	}
	public void switchMusic()
	{

		bool isOn = !Service.instance.data.music;
		musicToggle.isOn = isOn;
		Service.instance.data.music = isOn;
		musicSource.volume = (Service.instance.data.music) ? 1 : 0;
		Service.instance.data.Save();
	}
	public void switchSound()
	{
		bool isOn = !Service.instance.data.sound;
		soundToggle.isOn = isOn;
		Service.instance.data.sound = isOn;
		soundSource.volume = (Service.instance.data.sound) ? 1 : 0;
		soundSource2.volume = (Service.instance.data.sound) ? 1 : 0;
		Service.instance.data.Save();
	}

	public void PlaySound(AudioClip clip, float volume)
	{
		Debug.Log("[MyLog] PlaySound " + clip.name);
		Debug.Log("[MyLog] soundSource.isPlaying " + soundSource.isPlaying);
		// A clip goes to the second source only when the first is busy, so two clips can overlap;
		// PlayOneShot layers any further clips on the second source.
		if (!soundSource.isPlaying)
		{
			soundSource.PlayOneShot(clip, volume);
		}
		else
		{
			soundSource2.PlayOneShot(clip, volume);
		}
	}
}
