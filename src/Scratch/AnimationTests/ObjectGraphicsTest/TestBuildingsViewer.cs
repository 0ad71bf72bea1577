/*
 * Test scene helper that lays every building definition out on a grid of prefab clones. Each clone
 * has its composite sprite loaded and its animations forced to run, optionally with a worker
 * beside it doing that building's job. Filtering by expansion, a hand-picked list and random
 * jitter vary what is shown.
 */
#region

using UnityEngine;

#endregion

public class TestBuildingsViewer : MonoBehaviour {
    public int nColumns = 10;
    public int span = 10;
    public bool withJobs;
    public bool withWip;
    public bool testInactive;
    public GameObject prefabGo;

    public bool rndSpan;

    public float xRndSpan;
    public float yRndSpan;

    public GameExpansion forcedExpansion = GameExpansion.NONE;

    private void Start() {
        Application.runInBackground = true;
        CRandom.I.Initialize();
        SpawnAllBuildings();
        prefabGo.SetActive(false);
    }

    private void SpawnAllBuildings() {
        // A TestPipJobs must exist in the scene when withJobs is set; it is only used in that
        // case.
        var pj = FindObjectOfType<TestPipJobs>();
        
        if (withJobs) pj.LoadAllJobs();

        var allBdefs = DataLoader.LoadAllBuildingDefinitions(true, false);
        if (useTestArray) allBdefs = testBuildings;
        // Sorting by first building type places buildings of the same type next to each other in
        // grid order.
        allBdefs.Sort((x, y) => x.buildingType1 - y.buildingType1);
        // Starts at -1 so the first accepted definition gets index 0; skipped definitions take no
        // cell.
        var n = -1;
        foreach (var bDef in allBdefs) {
            if(forcedExpansion != GameExpansion.NONE && bDef.expansion != forcedExpansion) continue;
            
            n++;
            // Example with nColumns 10: n 23 lands in column 3, row 2, at x = 3 × span / 64. z
            // grows by 0.001 per building, so each one sits at its own depth.
            var i = n % nColumns;
            var j = n / nColumns;
            var lGo = Instantiate(prefabGo);
            lGo.SetActive(true);
            lGo.transform.parent = transform;
            lGo.transform.localPosition =
                new Vector3(1 * 1 / 64f * i * span, 1f * 1 / 64f * j * span, n * 0.001f);
            lGo.name = bDef.name;
            if (rndSpan) {
                lGo.transform.localPosition += new Vector3(Random.Range(-1f,1f)*xRndSpan, Random.Range(-1f,1f)*yRndSpan, 0f);
            }

            var bCs = lGo.AddComponent<BuildingCompositeSprite>();
            Debug.Log("Loading building " + bDef.name);
            bCs.LoadDefinition(bDef, false);
            bCs.ShowActiveGroup();

            foreach (var anim in bCs.GetComponentsInChildren<SpriteSwapAnimation>()) {
                anim.usePlayTime = false;
                anim.automaticallyStart = true;
                anim.enabled = true;
            }

            if (withJobs) {
                var testPip = pj.SpawnPip();
                pj.SetJob(bDef.name, testPip);
                pj.SetAnim(AnimChoice.Work);
                testPip.transform.parent = lGo.transform;
                testPip.transform.localPosition = new Vector3(-5 * 1/16f, -5 *1/16f);
            }
        }

        prefabGo.SetActive(false);
    }

    public bool useTestArray;
    public System.Collections.Generic.List<BuildingDefinition> testBuildings;
}
