/*
 * Asset describing one music track: the audio clip, and a title that also serves as its pretty
 * name.
 */
using UnityEngine;

[CreateAssetMenu]
public class MusicDefinition : GameElementDefinition
{
	// Music

	[Header("Music")]
	public AudioClip track;

	public string title;

	public override GameDefinitionType DefType
	{
		get
		{
			return GameDefinitionType.MusicDefinition;
		}
	}

	public override string CreatePrettyName()
	{
		return title;
	}
}
