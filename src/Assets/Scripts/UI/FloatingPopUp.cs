/*
 * A pooled UI popup that shows a sprite, plays a spawn animation, then flies from a start point to
 * a target in UI space. It fires callbacks when the flight starts, at halfway and on arrival, then
 * returns itself to the pool. Start and target are held in world space, as a transform or a fixed
 * point, and are converted to UI positions every frame, so a moving target is tracked. Both spawn
 * coroutines end with RefreshFromWorldPos, so NewMoveCO starts from wherever the spawn left the
 * popup. NewMoveCO and the spawn coroutines read pars, so SetParams must be called first.
 */
using System.Collections;
using Cat;
using UnityEngine;
using UnityEngine.UI;

public class FloatingPopUp : FloatingUIElement {
    public AnimationCurve speedCurve, spawnAnimationCurve;
    /// <summary>
    /// Evaluated by offsetY to bend the flight path vertically; its input runs over 0..1.
    /// </summary>
    public AnimationCurve yCurve;
    public Image imageUI;

    /// <summary>
    /// Only set by SetSpeed and reported in ToString; the flight speed in NewMoveCO is computed
    /// separately.
    /// </summary>
    float speed = 1;
    protected FloatParams pars;

    public GameElementDefinition callbackDef;
    /// <summary>
    /// The initial and destroy callbacks receive their value times callbackN, for example 3 * 2 =
    /// 6; the halfway callback gets destroyCallbackValue unscaled.
    /// </summary>
    public int initialCallbackValue, destroyCallbackValue, callbackN;
    /// <summary>
    /// When true, NewMoveCO attaches a sparkle trail at flight start, unless the super fast
    /// resource mode is on.
    /// </summary>
    public bool isNewPopUp = false;
    /// <summary>
    /// False while NewMoveCO waits out its delay, true once the flight begins.
    /// </summary>
    public bool hasStartedMoving = false;
    /// <summary>
    /// When false, arrival skips the bubble FX, the return to the pool and the destroy callback;
    /// onEnd still fires.
    /// </summary>
    public bool shouldDestroy = true;

    public void SetParams(FloatParams pars) => this.pars = pars;

    #region MOVEMENT PARAMS
    protected Transform fromTransform;      // IF NOT NULL, FROM IN WORLD SPACE
    protected Vector3 fromWorldPos;    // NOT USED IF FROM_TR IS NOT NULL
	protected Transform targetTransform;    // IF NOT NULL, TARGET IN WORLD SPACE
	protected Vector3 targetWorldPos;  // NOT USED IF TARGET_TR IS NOT NULL
	/// <summary>
	/// Only the target has this flag; for the start, a non-null fromTransform always wins in
	/// NominalFromPos.
	/// </summary>
	protected bool followTransform; // if true, uses transform only

	#endregion

	#region Shared data

	/// <summary>
	/// Shared by all instances and loaded from Resources on the first GetInstance call.
	/// </summary>
	static Ref<GameObject> FloatingPopUp_Prefab;

    #endregion

    #region SPAWN ANIMATION PARAMS
    /// <summary>
    /// For each endpoint, a transform takes priority over a plain position.
    /// </summary>
    public void ApplyPositionParams(FloatParams floatParams) {
        if (floatParams.fromTr != null) {
            SetFromTransform(floatParams.fromTr);
        } else {
            SetFromWorldPos(floatParams.fromPos);
        }
        if (floatParams.toTr != null) {
            SetTargetTransform(floatParams.toTr);
        } else {
            SetTargetWorldPos(floatParams.toPos);
        }
    }

    public void SetTargetTransform(Transform targetTransform) {
        this.targetTransform = targetTransform;
        followTransform = true;
    }

    /// <summary>
    /// Clearing the transform makes CurrentTargetTransform return null and CurrentTargetPos use p.
    /// </summary>
    public void SetTargetWorldPos(Vector3 p) {
        targetTransform = null;
        targetWorldPos = p;
        followTransform = false;
    }

    /// <summary>
    /// If the followed transform has gone null, this falls back to the last targetWorldPos;
    /// NewMoveCO checks that case itself and frees the popup.
    /// </summary>
    public Vector3 CurrentTargetPos {
        get {
            Vector3 pos = targetWorldPos;
            if (followTransform && targetTransform != null) {
                pos = GetWorldPosFromTransform(targetTransform);
            }
            return pos;
        }
    }

    public Transform CurrentTargetTransform {
        get { return (followTransform) ? targetTransform : null; }
    }

    /// <summary>
    /// Moves the popup onto the nominal start, from the transform if one is set, and stores that
    /// point as the flight start.
    /// </summary>
    public void ForceToNominalFromWorldPos() {
        fromWorldPos = NominalFromPos;
        SetPosFromWorld(fromWorldPos);
    }

    /// <summary>
    /// Uses the popup's current position as the flight start point.
    /// </summary>
    public void RefreshFromWorldPos() {
        fromWorldPos = CurrentWorldPos;
    }

    /// <summary>
    /// NewMoveCO reads fromWorldPos directly, so a start transform only affects the flight once
    /// ForceToNominalFromWorldPos copies it in.
    /// </summary>
    public void SetFromTransform(Transform fromTransform) => this.fromTransform = fromTransform;
    public void SetFromWorldPos(Vector3 p) => fromWorldPos = p;

    protected Vector3 NominalFromPos {
        get {
            Vector3 pos = fromWorldPos;
            if (fromTransform != null) {
                pos = GetWorldPosFromTransform(fromTransform);
            }
            return pos;
        }
    }
    #endregion

    #region POOLING

    public Sprite Sprite => imageUI.sprite;

    internal void ResetPulseMaterial() => ResetPulseMaterial(imageUI);

    /// <summary>
    /// Takes an instance from the pool, parents it with unit scale, and parks it at x = 1000 world
    /// units until the caller positions it.
    /// </summary>
    public static FloatingPopUp GetInstance(Transform parentTr) {
        if (FloatingPopUp_Prefab.isNull) {
            FloatingPopUp_Prefab.Set(Resources.Load<GameObject>("FloatingPopUp"));
        }
        var newGo = ObjectPoolsHandler.I.GetOrGeneratePool(FloatingPopUp_Prefab.r).Take();
        FloatingPopUp p = newGo.GetComponent<FloatingPopUp>();
        p.Initialize();

        // the object is pooled, modified and spawned. now we want to make sure
        // it is on the right coordinate space and position.
        Transform tr = p.transform;
        tr.SetParent(parentTr);
        tr.localScale = Vector3.one;
        // Kill the position here.
        // We will set this ourselves later after we reparent.
        tr.position = Vector3.right * 1000;
        p.SetActive(true);
        return p;
    }

    public void Initialize() {
    }

    #endregion

    public void SetSprite(Sprite sprite) {
        imageUI.sprite = sprite;
        // Resizes the image to the sprite's pixel size.
        imageUI.ForceNativeSize();
    }

    public void SetColor(Color color) {
        imageUI.color = color;
    }

    public void SetSpeed(float speed) => this.speed = speed;

    public event System.Action<FloatingPopUp> onEnd;

    #region Popup Animations

    /// <summary>
    /// The Add methods combine handlers with +=, so a reused pooled instance keeps old handlers
    /// until this clears them.
    /// </summary>
    public void ResetCallbacks() {
        initialCallback = null;
		halfwayCallback = null;
        destroyCallback = null;
    }

    private System.Action<GameElementDefinition, int> initialCallback, halfwayCallback, destroyCallback;
    public void AddInitialCallback(System.Action<GameElementDefinition, int> _initialCallback) => initialCallback += _initialCallback;
	public void AddHalfwayCallback(System.Action<GameElementDefinition, int> _halfwayCallback) => halfwayCallback += _halfwayCallback;
    public void AddDestroyCallback(System.Action<GameElementDefinition, int> _destroyCallback) => destroyCallback += _destroyCallback;

    [Header("Timings")]
    public float customSpawnPeriod = .5f;
    public float customRemainPeriod = .5f;
    public float edgeFadePeriod = .25f;
    public float popSpawnPeriod = .5f;
    public float popRemainPeriod = .5f;

    /// <summary>
    /// Plays a pop sound and a white pulse, then hops sideways to a random side with a decaying
    /// bounce, holds briefly, and stores the end point as the flight start.
    /// </summary>
    public IEnumerator PopSpawnCO() {
        Game.I.audioController.Play("ui_bubble_pop", 0f, GConfig.I.floatPopPitchVariance, false, false, 1f, false, SfxType.UI, false);

        Vector3 startWorldPos = transform.position;
        int dir = CRandom.I.FloatCosmetic() > .5f ? 1 : -1;
        float t = 0;
        float period = popSpawnPeriod;
        Vector3 toUIPos = GetUIPosFromWorldPos(startWorldPos);

        StartCoroutine(PulseMaterialCO(imageUI, PulseColor.WHITE, PulseColor.NONE, GConfig.I.floatPopPulsePeriod, 1, true));

        // Horizontal offset is 32 * (2 + r) toward a random side; for r = 0.5 that gives 80 UI
        // units. The vertical offset is (r - 0.5) * 64, so r = 0.5 gives 0.
        Vector3 targetOffset = (32 * Vector3.right * dir * (2 + 1 * CRandom.I.FloatCosmetic())) + 32 * Vector3.up * ((CRandom.I.FloatCosmetic() - .5f) * 2);
        while (t < 1) {
            // Recomputed from the world start each frame, so the hop stays anchored to that world
            // point.
            Vector3 targetUIPos = (Vector3)GetUIPosFromWorldPos(startWorldPos) + targetOffset;

            t += Time.deltaTime / period;

            // Vector3.Lerp clamps t, so overshooting 1 on the last frame lands exactly on the
            // target.
            toUIPos = Vector3.Lerp(GetUIPosFromWorldPos(startWorldPos), targetUIPos, t);

            // |sin(3πt)| gives three hops that shrink with (1 - t); at t = 1/6 the lift is 1 *
            // 0.833 * 40 ≈ 33 units.
            toUIPos.y += Mathf.Abs(Mathf.Sin(t * Mathf.PI * 3) * (1 - t)) * 32 * 1.25f;

            SetPosFromUI(toUIPos, true);
            yield return null;
        }

        yield return StartCoroutine(StandThereABit(popRemainPeriod, customSpawnCurveStillX, customSpawnCurveStillY));
        RefreshFromWorldPos();
    }

    [Header("Custom spawn")]
    public AnimationCurve customSpawnCurveX;
    public AnimationCurve customSpawnCurveY,
    customSpawnCurveStillX, customSpawnCurveStillY;
    public float customSpawnY = 2, customSpawnX = 1;
    public float maxCustomRndX = 1, maxCustomRndY = 1;

    GameObject sparkleFx;
    /// <summary>
    /// The local sparkleFx hides the field of the same name; this coroutine frees its own sparkle,
    /// and the field belongs to SpawnSparkle.
    /// </summary>
    public IEnumerator CustomSpawnCO() {
        Game.I.audioController.Play("ui_bubble_pop", 0f, GConfig.I.floatPopPitchVariance, false, false, 1f, false, SfxType.UI, false);

        Vector3 startWorldPos = transform.position;

        float t = 0;

        Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.spawnBubbleFX).transform.position = transform.position + Vector3.back * 2;

        GameObject sparkleFx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.sparkleFX);
        sparkleFx.transform.parent = null;
        sparkleFx.AddComponent<UIFollower>().Init(this.transform, Vector3.back * 20);


        GameObject pulseBubbleFx = null;
        // The pulse bubble is skipped for small popups, and its cleanup at the end is guarded the
        // same way.
        if (!pars.isSmall) {
            pulseBubbleFx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.pulseBubbleFX);
            pulseBubbleFx.transform.parent = null;
            pulseBubbleFx.AddComponent<UIFollower>().Init(this.transform, Vector3.back * 20);
        }


        float period = customSpawnPeriod;

        // Random amounts added to the curve amplitudes; with customSpawnX = 1, rndX = -0.4 and a
        // curve value of 1, the offset is 0.6 * 32 = 19.2 UI units.
        float rndX = CRandom.I.Float(-1, 1, false) * maxCustomRndX;
        float rndY = CRandom.I.Float(-1, 1, false) * maxCustomRndY;

        startWorldPos = transform.position;
        Vector3 toUIPos = GetUIPosFromWorldPos(startWorldPos);

        while (t < 1) {
            t += Time.deltaTime / period;
            // The offset is measured from the captured start, not accumulated, so the curves
            // define an absolute path.
            toUIPos = (Vector3)GetUIPosFromWorldPos(startWorldPos) + new Vector3((customSpawnX + rndX) * customSpawnCurveX.Evaluate(t), (customSpawnY + rndY) * customSpawnCurveY.Evaluate(t), 0) * 32;
            SetPosFromUI(toUIPos, true);
            yield return null;
        }

        // The shine is parented to the popup at zero anchored position so it moves with it.
        GameObject shineFx = Game.I.specialFXHandler.shineLargeFX;
        if (pars.isSmall)
            shineFx = Game.I.specialFXHandler.shineSmallFX;
        GameObject fx = Game.I.specialFXHandler.SpawnFX(shineFx);
        fx.GetComponent<RectTransform>().SetParent(this.GetComponent<RectTransform>());
        fx.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        fx.GetComponent<RectTransform>().transform.localScale = Vector3.one;
        fx.transform.position = transform.position + Vector3.back * .1f;

        yield return StartCoroutine(StandThereABit(customRemainPeriod, customSpawnCurveStillX, customSpawnCurveStillY));

        RefreshFromWorldPos();
        SpecialFXHandler.CleanDestroyFX(sparkleFx, false);
        if (!pars.isSmall) {
            SpecialFXHandler.CleanDestroyFX(pulseBubbleFx, false);
        }
    }

    /// <summary>
    /// Refreshes the start once, then offsets each frame from that fixed point by the curve values
    /// times 32 UI units.
    /// </summary>
    private IEnumerator StandThereABit(float period, AnimationCurve curvex, AnimationCurve curvey) {
        RefreshFromWorldPos();


        Vector3 fromUIPos = GetUIPosFromWorldPos(CurrentWorldPos);
        var t = 0f;

        while (t < 1) {


            t += Time.deltaTime / period;

            // this is a final "set up" animation; we want to keep consistency with whatever
            // final value was given between animations; usually initial
            fromUIPos = (Vector3)GetUIPosFromWorldPos(fromWorldPos) + new Vector3(curvex.Evaluate(t), curvey.Evaluate(t), 0) * 32;

            SetPosFromUI(fromUIPos, false);
            yield return null;
        }
    }

    public void TriggerInitialCallback() => initialCallback?.Invoke(callbackDef, initialCallbackValue * callbackN);

    /// <summary>
    /// Holds at the start for the delay, fires the initial callback, then flies toward the target
    /// at constant UI speed and runs the arrival sequence.
    /// </summary>
    public IEnumerator NewMoveCO(float delay = 0f) {
        Vector3 toUIPos = GetUIPosFromWorldPos(CurrentWorldPos);

        transform.localScale = Vector3.one;

        hasStartedMoving = false;

        var t = 0f;

        // Super fast mode drops the delay, the sparkle and the arrival FX, sets the pulse hold to
        // 0 and multiplies the speed by 10.
        if (TConfig.I.SuperFastPassTurn_Resources) delay = 0f;
        while (t < delay) {
            toUIPos = GetUIPosFromWorldPos(fromWorldPos);
            SetPosFromUI(toUIPos, false);
            t += Time.deltaTime;
            yield return null;
        }

        hasStartedMoving = true;
        TriggerInitialCallback();

        toUIPos = GetUIPosFromWorldPos(CurrentTargetPos);
        if (isNewPopUp) {
            if (!TConfig.I.SuperFastPassTurn_Resources)
                SpawnSparkle();
        }

        bool halfwaySurpassed = false;

        float spd = 500f;
        t = 0;

        if (TConfig.I.SuperFastPassTurn_Resources) spd *= 10f;
        // At UI scale 1 this is 1000 units per second, and at scale 2 it is 500.
        spd *= 2f / UIUtils.CURRENT_UI_SCALE;

        while (t < 1) {
            // A followed target that became null ends the flight: the popup goes back to the pool
            // and no callbacks fire.
            if (followTransform && targetTransform == null) {
                Cat.Debug.LogWarning("TRYING TO FLOAT TO NULL TRANSFORM! WE DESTROY THIS!");
                Destroy();
                yield break;
            }
            Vector3 fromUIPos = GetUIPosFromWorldPos(fromWorldPos);
            toUIPos = GetUIPosFromWorldPos(CurrentTargetPos);

            // we are flying towards something;
            var distance = (toUIPos - fromUIPos).magnitude;
            // Dividing by distance keeps the on-screen speed constant; for a distance of 500, spd
            // 1000 and a 0.016 s frame, t grows by 0.032, about 31 frames.
            t = t + Time.deltaTime * spd / distance;

            t = Mathf.Clamp01(t);

            Vector3 dirUI = Vector3.Lerp(fromUIPos, toUIPos, t);
            // The horizontal share of the remaining path; on a flat path it falls from 1 to 0, and
            // offsetY mirrors it when pars.direction is not 1.
            float curveT = Mathf.Abs(toUIPos.x - dirUI.x) / distance;
            if (pars != null) {
                dirUI += Vector3.up * offsetY(curveT);
            }

            SetPosFromUI(dirUI, true);

            // The flag makes the halfway callback fire once, on the first frame past t = 0.5.
            if (halfwaySurpassed == false && t > .5f) {
                halfwaySurpassed = true;
				halfwayCallback?.Invoke(callbackDef, destroyCallbackValue);
            }

            yield return null;
        }

        // Snaps exactly onto the target, which may have moved since the last frame.
        SetPosFromWorld(CurrentTargetPos);

        if (pars != null && pars.doPopSmall) {
            float period = GConfig.I.floatPopPulsePeriod / 2;
            if (TConfig.I.SuperFastPassTurn_Resources)
                period = 0;
            StartCoroutine(PulseMaterialCO(imageUI, PulseColor.WHITE, PulseColor.NONE, period, 1, true));
            t = 0;
            // Keeps the popup pinned to a possibly moving target while the pulse plays; with
            // period 0 the loop is skipped.
            while (t < period) {
                SetPosFromWorld(CurrentTargetPos);
                t += Time.deltaTime;
                yield return null;
            }
        }

        // Frees the sparkle created by SpawnSparkle.
        SpecialFXHandler.CleanDestroyFX(sparkleFx, false);


        Game.I.audioController.Play("ui_resource_in", 0f, GConfig.I.floatPopPitchVariance, false, false, 1f, false, SfxType.UI, false);

        // Arrival order: squash, bubble-pop FX, edge fade, return to pool, destroy callback.
        if (shouldDestroy) {
            if (pars.doPopPubbleFXs && !TConfig.I.SuperFastPassTurn_Resources) {
                yield return SquashItCO(imageUI, null, false);

                Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.popsBubbleFX).transform.position = CurrentWorldPos;

                yield return EdgeFadeCO();
            }

            Destroy();

            destroyCallback?.Invoke(callbackDef, destroyCallbackValue * callbackN);
        }

        onEnd?.Invoke(this);
    }

    private void Destroy() {
        // Returns the object to its pool instead of destroying it.
        gameObject.GetComponent<PooledObject>().Free();
    }

    void SpawnSparkle() {
        if (pars.scaleDef) {
            sparkleFx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.scaleSparkleFX);
            sparkleFx.GetComponent<ScaleSparkleParticles>().SetScaleDef(pars.scaleDef);
        } else {
            sparkleFx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.sparkleFX);
        }

        sparkleFx.transform.parent = null;
        sparkleFx.transform.position = this.transform.position;
        sparkleFx.AddComponent<UIFollower>().Init(this.transform, Vector3.back * 20);
    }

    /// t is between 0,1 and returns a normalized value representing the offset
    private float offsetY(float t) => yCurve.Evaluate(pars.direction == 1 ? t : 1 - t);

    // while keeping the sprite the same, make it fade out from the edge
    public IEnumerator EdgeFadeCO() {

        // _EdgeFade is enabled, then _Cutoff rises from 0 to just past 1 over edgeFadePeriod, 0.25
        // s by default.
        MaterialPropUtils.DuplicateMaterial(imageUI);
        MaterialPropUtils.SetMaterialBool(imageUI, "_EdgeFade", true);

        float t = 0;
        float period = edgeFadePeriod;

        while (t < 1) {
            t += Time.deltaTime / period;

            MaterialPropUtils.SetMaterialFloat(imageUI, "_Cutoff", t);

            yield return null;
        }
    }

    #endregion

    public override string ToString() => $"{name}: DEFAULT_SPEED {speed} target {targetTransform}";

    public void ShowBubbleSprite(bool choice) {
        bubbleImage.enabled = choice;
    }
    public Image bubbleImage;

}
