/*
 * On Start, asks the AudioManager singleton to play clip as looping music.
 */
using UnityEngine;

namespace GameCore
{
	public class PlaybackMusicOnStart : MonoBehaviour
	{
		public AudioClip clip;

		void Start()
		{
			Singleton<AudioManager>.Instance.PlaybackMusic(clip, isLoop: true);
		}
	}
}
