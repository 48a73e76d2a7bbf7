/*
 * Plays a random track from Group when started and fades the music out when destroyed.
 */
using UnityEngine;

public class AudioKicker : MonoBehaviour 
{
    public AudioManager.AudioGroup Group;

	void Start ()
	{
        AudioManager.Instance.PlayTrack(Group);
	}

    void OnDestroy()
    {
        AudioManager.Instance.FadeOutTrack();
    }
}
