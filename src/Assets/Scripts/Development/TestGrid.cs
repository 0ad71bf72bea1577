/*
 * At start, fills an nColumns by nRows grid with active copies of the prefab under this object,
 * then hides the prefab itself.
 */
using UnityEngine;

public class TestGrid : MonoBehaviour
{
	public GameObject creaturePrefabGo;

	public int nColumns = 10;
	public int nRows = 10;

	public int spanX = 10;
	public int spanY = 10;

	// Start is called before the first frame update
	void Start()
	{
		// for arr in nRows*nColumns
		for (int i = 0; i < nColumns; ++i)
		{
			for (int j = 0; j < nRows; ++j)
			{
				GameObject creature = Object.Instantiate(creaturePrefabGo);
				creature.SetActive(true);
				creature.transform.parent = transform;
				// Each step is span/64 units, so i=2 with spanX=10 gives x=0.3125; z rises 0.001
				// per step of i+j.
				creature.transform.localPosition = new Vector3(0.015625f * i * spanX, 0.015625f * j * spanY, (i+j)*0.001f);
			}
		}
		// Runs after every clone is made and activated, so the clones stay visible.
		creaturePrefabGo.SetActive(false);
	}
}
