/*
 * Launches floating pop-up icons between game and UI transforms to animate resource, scale,
 * research and action transfers, attaching the game-state changes to the floats' callbacks. Public
 * Send, Get and Dissipate methods build a FloatParams, set its ends, sprite, direction and
 * callbacks, then hand it with a count to SendManySequence, SendManyParallelCO or SendOne. Each of
 * these starts one SendOneCO per float, which takes a pop-up from floatController, applies the
 * params, runs the chosen spawn animation and starts the move. Initialise must run first so
 * floatController is ready and the stagger delay comes from config.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class FloatingPopUpControllerManager : MonoBehaviour, IClearable {

    [Header("DEBUG Floatings")]
    public bool getUIScale;
    public bool setUIScale;
    public bool divideCurrentUIScale;
    public bool multiplyCurrentUIScale;
    public bool divideZoom;
    public bool multiplyZoom;
    public bool addCameraPos;
    public bool subtractCameraPos;

    //PREF
    public Sprite actionSprite;

    public FloatingPopUpController floatController;
    /// <summary>
    /// True from the start of SendManyParallelCO until every pop-up has arrived.
    /// </summary>
    public bool IsSendingParallels;

    /// <summary>
    /// Seconds per stagger index for floats; replaced in Initialise by the configured default.
    /// </summary>
    private float MANY_FLOAT_SPAWN_DELAY = .1f;
    /// <summary>
    /// Starting gap for the dissipate and give loops, multiplied by 0.9 after each item.
    /// </summary>
    private float DISSIPATE_SPAWN_DELAY = .5f;
    public Transform FloatingUIPivotTr { get { return floatController.transform; } }

    public void Clear() { floatController.Clear(); }

    #region INIT
    public void Initialise() {
        floatController.Initialise();
        MANY_FLOAT_SPAWN_DELAY = GConfig.I.manyFloatsSpawnDelay_default;
    }
    #endregion

    #region USER API METHODS
    public void SendFromTransformToActions(Transform fromTr, int n = 1, Action action = null)
    {
        // All n floats share this one params object; here the action is tied to initialCallback,
        // whereas SendFromActionsToTransform ties it to destroyCallback instead.
        FloatParams floatParams = new FloatParams(fromTr, Game.I.actionsHandler.GetGuiTransform(), actionSprite);
        Game.I.actionsHandler.UpdateCurrentAvailableActions();
        floatParams.initialCallback = (x, y) => { action?.Invoke(); };
        floatParams.destroyCallback = (x, y) => { };
        SendManySequence(floatParams, n);
    }
    public void SendFromActionsToTransform(Transform toTr, int n = 1, Action action = null)
    {
        FloatParams floatParams = new FloatParams(Game.I.actionsHandler.GetGuiTransform(), toTr, actionSprite);
        Game.I.actionsHandler.UpdateCurrentAvailableActions();
        floatParams.initialCallback = (x, y) => { };
        floatParams.destroyCallback = (x, y) => { action?.Invoke(); };
        SendManySequence(floatParams, n);
    }

    public void SendScaleThreats(Transform fromTr, ScaleDefinition scale, int scaleValue, bool isIncreasing, Action<GameElementDefinition, int> halfwayCallbackAction, Action<GameElementDefinition, int> destroyCallbackAction, bool isSmall, bool popIt) {
        isSmall = true;
        Sprite spr = isIncreasing
            ? scale.GetBadScaleForValue(scaleValue, isSmall)
            : scale.GetGoodScaleForValue(scaleValue, isSmall);

        Transform scaleTr = Game.I.scalesHandlerGUI.GetUIScaleBalance(scale).classImageUI.transform;
        FloatParams pars = new FloatParams(fromTr, scaleTr, spr);
        // Exactly one spawn style is chosen, and SendOneCO waits for whichever flag is set before
        // starting the move.
        if (popIt) {
            pars.popSpawnIt = true;
        } else {
            pars.customSpawnIt = true;
        }
        pars.scaleDef = scale;
        pars.isSmall = isSmall;
        pars.callbackDef = scale;
        pars.destroyCallbackValue = 1;
        pars.showBubbleSprite = false;
        pars.doPopPubbleFXs = false;

        pars.halfwayCallback = halfwayCallbackAction;
        pars.destroyCallback = destroyCallbackAction;
        // scaleValue floats go out in parallel, one per MANY_FLOAT_SPAWN_DELAY, and
        // IsSendingParallels stays true until all have arrived.
        StartCoroutine(SendManyParallelCO(pars, scaleValue, MANY_FLOAT_SPAWN_DELAY));
    }
    public void GetScales(Transform toTransform, ScaleDefinition scale, bool isIncreasing, int scale_value, Action<GameElementDefinition, int> initialCallbackAction) {
        Sprite spr = isIncreasing
            ? scale.GetBadScaleForValue(scale_value, true)
            : scale.GetGoodScaleForValue(scale_value, true);

        // The source is the bad or good scale slot for this value, matching the sprite chosen
        // above.
        var fromTransform = isIncreasing ? Game.I.scalesHandlerGUI.GetBadScaleTransform(scale, scale_value) : Game.I.scalesHandlerGUI.GetGoodScaleTransform(scale, scale_value);
        FloatParams pars = new FloatParams(fromTransform, toTransform, spr);

        pars.scaleDef = scale;
        pars.callbackDef = scale;
        pars.initialCallbackValue = 1;
        pars.initialCallback = initialCallbackAction;
        SendManySequence(pars, scale_value);
    }

    public void SendResearch(Transform fromTr, Resource res) {
        FloatParams pars = new FloatParams(fromTr, Game.I.researchHandler.GetBarTransform(), res.type.sprite);
        pars.callbackDef = null;
        pars.destroyCallbackValue = 1;
        // Each call adds v research points (destroyCallbackValue is 1) and plays a sound, while
        // the statistic below is counted at once for all of res.max.
        pars.destroyCallback = (resType, v) => {
            Game.I.researchHandler.AddPoints(v);
            Game.I.audioController.Play("ui_research_points");
        };
        SendManySequence(pars, res.max);
        Game.I.statisticsHandler.Increment(StatisticType.N_RESOURCES_PRODUCED, res.type.UNIQUE_ENTITY_ID, res.max);
    }
    public void GetCreatureResource(Transform toTr, Resource res) {
        Sprite spr = res.type.sprite;
        FloatParams pars = new FloatParams(Game.I.WorldTransform, toTr, spr);
        pars.direction = -1;
        SendOne(pars);
    }
    public void SendCreatureResource(Transform fromTr, Resource res) {
        Sprite spr = res.type.sprite;
        Transform creatureTr = Game.I.WorldTransform;
        FloatParams pars = new FloatParams(fromTr, creatureTr, spr);
        pars.direction = 1;
        SendOne(pars);
        Game.I.resourcesHandler.UnreserveOrAdd(res.type, res.current);
    }

    public void GetResourcesFromPool(Transform toTr, List<Resource> resources, bool reserveToo) {
        foreach (Resource res in resources) {
            GetResourceFromPool(toTr, res, reserveToo);
        }
    }
    public void GetResourceFromPool(Transform toTr, Resource res, bool reserveToo) {
        // A zero max sends nothing; otherwise res.current is reserved when asked and res.max
        // floats fly out.
        if (res.max == 0) { return; }

        FloatParams pars = new FloatParams(Game.I.resourcesPoolGui.GetPopUpTransformForType(res.type), toTr, res.type.sprite);
        SetupParsForRemoval(pars, res.type, res.current, reserveToo);
        pars.direction = -1;
        SendManySequence(pars, res.max);
    }
    public void SendResourceToPool(Transform fromTr, Resource res, bool addHalfScale = false) {
        // Marked as encountered before any early return, so action, creature and elder-trait
        // resources, which send no floats, are still flagged.
        res.type.SetEncountered();
        if (res.IsAction() || res.IsCreature() || res.IsElderTrait()) { return; }
        if (res.IsScience()) {
            SendResearch(fromTr, res);
            return;
        }
        Transform poolBarTr;
        // Scales travel to the scale GUI only when config treats them like products; a missing
        // balance logs an error and sends nothing.
        if (res.IsScale()) {
            if (!GConfig.I.scalesLikeProducts) { return; }
            var balance = Game.I.scalesHandlerGUI.GetUIScaleBalanceForGem(res.type);
            if (balance==null) { Debug.LogError("Null ui balance for type " + res.type); return; }
            balance.CheckVisibleEnabling();
            poolBarTr = Game.I.scalesHandlerGUI.GetScaleTransform(res.type);
        } else {
            Game.I.resourcesPoolGui.CheckShownPopUp(res.type);
            poolBarTr = Game.I.resourcesPoolGui.GetPopUpTransformForType(res.type);
        }
        FloatParams pars = new FloatParams(fromTr, poolBarTr, res.type.sprite);
        SetupParsForAdding(pars, res.type, res.current, addHalfScale);
        pars.direction = 1;
        // One float per unit of res.current, each paired with a destroy value of 1.
        SendManySequence(pars, res.current);
    }
    private void SetupParsForAdding(FloatParams pars, ResourceType resType, int number, bool addHalfScale) {
        pars.callbackDef = resType;
        pars.destroyCallbackValue = 1;

        bool fastEnough = TConfig.I.UltraFastPassTurn;
        // The default destroy callback hands each float's unit to the pool GUI; with addHalfScale
        // the local function wraps that same call.
        pars.destroyCallback = Game.I.resourcesPoolGui.HandleInResource;
        if (addHalfScale) {
            pars.destroyCallback = AddHalfThenHandle;
        }

        void AddHalfThenHandle(GameElementDefinition def, int v) {
            Debug.LogError("ADDING HALF SCALE TOO!");
            Game.I.resourcesPoolGui.HandleInResource(def, v);
        }
    }

    public IEnumerator DissipateResourcesToTargetCO(List<ResourceType> allowedResTypes, int number, Transform targetTr) {
        float delay = DISSIPATE_SPAWN_DELAY;
        // Each pass picks a random allowed type the handler still Has; types without stock are
        // removed from the caller's own list, and an empty list ends the coroutine early.
        for (int i = 0; i < number; i++) {
            ResourceType type = null;
            while (true) {
                if (allowedResTypes.Count == 0) {
                    Debug.LogError("No more resources can be removed but we wanted to remove more!");
                    yield break;
                }
                type = RandomUtilities.ChooseOne(allowedResTypes);
                if (Game.I.resourcesHandler.Has(type, 1)) {
                    // Found one in the pool that is NOT reserved
                    break;
                }
                allowedResTypes.Remove(type);
            }

            DissipateResourcesToTarget(type, 1, targetTr);
            // The gap runs 0.45, 0.405 and so on; from the 22nd item it drops below 0.05 s and the
            // loop stops waiting.
            delay *= .9f;
            if (delay > .05f) { yield return new WaitForSeconds(delay); }
        }
    }
    public void DissipateResourceToTheVoid(Resource res) {
        DissipateResourceToTheVoid(res.type, res.current);
    }
    public void DissipateResourceToTheVoid(ResourceType type, int number) {
        Transform fromTransform = Game.I.resourcesPoolGui.GetPopUpTransformForType(type);

        // The target is a fixed point half a unit above the pool icon, so the floats rise and
        // vanish there; merging is allowed.
        FloatParams pars = new FloatParams(fromTransform, fromTransform.position + Vector3.up * .5f, type.sprite);
        SetupParsForRemoval(pars, type, number, true);
        SendManySequence(pars, number, allowMerging: true);
    }
    public void DissipateResourcesToTarget(ResourceType type, int number, Transform targetTr) {
        FloatParams pars = new FloatParams(Game.I.resourcesPoolGui.GetPopUpTransformForType(type), targetTr, type.sprite);

        pars.direction = -1;
        pars.doPopPubbleFXs = true;
        SetupParsForRemoval(pars, type, number, true);
        SendManySequence(pars, number);
    }
    public void SendGemsFromTo(ResourceType type, int number, Transform fromTr, Transform targetTr, Action<GameElementDefinition, int> callback = null) {
        FloatParams pars = new FloatParams(fromTr, targetTr, type.sprite);

        pars.direction = -1;
        pars.destroyCallbackValue = 1;
        pars.destroyCallback = callback;
        SendManySequence(pars, number);
    }

    private void SetupParsForRemoval(FloatParams pars, ResourceType type, int number, bool reserveToo) {
        pars.callbackDef = type;

        if (reserveToo) {
            Game.I.resourcesHandler.Reserve(type, number);
        }

        bool fastEnough = TConfig.I.UltraFastPassTurn;
        pars.initialCallbackValue = -1;
        // += appends the pool GUI handler to any initialCallback already set instead of replacing
        // it; it is paired with -1 per float, while the destroy callback commits reserved units at
        // 1 per float.
        pars.initialCallback += Game.I.resourcesPoolGui.HandleInResource;

        pars.destroyCallbackValue = 1;
        pars.destroyCallback = Game.I.resourcesHandler.HandleCommitReserved;
    }

    public void GiveResourcesToPool(ResourceType type, int number, Transform fromTarget) {
        Resource res = new Resource(type, number);
        // The units are added to the handler here, before any float leaves; SendResourceToPool
        // then animates them.
        Game.I.resourcesHandler.Add(res);
        SendResourceToPool(fromTarget, res);
    }

    public IEnumerator GiveResourcesToPool(List<ResourceType> allowedResTypes, Transform fromTarget) {
        float delay = DISSIPATE_SPAWN_DELAY;
        // Sends one unit per list entry. In super-fast mode the gap starts at 0.1 s, so only six
        // waits happen (0.09 down to about 0.053 s); otherwise the 0.5 s schedule of the dissipate
        // loop applies.
        if (TConfig.I.SuperFastPassTurn_Resources) {
            delay = .1f;
        }
        for (int i = 0; i < allowedResTypes.Count; i++) {
            GiveResourcesToPool(allowedResTypes[i], 1, fromTarget);
            delay *= .9f;
            if (delay > .05f) { yield return new WaitForSeconds(delay); }
        }
    }
    #endregion

    #region INNER
    public void SendManySequence(FloatParams floatParams, int n = 1, bool allowMerging = false) {
        if (allowMerging) {
            // Merging applies from 10 floats up, or always in super-fast mode: n = 25 gives 2
            // floats started while callbackN is 10 and 5 started with callbackN 1, while n = 7 in
            // super-fast mode gives 0 merged and 7 single.
            if(n>=10 || TConfig.I.SuperFastPassTurn_Resources) {
                int mergedFloatsNumber = n / 10;
                floatParams.callbackN = 10;
                for (int i = 0; i < mergedFloatsNumber; i++) {
                    // SendOneCO runs synchronously up to its first yield, so SetParams sees
                    // callbackN 10 here before it is reset to 1 below; stagger indexes restart at
                    // 0 for the remainder loop.
                    StartCoroutine(SendOneCO(floatParams, i));
                }
                int floatsRest = n - (mergedFloatsNumber * 10);
                floatParams.callbackN = 1;
                for (int i = 0; i < floatsRest; i++) {
                    StartCoroutine(SendOneCO(floatParams, i));
                }
                return;
            }
        }
        for (int i = 0; i < n; i++) {
            StartCoroutine(SendOneCO(floatParams, i));
        }
    }
    public IEnumerator SendManySequenceCO(FloatParams floatParams, int n = 1) {
        for (int i = 0; i < n; i++) {
            // Each SendOneCO finishes its spawn and move before the next starts, so the floats
            // travel one at a time.
            yield return StartCoroutine(SendOneCO(floatParams, i));
        }
    }
    public IEnumerator SendManyParallelCO(FloatParams floatParams, int n = 1, float delay = 0) {
        IsSendingParallels = true;

        for (int i = 0; i < n; i++) {
            // The wait comes before each start, so even the first float is delayed.
            if (delay > 0) { yield return new WaitForSeconds(delay); }
            StartCoroutine(SendOneCO(floatParams, i));
        }
        yield return floatController.WaitForAllPopUpsToArriveCO();
        IsSendingParallels = false;

    }

    public void SendOne(FloatParams floatParams) {
        StartCoroutine(SendOneCO(floatParams));
    }

    #endregion

    #region COROUTINES
    public IEnumerator SendOneCO(FloatParams floatParams, int delay=0) {
        FloatingPopUp p = floatController.GetMovingPopUp(floatParams);
        // A reused pop-up gets index 0; a new one passes MANY_FLOAT_SPAWN_DELAY times its index to
        // NewMoveCO, so index 3 at 0.1 gives 0.3.
        if (!p.isNewPopUp) { delay = 0; }

        p.SetParams(floatParams);

        // Spawn animations are awaited before the move begins; with neither flag set, the move
        // starts straight away.
        if (floatParams.popSpawnIt) { yield return StartCoroutine(p.PopSpawnCO()); }
        if (floatParams.customSpawnIt) { yield return StartCoroutine(p.CustomSpawnCO()); }
        yield return p.StartCoroutine(p.NewMoveCO(MANY_FLOAT_SPAWN_DELAY * delay));
    }
    #endregion
}
