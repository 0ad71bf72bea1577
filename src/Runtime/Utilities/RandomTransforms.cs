/*
 * On Awake, creates maxRandomTransforms empty children at this object's origin and exposes them
 * through the static Instance, which the last component to awaken overwrites.
 */
using UnityEngine;

public class RandomTransforms : MonoBehaviour
{
	public static RandomTransforms Instance;

	public Transform[] randomTransforms;

	public int maxRandomTransforms = 20;

	void Awake()
	{
		Instance = this;

		randomTransforms = new Transform[maxRandomTransforms];

		for(int i = 0; i < maxRandomTransforms; i++)
		{
			var go = new GameObject("RandomTransform" + i);

			go.transform.parent = transform;

			go.transform.localPosition = Vector3.zero;

			randomTransforms[i] = go.transform;
		}
	}
}
