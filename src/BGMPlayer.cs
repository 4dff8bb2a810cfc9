using UnityEngine;

/// <summary>
/// Background music of a place: StartPlaying stops the music playing and plays Source.
/// </summary>
public class BGMPlayer : MonoBehaviour
{
	/// <summary>
	/// The music; the object's own AudioSource when not set.
	/// </summary>
	public AudioSource Source;

	static AudioSource playing_;

	public void StartPlaying()
	{
		if (Source == null)
		{
			Source = GetComponent<AudioSource>();
		}
		if (playing_ != Source)
		{
			if (playing_ != null)
			{
				playing_.Stop();
			}
			playing_ = Source;
			Source.Play();
		}
	}
}
