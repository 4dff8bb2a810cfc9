/*
 * Pause screen whose sound and music toggles read and change the SoundVolume and MusicVolume
 * parameters on the master audio mixer.
 */
using UnityEngine;
using UnityEngine.Audio;

public class PauseGUI : GameScreen
{
	public AudioMixer MasterAudioMixer;

	//
	// Methods
	//
	private void Start()
	{
		this.uiManager_.Init(base.gameObject);
		float soundVolume = 0f;
		float musicVolume = 0f;
		this.MasterAudioMixer.GetFloat("SoundVolume", out soundVolume);
		this.MasterAudioMixer.GetFloat("MusicVolume", out musicVolume);
		// A toggle starts on when its volume is at or above -50; muting sets -80.
		this.uiManager_["Sound"].SetToggle((soundVolume >= -50f));
		this.uiManager_["Music"].SetToggle((musicVolume >= -50f));
		this.uiManager_["Sound"].OnToggle(delegate
		{
			if (this.uiManager_["Sound"].IsToggled())
			{
				// ClearFloat releases the parameter back to the mixer's own control instead of
				// setting a fixed level.
				this.MasterAudioMixer.ClearFloat("SoundVolume");
			}
			else
			{
				this.MasterAudioMixer.SetFloat("SoundVolume", -80f);
			}
		});
		this.uiManager_["Music"].OnToggle(delegate
		{
			if (this.uiManager_["Music"].IsToggled())
			{
				this.MasterAudioMixer.ClearFloat("MusicVolume");
			}
			else
			{
				this.MasterAudioMixer.SetFloat("MusicVolume", -80f);
			}
		});
	}
}
