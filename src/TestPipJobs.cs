/*
 * Test scene component that shows one pip cycling through job accessories. AutoStart first runs
 * SpawnPip, which copies creaturePrefabGo and stores pipoGo and ssAnimator. It then runs
 * LoadAllJobs, which fills the accessory list, hides the template prefab, plays the idle animation
 * and starts the cycling coroutine. The coroutine calls SetJob with the next job each
 * animation_delay seconds. Meanwhile Update lets number-pad keys switch the animation. SetJob
 * expects the accessory list to be filled and the pip to have children named Tool and Hat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestPipJobs : MonoBehaviour
{
    public bool autoStart = false;

    public float animation_delay = 0.1f;

    List<PipAccessoryData> accessories = new List<PipAccessoryData>();

    public GameObject creaturePrefabGo;

    void Awake()
    {
        // Runs the whole setup in Awake only when autoStart is set; otherwise a caller must call
        // AutoStart or the individual steps.
        if (autoStart)
            AutoStart();
    }

    public void AutoStart()
    {
        SpawnPip();
        LoadAllJobs();

        // The template is hidden only after SpawnPip has copied it and activated the copy.
        creaturePrefabGo.SetActive(false);
        SetAnim(AnimChoice.Idle);

        StartCoroutine(AnimateCO());
    }

    GameObject pipoGo;
    SpriteSwapAnimator ssAnimator;

    public GameObject SpawnPip()
    {
        CreatureDefinition def = DataLoader.LoadPipDefinition();

        GameObject go = Instantiate(creaturePrefabGo);
        go.SetActive(true);
        go.transform.parent = transform;
        go.transform.localPosition = new Vector3(0, 0, 0);
        go.name = "Pip";
        this.pipoGo = go;

        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();

        GameObject ssaPrefab = def.ssAnimatorGo;
        // When an alternate animator exists, Random.value picks it about half the time.
        if (def.ssAnimatorGo_alternate != null && Random.value > 0.5f)
            ssaPrefab = def.ssAnimatorGo_alternate;

        GameObject ssaGo = Instantiate(ssaPrefab);
        ssaGo.transform.parent = go.transform;
        ssaGo.transform.localPosition = Vector3.zero;
        SpriteSwapAnimator ssa = ssaGo.GetComponent<SpriteSwapAnimator>();
        // The animator prefab drives the SpriteRenderer on the pip itself, not one on its own
        // object.
        ssa.renderer = sr;
        this.ssAnimator = ssa;

        return go;
    }

    public void LoadAllJobs()
    {
        // A null array from the inspector is treated as having no extra jobs.
        if (additionalPipJobs == null) additionalPipJobs = new string[0];
        BuildingDefinition[] loadAllJobs = Resources.LoadAll<BuildingDefinition>("Buildings");
        foreach (BuildingDefinition def in loadAllJobs)
        {
            // The tool, hat and details sprites all use the building asset name, so a building
            // named N loads "Sprites/PipAccessories/Tools/N_tool", "Hats/N_hat" and
            // "Details/N_Details".
            string toolName = def.name;
            string hatName = def.name;
            string detailsName = def.name;
            AddAccessories(def.name, toolName, hatName, detailsName);
            
        }
        foreach (string name in additionalPipJobs)
        {
            AddAccessories(name, name, name, name);
        }
    }

    public string[] additionalPipJobs;

    bool AddAccessories(string jobName, string toolName, string hatName, string detailsName)
    {
        Sprite toolSprite = Resources.Load<Sprite>("Sprites/PipAccessories/Tools/" + toolName + "_tool");
        Sprite hatSprite = Resources.Load<Sprite>("Sprites/PipAccessories/Hats/" + hatName + "_hat");
        Sprite detailsSprite = Resources.Load<Sprite>("Sprites/PipAccessories/Details/" + detailsName + "_Details");
        // A job is skipped only when all three sprites are missing. A job with only some sprites
        // is kept, with null for the missing ones.
        if (toolSprite == null && hatSprite == null && detailsSprite == null)
            return false;

        PipAccessoryData pad = new PipAccessoryData();
        pad.jobName = jobName;
        pad.toolSprite = toolSprite;
        pad.hatSprite = hatSprite;
        pad.detailsSprite = detailsSprite;
        accessories.Add(pad);

        return true;
    }

    /// <summary>
    /// The index is incremented before use, so the first job shown is entry 1. With 3 entries the
    /// order is 1, 2, 0, 1 and so on.
    /// </summary>
    int acc_index = 0;

    IEnumerator AnimateCO()
    {
        while (true)
        {
            // Runs until the component or its object is stopped, with one accessory switch per
            // delay.
            yield return new WaitForSeconds(animation_delay);
            SwitchAccessories();            
        }
    }

    void SwitchAccessories()
    {
        acc_index++;
        if (acc_index >= accessories.Count)
            acc_index = 0;
        SetJob(accessories[acc_index].jobName);
    }

    public void SetJob(string jobName, GameObject targetPipoGo = null)
    {
        if (targetPipoGo == null)
            targetPipoGo = pipoGo;

        // When no entry has this job name, Find returns a default struct, so both sprites are set
        // to null.
        PipAccessoryData pad = accessories.Find(data => data.jobName == jobName);
        targetPipoGo.transform.Find("Tool").GetComponent<SpriteRenderer>().sprite = pad.toolSprite;
        targetPipoGo.transform.Find("Hat").GetComponent<SpriteRenderer>().sprite = pad.hatSprite;

    }

    public void SetAnim(AnimChoice ac)
    {
        SpriteSwapAnimator ssa = ssAnimator;
        // Does nothing until SpawnPip has stored an animator.
        if (ssa == null) return;
        // Idle is always played just before the requested animation.
        ssa.Play(AnimChoice.Idle.ToString());
        ssa.Play(ac.ToString());
    }

    private void Update()
    {
        // Keypad 0 to 9 and the divide key each select one animation.
        if (Input.GetKeyDown(KeyCode.Keypad0))
            SetAnim(AnimChoice.Idle);
        if (Input.GetKeyDown(KeyCode.Keypad1))
            SetAnim(AnimChoice.Walk);
        if (Input.GetKeyDown(KeyCode.Keypad2))
            SetAnim(AnimChoice.Work);
        if (Input.GetKeyDown(KeyCode.Keypad3))
            SetAnim(AnimChoice.Dead);
        if (Input.GetKeyDown(KeyCode.Keypad4))
            SetAnim(AnimChoice.Scared);
        if (Input.GetKeyDown(KeyCode.Keypad5))
            SetAnim(AnimChoice.Attack);
        if (Input.GetKeyDown(KeyCode.Keypad6))
            SetAnim(AnimChoice.Oracle);
        if (Input.GetKeyDown(KeyCode.Keypad7))
            SetAnim(AnimChoice.Yell);
        if (Input.GetKeyDown(KeyCode.Keypad8))
            SetAnim(AnimChoice.Pain);
        if (Input.GetKeyDown(KeyCode.Keypad9))
            SetAnim(AnimChoice.Dance);
        if (Input.GetKeyDown(KeyCode.KeypadDivide))
            SetAnim(AnimChoice.Stun);

    }

    /// <summary>
    /// Accessory sprites for one job name; any sprite can be null.
    /// </summary>
    public struct PipAccessoryData {
        public string jobName;
        public Sprite hatSprite;
        public Sprite toolSprite;
        public Sprite detailsSprite;
    }
}
