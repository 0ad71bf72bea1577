/*
 * Holds a list of audio clips as one loadable asset.
 */
using UnityEngine;

public class AudioClipAssetHolder : LoadableAssetHolder<AudioClip>
{
}
