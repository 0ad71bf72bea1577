/*
 * Plays the assigned clip once, by name, as a regular sound effect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlaySfxOnce : MonoBehaviour
{
	public AudioClip audioClip;

	void Start()
	{
		Game.I.audioController.Play(audioClip.name, 0f, 0f, false, false, 1f, false, SfxType.Sfx, false);
	}
}
