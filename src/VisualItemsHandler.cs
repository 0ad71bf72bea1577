/*
 * Creates, at Start, a pooled list of resource visuals built from ResourcePrefab.
 */
using UnityEngine;

public class VisualItemsHandler : MonoBehaviour
{
	public PooledList<VisualResource> Resources;
	public GameObject ResourcePrefab;
	void Start()
	{
		Resources = new PooledList<VisualResource>(ResourcePrefab);
    }
}
