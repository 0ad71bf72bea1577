/*
 * Stages scripted cutscenes on the game map. Prepare switches the game into the cutscene phase,
 * hides the UI and the day-time animation, empties the creature and building handlers, and caches
 * the camera zoomer. Update then maps keys to scene coroutines and camera moves. The scenes fill
 * the map through BuildBuilding and CreateCreature, animate the creatures they spawn, and steer
 * the camera through the zoomer or the intro camera controller. The zoomer field is only assigned
 * in Prepare, so Prepare has to run before any scene, ShowSea or the M key. Scenes add to whatever
 * earlier scenes left, because only Prepare clears the handlers.
 */
using UnityEngine;

using Event = UnityEngine.Event;

public class CutsceneController : MonoBehaviour
{

    /// <summary>
    /// Instantiated once per creature by SpawnCreature; it must carry a CutsceneCreature component,
    /// or GetComponent returns null and CreateCreature fails on its first call.
    /// </summary>
    public GameObject cutsceneCreaturePrefab;
    /// <summary>
    /// Null until Prepare copies Game.I.cameraZoomer into it.
    /// </summary>
    CameraZoomer zoomer;

    /// <summary>
    /// Clears both handlers so scenes start from an empty map, and sets enabled last so Update only
    /// starts reading keys once the setup is done.
    /// </summary>
    public void Prepare() {
        Game.I.SetPhase(Game.GamePhase.CUTSCENE);
        Game.I.HideAllUIForCutscenes();
        // FindObjectOfType returns null when no DayTimeAnimation exists in the scene, and the
        // check then skips hiding it.
        DayTimeAnimation dta = FindObjectOfType<DayTimeAnimation>();
        if (dta)
        {
            dta.Hide();
        }
        
        Game.I.creaturesHandler.Clear();
        Game.I.buildingsHandler.Clear();

        zoomer = Game.I.cameraZoomer;

        enabled = true;
    }
    /// <summary>
    /// Scenes are started by method name, so the strings must match the coroutine names exactly.
    /// Pressing a key again starts another instance on top of the running one, which spawns a
    /// duplicate set of creatures and buildings.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            StartCoroutine("VillageElderZoom");
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            StartCoroutine("VillageGoodCutscene");
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            StartCoroutine("VillageChildWalkCutscene");
        }

        if (Input.GetKeyDown(KeyCode.U))
        {
            StartCoroutine("VillageZoom1");
        }

        if (Input.GetKeyDown(KeyCode.Y))
        {
            StartCoroutine("VillageZoom2");
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            StartCoroutine("VillageZoom3");
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            ShowSea();
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            MoveFromSeaToVillage();
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            zoomer.EnableManualControl();
        }
    }

    
    /// <summary>
    /// Places a Woodcutter on tile (4,5) and a WoodenHut on tile (3,2), then runs the hut's stage
    /// animation test with arguments 0, 2, 1.
    /// </summary>
    void TestBuildings()
    {
        BuildBuilding("Woodcutter", 4, 5);

        Building b = BuildBuilding("WoodenHut", 3, 2);
        b.TestAnimateBuildingStage(0, 2, 1);
    }
    /// <summary>
    /// Moves the camera to the sea and waits 2 seconds. It then builds the whole village and its
    /// population while the view is still on the sea, waits 2 more seconds and pans to the level.
    /// Creature positions are world coordinates, while building positions are tile indices.
    /// </summary>
    System.Collections.IEnumerator VillageGoodCutscene() {
        ShowSea();
        yield return new WaitForSeconds(2);

     
        CutsceneCreature pip;

        // pip is reassigned for each villager, so LookLeft further down only affects the
        // Stonecutter idler.
        pip = CreateCreature("Pip", AnimChoice.Work, -0.9f, -1.3f, false, 0.0f, 0.0f, 1.0f, false, "builder", false);

        Building b = BuildBuilding("WoodenHut", 3, 2);
        b.TestAnimateBuildingStage(0, 2, 4);

        BuildBuilding("Fireplace", 4, 3);
        pip = CreateCreature("Pip", AnimChoice.Work, 0.3f, -0.12f, false, 0.0f, 0.0f, 1.45f, false, "");
        pip.StartSpeaking(SpeakBalloonType.talk);
        pip = CreateCreature("Pip", AnimChoice.Idle, 1.0f, -0.12f, false, 0.0f, 0.0f, 1.45f, false, "Stonecutter");
        pip.LookLeft();

       
        // Moving creatures walk from their start point to their end point at the given speed, for
        // example from (2.7, -1.2) to (-4, -0.2) at speed 0.45.
        CreateCreature("Pip", AnimChoice.Walk, 2.7f, -1.2f, true, -4.0f, -0.2f, 0.45f, false, "Thief");

        CreateCreature("Pip", AnimChoice.Walk, 3.0f, 0.0f, true, 3f, 2f, 0.35f, false, "Idiot");

        CreateCreature("Pip", AnimChoice.Walk, -3.0f, -1.4f, true, 4.0f, -1.4f, 0.35f, false, "Menir", true);
        CreateCreature("Pip", AnimChoice.Walk, -2.8f, 0.8f, true, 4.0f, 0.8f, 0.25f, false, "GuardsTower");

        CreateCreature("Pip", AnimChoice.Walk, -2.4f, 0.9f, true, 4.0f, 0.9f, 0.25f, false, "Inquisitor").StartSpeaking(SpeakBalloonType.angry);
        CreateCreature("Pip", AnimChoice.Walk, -2.6f, 1.0f, true, 4.0f, 1.0f, 0.25f, false, "GuardsTower", true);

        CreateCreature("ElderChild", AnimChoice.Walk, -3.0f, 1.2f, false, 0.0f, 0.0f, 1.0f, false, "");
        CreateCreature("PipChild", AnimChoice.Walk, -2.5f, -2.0f, true, 3f, -0.8f, 1.45f, false, "");
        CreateCreature("PipChild", AnimChoice.Walk, -2.7f, -2.2f, true, 4f, -0.7f, 1.25f, false, "");
        BuildBuilding("Fisher", 1, 1);
        CreateCreature("Pip", AnimChoice.Idle, -3.5f, -2.3f, false, 0.0f, 0.0f, 1.0f, false, "Fisher").StartSpeaking(SpeakBalloonType.sleep);

        BuildBuilding("Chapel", 2, 6);
        CreateCreature("Pip", AnimChoice.Idle, -1.7f, 1.6f, false, 0.0f, 0.0f, 1.0f, false, "Church").StartSpeaking(SpeakBalloonType.surprise);


        BuildBuilding("SheepPen", 2, 3);
        CreateCreature("Sheep", AnimChoice.Idle, -2.15f, -0.45f, false, 0.0f, 0.0f, 1.0f, false, "");
        CreateCreature("SheepChild", AnimChoice.Walk, -1.75f, -0.3f, false, 0.0f, 0.0f, 1.0f, false, "");
        CreateCreature("SheepChild", AnimChoice.Walk, -2f, -0.15f, false, 0.0f, 0.0f, 1.0f, false, "").LookLeft();

        BuildBuilding("WheatField", 4, 4);
        BuildBuilding("WheatField", 5, 4);
        BuildBuilding("WheatField", 6, 4);
        BuildBuilding("WindMill", 5, 5);
        BuildBuilding("BerriesField", 7, 2);
        BuildBuilding("IronMine", 3, 7);

        BuildBuilding("Dock", 4, 0);

        BuildBuilding("WoodenHut", 3, 5);
        BuildBuilding("WoodenHut", 1, 5);

        BuildBuilding("Well", 5, 1);

        yield return new WaitForSeconds(2);
        MoveFromSeaToVillage();
    }
    /// <summary>
    /// Starts the camera following the Elder at the origin and surrounds it with ruined and burning
    /// buildings and dead or hurt villagers. After 8 seconds the Elder switches to the Yell
    /// animation.
    /// </summary>
    System.Collections.IEnumerator VillageElderZoom()
    {
        CutsceneCreature elder_cc = CreateCreature("Elder", AnimChoice.Idle, 0.0f, 0.0f, false, 0.0f, 0.0f, 1, true);

        BuildBuilding("WoodenHut", 4, 4).Ruin();
        BuildBuilding("WindMill", 3, 4).Ruin();
        BuildBuilding("Stonecutter", 2, 4).Ruin();
        Building b;

        b = BuildBuilding("WoodenHut", 2, 2);
        // Each burning building takes 1 point of fire damage and gets the BSS_Burning special
        // state.
        b.Damage(1, DamageType.Fire);
        b.AddSpecialState("BSS_Burning");
        
        b = BuildBuilding("Woodcutter", 3, 3);
        b.Damage(1, DamageType.Fire);
        b.AddSpecialState("BSS_Burning");
        
        b = BuildBuilding("Bakery", 5, 3);
        b.Damage(1, DamageType.Fire);
        b.AddSpecialState("BSS_Burning");

        // Creatures given only a position keep the defaults: they stay put at speed 1, carry no
        // job items, are male and are not followed by the camera.
        CreateCreature("Pip", AnimChoice.Dead, -0.4f, -0.8f);

        CreateCreature("Pip", AnimChoice.Dead, 0.9f, -1.1f);

        CreateCreature("Pip", AnimChoice.Dead, 0.9f, 0.3f, false, 0.0f, 0.0f, 1, false, "", true);

        CreateCreature("Pip", AnimChoice.Pain, 0.8f, -0.2f);
       

        CutsceneCreature villager_cc = CreateCreature("Pip", AnimChoice.Work, 1.2f, -0.4f);

        // Loads the prefab from Resources at "EventAssets/Pissing_FX". The effect is placed once
        // at the villager's current position and is not attached to the villager.
        Transform fx_t = CreateEventFX("Pissing");
        fx_t.transform.position = villager_cc.transform.position;

        yield return new WaitForSeconds(8);

        elder_cc.SetAnimation(AnimChoice.Yell);
    }

    /// <summary>
    /// VillageZoom1 to VillageZoom3 each set up a small scene and make the camera follow one
    /// villager. The final yield return null only ends the coroutine one frame later.
    /// </summary>
    public System.Collections.IEnumerator VillageZoom1()
    {
        CutsceneCreature villager_cc = CreateCreature("Pip", AnimChoice.Work, -0.9f, -1.3f, false, 0.0f, 0.0f, 1.0f, false, "builder", false);

        Building b = BuildBuilding("WoodenHut", 3, 2);
        b.TestAnimateBuildingStage(0, 2, 4);

        zoomer.ZoomFollow(villager_cc.transform);
        yield return null;
    }

    public System.Collections.IEnumerator VillageZoom2()
    {
        CutsceneCreature villager_cc = CreateCreature("Pip", AnimChoice.Work, -0.9f, -1.3f, false, 0.0f, 0.0f, 1.0f, false, "ApplesOrchard");

        BuildBuilding("ApplesOrchard", 1, 2);
        BuildBuilding("ApplesOrchard", 1, 3);
        BuildBuilding("ApplesOrchard", 1, 4);

        zoomer.ZoomFollow(villager_cc.transform);
        yield return null;
    }

    public System.Collections.IEnumerator VillageZoom3()
    {
        BuildBuilding("Fireplace", 4, 3);
        CutsceneCreature villager_cc = CreateCreature("Pip", AnimChoice.Work, 0.3f, -0.12f, false, 0.0f, 0.0f, 1.45f, false, "");
        villager_cc.StartSpeaking(SpeakBalloonType.talk);
        villager_cc = CreateCreature("Pip", AnimChoice.Idle, 1.0f, -0.12f, false, 0.0f, 0.0f, 1.45f, false, "Stonecutter");
        villager_cc.LookLeft();

        // villager_cc now points to the second, Stonecutter villager, so the camera follows it
        // rather than the talking one.
        zoomer.ZoomFollow(villager_cc.transform);
        yield return null;
    }

    /// <summary>
    /// Yielding on the Elder's GoTowardsPoint coroutines waits for each walk to finish. The Elder
    /// therefore reaches x = 4 and comes back to x = 2.4 before the dance and speech sequence
    /// begins.
    /// </summary>
    public System.Collections.IEnumerator TESTCUTSCENE()
    {
        CutsceneCreature villager_cc = CreateCreature("Pip", AnimChoice.Walk, 2f, -0.5f, false, 0.0f, 0.0f, 1.45f);
        CutsceneCreature elder_cc = CreateCreature("Pip", AnimChoice.Walk, 2.5f, -0.5f, false, 0.0f, 0.0f, 1.5f, true);
        villager_cc.SetAnimation(AnimChoice.Work);

        elder_cc.SetAnimation(AnimChoice.Walk);
        yield return elder_cc.StartCoroutine("GoTowardsPoint", new Vector3(4f, -0.5f));
        yield return elder_cc.StartCoroutine("GoTowardsPoint", new Vector3(2.4f, -0.5f));
        elder_cc.SetAnimation(AnimChoice.Dance);

        yield return new WaitForSeconds(0.5f);
        villager_cc.SetAnimation(AnimChoice.Dance);
        yield return new WaitForSeconds(1.0f);
        villager_cc.StartSpeaking(SpeakBalloonType.question);
        yield return new WaitForSeconds(1.0f);
        villager_cc.StopSpeaking();
        elder_cc.SetAnimation(AnimChoice.Scared);
        elder_cc.StartSpeaking(SpeakBalloonType.angry);
        yield return null;
    }

    System.Collections.IEnumerator VillageChildWalkCutscene() {

        CutsceneCreature villager_cc;

        // The ElderChild's speed comes out as 0.015625 × 32 = 0.5.
        float scale = 0.015625f;

        villager_cc = CreateCreature("ElderChild", AnimChoice.Walk, -3.6f, -0.25f, false, 0.0f, 0.0f, scale * 32.0f, true);
        // This first creature is followed by the camera because zoomFollow is true, and
        // EnableControl is called on it.
        villager_cc.EnableControl();

        BuildBuilding("Woodcutter", 1, 4);
        villager_cc = CreateCreature("Pip", AnimChoice.Work, -3.8f, 0.3f, false, 0.0f, 0.0f, 1.45f, false, "Woodcutter");
        villager_cc.LookLeft();

        BuildBuilding("Fireplace", 4, 2);
        villager_cc = CreateCreature("Pip", AnimChoice.Work, 0.3f, -1.12f, false, 0.0f, 0.0f, 1.45f, false, "");
        villager_cc.StartSpeaking(SpeakBalloonType.talk);
        villager_cc = CreateCreature("Pip", AnimChoice.Idle, 1.0f, -1.12f, false, 0.0f, 0.0f, 1.45f, false, "Fireplace");
        villager_cc.LookLeft();



        BuildBuilding("Stonecutter", 2, 5);
        BuildBuilding("Garden", 3, 5);
        BuildBuilding("WheatField", 4, 4);
        BuildBuilding("WheatField", 5, 4);
        BuildBuilding("WheatField", 6, 4);
        BuildBuilding("WindMill", 5, 5);
        villager_cc = CreateCreature("Pip", AnimChoice.Work, 1.35f, 0.5f, false, 0.0f, 0.0f, 1.45f, false, "WheatField");
        villager_cc = CreateCreature("Pip", AnimChoice.Work, 0.55f, 0.17f, false, 0.0f, 0.0f, 1.45f, false, "WheatField", true);
        villager_cc = CreateCreature("Pip", AnimChoice.Idle, 1.0f, 2.0f, false, 0.0f, 0.0f, 1.45f, false, "WheatField");


        villager_cc = CreateCreature("Pip", AnimChoice.Idle, 2.0f, 0f, false, 0.0f, 0.0f, 1.45f, false, "Bakery");
        // The baker is kept in its own variable because villager_cc is reused. It reacts after 3 +
        // 5 = 8 seconds, once the woman has reacted at the 3-second mark.
        CutsceneCreature bakerpip = villager_cc;

        villager_cc = CreateCreature("PipChild", AnimChoice.Walk, 2.7f, 2.2f, true, -4.0f, 2.2f, 1.15f, false, "");
        villager_cc = CreateCreature("Pip", AnimChoice.Walk, 3.0f, 2.2f, true, -4.0f, 2.2f, 1.05f, false, "Idiot");
        villager_cc.StartSpeaking(SpeakBalloonType.angry);
        BuildBuilding("Well", 2, 3);

        
        villager_cc = CreateCreature("Pip", AnimChoice.Idle, -1.75f, -0.35f, false, 0f, 0f, 1.05f, false, "", true);
        CutsceneCreature womanpip = villager_cc;
        yield return new WaitForSeconds(3);
        womanpip.StartSpeaking(SpeakBalloonType.surprise);
        womanpip.SetAnimation(AnimChoice.Dance);
        yield return new WaitForSeconds(5);
        bakerpip.StartSpeaking(SpeakBalloonType.angry);
        bakerpip.SetAnimation(AnimChoice.Work);
        bakerpip.LookLeft();
    }

    /// <summary>
    /// Resets the zoom without the flag, forces the intro camera to the sea and hides the player
    /// name GUI.
    /// </summary>
    void ShowSea()
    {
        zoomer.ResetZoom(false);
        Game.I.cameraIntroController.ForceToSea();
        Game.I.cameraIntroController.enterPlayerNameGui.SetActive(false);
    }
    /// <summary>
    /// Hands the move back to the intro camera controller, with false as its only argument.
    /// </summary>
    void MoveFromSeaToVillage()
    {
        Game.I.cameraIntroController.MoveToLevel(false);
    }
    /// <summary>
    /// Looks up the definition by name and the terrain at tile (i, j), then builds instantly with
    /// arguments 1, true, true. It returns the Building so callers can chain Ruin or apply damage.
    /// </summary>
    Building BuildBuilding(string name, int i, int j)
    {
        BuildingDefinition bd = Game.I.buildingsHandler.GetDefinitionByName(name);
        MapTerrain mt = Game.I.mapController.GetTerrain(i, j);

        return Game.I.buildingsHandler.InstantBuildBuilding(mt, bd, 1, true, true);
    }

    /// <summary>
    /// A name such as "Pissing" loads "EventAssets/Pissing_FX". When faceLeft is true, the effect
    /// is turned 180 degrees around Y to mirror it. If the resource is missing, Resources.Load
    /// returns null and Instantiate throws.
    /// </summary>
    Transform CreateEventFX(string name, bool faceLeft = false)
    {
        GameObject prefab = Resources.Load<GameObject>("EventAssets/" + name + "_FX");

        GameObject go = Instantiate(prefab);
        if (faceLeft)
        {
            go.transform.localEulerAngles = new Vector3(0, 180, 0);
        }
        return go.transform;
    }
    /// <summary>
    /// Spawns the creature, then sets its name, its start position at z 0 and its speed before
    /// applying the definition and the animation. GoTowardsPoint starts only when moving is true,
    /// so the end point is ignored otherwise. An empty jobType skips SetItemsFor, and zoomFollow
    /// switches the camera to this creature.
    /// </summary>
    CutsceneCreature CreateCreature(string definitionName, AnimChoice animation = AnimChoice.Walk, float startPointX = 0f, float startPointY = 0f, bool moving = false, float endPointX = 0.0f, float endPointY = 0.0f, float speed = 1.0f, bool zoomFollow = false, string jobType = "", bool isFemale = false)
    {
        Vector3 startPoint = new Vector3(startPointX, startPointY, 0);
        Vector3 endPoint = new Vector3(endPointX, endPointY, 0);
        CutsceneCreature villager_cc = SpawnCreature();
        villager_cc.name = definitionName;
        villager_cc.SetPos(startPoint, false);
        villager_cc.currentSpeed = speed;
        villager_cc.SetDefinition(Game.I.creaturesHandler.GetDefinitionByName(definitionName), isFemale);
        villager_cc.SetAnimation(animation);
        if (moving)
        {
            villager_cc.StartCoroutine("GoTowardsPoint", endPoint);
        }
        if (jobType != "")
        {
            villager_cc.SetItemsFor(jobType);
        }
        if (zoomFollow)
        {
            zoomer.ZoomFollow(villager_cc.transform);
        }
        return villager_cc;
    }


    /// <summary>
    /// Instantiates the prefab and sets its position to the origin. CreateCreature then moves it to
    /// its real start point.
    /// </summary>
    CutsceneCreature SpawnCreature()
    {
        CutsceneCreature cc = Instantiate(cutsceneCreaturePrefab).GetComponent<CutsceneCreature>();
        cc.SetPos(Vector3.zero, false);

        return cc;
    }
}
