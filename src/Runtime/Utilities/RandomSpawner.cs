/*
 * Initialise stores nToSpawn results of calling Clone on the prefab in spawnedGOs, then
 * deactivates the prefab itself.
 */
using UnityEngine;

public class RandomSpawner : MonoBehaviour
{
	public GameObject prefabGo;
	public GameObject[] spawnedGOs;

    public int nToSpawn = 20;

	public void Initialise()
	{
		spawnedGOs = new GameObject[nToSpawn];

		for(int i = 0; i < nToSpawn; i++)
		{
			var clone = prefabGo.Clone();
			spawnedGOs[i] = clone;
		}

		prefabGo.SetActiveFast(false);
	}
}
