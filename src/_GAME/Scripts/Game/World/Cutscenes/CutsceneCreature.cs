/*
 * A lightweight creature used only in cutscenes, which drives a SpriteSwapAnimator directly
 * instead of running creature logic. On Awake it gathers the CutsceneCreatureParams components on
 * its object and applies the first one together with the look set in the inspector. Every Update,
 * RefreshGraphics steps through those components by their durations and loops back to the start.
 * SetParameters compares each value with a cached current value, so the animator, sprites and
 * colours are rebuilt only when something changes. After EnableControl, the arrow keys move the
 * creature and keypad keys change its animation and balloon.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class CutsceneCreature : GameWorldElement
{
    [Header("Parameters")]
    public AnimChoice startAnim;

    public CreatureDefinition creatureDef;
    public JobDefinition jobDef;
    public bool isMale = true;

    /// <summary>
    /// Inspector look values; staticParams packs them for SetParameters.
    /// </summary>
    public int colorIndex;
    public int hairIndex;
    public int chinIndex;

    /// <summary>
    /// Timed appearance steps, cycled in the order GetComponents returns them.
    /// </summary>
    private CutsceneCreatureParams[] dynamicParams;
    private int currentParamsIndex;

    /// <summary>
    /// Builds a new object on every read. When SetParameters fills in a missing CreatureDef, it
    /// changes only that copy, not the inspector fields.
    /// </summary>
    private CutsceneCreatureStaticParams staticParams
    {
        get
        {
            return new CutsceneCreatureStaticParams()
            {
                ChinIndex = this.chinIndex,
                ColorIndex = this.colorIndex,
                CreatureDef = this.creatureDef,
                HairIndex = this.hairIndex,
                IsMale = this.isMale,
            };
        }
    }

    [Header("References")]
    public SpriteSwapAnimator ssAnimator;

    public SpriteRenderer creatureSpriteRenderer;
    public SpriteRenderer toolSpriteRenderer;
    public SpriteRenderer hatSpriteRenderer;

    public SpriteRenderer hairSpriteRenderer;
    public SpriteRenderer chinSpriteRenderer;

    public BalloonPopUp balloonPopUp;

    public float currentSpeed = 1f;

    /// <summary>
    /// NONE, and the -1 indices below, differ from any real value, so the first application always
    /// goes through.
    /// </summary>
    private AnimChoice currentAnimChoice = AnimChoice.NONE;

    private int currentColorIndex = -1;
    private int currentHairIndex = -1;
    private int currentChinIndex = -1;

    /// <summary>
    /// Mirrors the sign of the sprite's x scale. LookLeft and LookRight return early when the
    /// creature already faces that way.
    /// </summary>
    bool lookingLeft = false;

    private void Awake()
    {
        this.dynamicParams = GetComponents<CutsceneCreatureParams>();
        this.currentParamsIndex = 0;

        if (this.dynamicParams.Length > 0)
        {
            SetParameters(this.staticParams, this.dynamicParams[this.currentParamsIndex]);
        }

        this.SetPos(this.transform.position, false);
    }

    /// <summary>
    /// Adds frame time to loopDuration. Once it passes the current step's duration, the timer
    /// resets to 0 (any overshoot is dropped) and the index moves on, wrapping at the end. With
    /// durations 1 and 2, step 0 shows for about 1 s, step 1 for about 2 s, then step 0 again.
    /// </summary>
    private void RefreshGraphics()
    {
        if (this.dynamicParams.Length > 0)
        {
            this.loopDuration += Time.deltaTime;
            if (this.loopDuration > this.dynamicParams[this.currentParamsIndex].duration)
            {
                this.loopDuration = 0f;

                this.currentParamsIndex++;

                if (this.currentParamsIndex == this.dynamicParams.Length)
                {
                    this.currentParamsIndex = 0;
                }

                SetParameters(this.staticParams, this.dynamicParams[this.currentParamsIndex]);
            }
        }
        else
        {
            // With no step components, a CutsceneCreatureParams with default field values is added
            // and applied.
            var p = this.gameObject.AddComponent<CutsceneCreatureParams>();
            SetParameters(this.staticParams, p);
        }
    }

    /// <summary>
    /// Fills in a missing CreatureDef on the caller's object, then only sets a still frame through
    /// FixSprites. No animator is instantiated.
    /// </summary>
    public void SetParametersStatic(CutsceneCreatureStaticParams staticParams, CutsceneCreatureParams dynamicParams)
    {
        if (staticParams.CreatureDef == null)
        {
            staticParams.CreatureDef = this.creatureDef;
        }

        FixSprites(staticParams, dynamicParams);
    }

    /// <summary>
    /// Returns early when there is no SpritesHandler. Non-male creatures use the alternate animator
    /// prefab when one exists. The animation whose name equals startAnim must exist under that
    /// prefab, because its first frame is read without a null check.
    /// </summary>
    private void FixSprites(CutsceneCreatureStaticParams staticParams, CutsceneCreatureParams dynamicParams)
    {
        if (SpritesHandler.Instance == null) return;

        var source = staticParams.CreatureDef.ssAnimatorGo;
        if (!staticParams.IsMale && staticParams.CreatureDef.ssAnimatorGo_alternate != null)
            source = staticParams.CreatureDef.ssAnimatorGo_alternate;

        var weird = source.GetComponentsInChildren<SpriteSwapAnimation>();
        var anim = weird.FirstOrDefault(x => x.animationName == dynamicParams.startAnim.ToString());
        this.creatureSpriteRenderer.sprite = anim.frames[0];
    }

    /// <summary>
    /// Installs the animator with SetDefinition (the alternate one when not male) and starts the
    /// step's animation. Hair, chin, colour swap, tool and hat are applied only for worker
    /// definitions.
    /// </summary>
    private void SetParameters(CutsceneCreatureStaticParams staticParams, CutsceneCreatureParams dynamicParams)
    {
        if (staticParams.CreatureDef == null)
        {
            staticParams.CreatureDef = this.creatureDef;
        }

        this.SetDefinition(staticParams.CreatureDef, !staticParams.IsMale);
        this.SetAnimation(dynamicParams.startAnim);

        if (staticParams.CreatureDef.IsWorker())
        {
            if (this.currentHairIndex != staticParams.HairIndex)
            {
                var hairSprite = SpritesHandler.Instance.GetHairSprite(staticParams.HairIndex, this.isMale);
                this.hairSpriteRenderer.sprite = hairSprite;
            }

            if (this.currentChinIndex != staticParams.ChinIndex)
            {
                var chinSprite = SpritesHandler.Instance.GetChinSprite(staticParams.ChinIndex, this.isMale);
                this.chinSpriteRenderer.sprite = chinSprite;
            }

            // The colour index goes into the red channel of _SwapIndices, scaled by 1/256. For
            // example, index 64 gives 0.25.
            var colorV4 = new Color(staticParams.ColorIndex / 256f, 0f, 0f, 0f);

            if (this.currentColorIndex != staticParams.ColorIndex)
            {
                MaterialPropUtils.SetMaterialColor(this.creatureSpriteRenderer, "_SwapIndices", colorV4);
                this.currentColorIndex = this.colorIndex;

                MaterialPropUtils.SetMaterialColor(this.hairSpriteRenderer, "_SwapIndices", colorV4);
                this.currentHairIndex = this.hairIndex;

                MaterialPropUtils.SetMaterialColor(this.chinSpriteRenderer, "_SwapIndices", colorV4);
                this.currentChinIndex = this.chinIndex;
            }

            // A step with no job keeps the current tool and hat; a job change replaces both
            // sprites.
            if (dynamicParams.jobDef != null && dynamicParams.jobDef != this.currentJob)
            {
                this.toolSpriteRenderer.sprite = dynamicParams.jobDef.toolSprite;
                this.hatSpriteRenderer.sprite = dynamicParams.jobDef.HatSprite;
                this.currentJob = dynamicParams.jobDef;
            }

            if (this.currentIsMale != staticParams.IsMale)
            {
                // Refresh pip details
                foreach (PipDetailAnimation pda in this.GetComponentsInChildren<PipDetailAnimation>())
                {
                    pda.InitialiseSwap(this.ssAnimator, null, this.isMale);
                }
            }
        }


    }

    /// <summary>
    /// Cache of the last definition applied. currentIsMale holds the useAlternateAnimator flag that
    /// was passed to SetDefinition.
    /// </summary>
    private CreatureDefinition currentDefinition;
    bool currentIsMale;
    private JobDefinition currentJob;
    /// <summary>
    /// Returns early when both the definition and the flag match the cache. Otherwise it
    /// instantiates the chosen animator prefab under the creature sprite's transform and points
    /// that animator at creatureSpriteRenderer. Pip detail animations are then re-initialised
    /// against the new animator.
    /// </summary>
    public void SetDefinition(CreatureDefinition definition, bool useAlternateAnimator = false)
    {
        if (definition == this.currentDefinition && useAlternateAnimator == this.currentIsMale)
            return;

        this.currentDefinition = definition;
        this.currentIsMale = useAlternateAnimator;

        var source = definition.ssAnimatorGo;
        if (useAlternateAnimator && definition.ssAnimatorGo_alternate != null)
            source = definition.ssAnimatorGo_alternate;

        var newAnim = Object.Instantiate(source);
        newAnim.transform.parent = this.creatureSpriteRenderer.transform;
        this.ssAnimator = newAnim.GetComponent<SpriteSwapAnimator>();
        this.ssAnimator.renderer = this.creatureSpriteRenderer;

        // Refresh pip details
        foreach (PipDetailAnimation pda in this.GetComponentsInChildren<PipDetailAnimation>())
        {
            pda.InitialiseSwap(this.ssAnimator, null, this.isMale);
        }
    }

    /// <summary>
    /// Skipped when the same choice is already current or already playing. Animation names must
    /// equal the enum's ToString text.
    /// </summary>
    public void SetAnimation(AnimChoice id)
    {
        if (this.currentAnimChoice == id)
            return;
        if (this.ssAnimator.IsPlaying(id.ToString()))
        {
            return;
        }

        this.currentAnimChoice = id;
        this.ssAnimator.Play(id.ToString());
    }

    #region Items
    public void SetItemsFor(string name)
    {
        SetHatFor(name);
        SetToolFor(name);
    }

    public void SetHatFor(string name)
    {
        // Loads from Resources at Sprites/Hats/<name>_hat. If no such asset exists, Resources.Load
        // returns null and the hat shows nothing.
        var s = Resources.Load<Sprite>("Sprites/Hats/" + name + "_hat");
        this.hatSpriteRenderer.sprite = s;
    }

    public void SetToolFor(string name)
    {
        // Same lookup pattern, under Sprites/Tools/<name>_tool.
        var s = Resources.Load<Sprite>("Sprites/Tools/" + name + "_tool");
        this.toolSpriteRenderer.sprite = s;
    }

    public void RemoveItems()
    {
        this.toolSpriteRenderer.sprite = null;
        this.hatSpriteRenderer.sprite = null;
    }

    public void HideTool()
    {
        this.toolSpriteRenderer.SetActive(false);
    }

    public void ShowTool()
    {
        this.toolSpriteRenderer.SetActive(true);
    }
    #endregion

    #region Movement
    /// <summary>
    /// Faces right only when the target is strictly to the right. A target at x 5 seen from x 5
    /// makes the creature face left.
    /// </summary>
    public void LookTowards(Vector3 p)
    {
        if (p.x - this.transform.position.x > 0)
        {
            LookRight();
        }
        else
        {
            LookLeft();
        }
    }

    public void LookLeft()
    {
        if (this.lookingLeft)
            return;

        // Mirroring sets the x scale to exactly -1, so any other x magnitude on that transform is
        // lost; LookRight likewise sets exactly 1.
        var scale = this.creatureSpriteRenderer.transform.localScale;
        scale.x = -1;
        this.creatureSpriteRenderer.transform.localScale = scale;

        this.lookingLeft = true;
    }

    public void LookRight()
    {
        if (!this.lookingLeft)
            return;

        var scale = this.creatureSpriteRenderer.transform.localScale;
        scale.x = 1;
        this.creatureSpriteRenderer.transform.localScale = scale;

        this.lookingLeft = false;
    }

    /// <summary>
    /// Faces the travel direction first; a purely vertical move keeps the current facing. It then
    /// starts GoTowardsPoint_Speed by name and waits for it to finish.
    /// </summary>
    protected IEnumerator GoTowardsPoint(Vector3 endPos)
    {
        Vector3 startPos = this.transform.position;
        var dir = (endPos - startPos).normalized;

        if (dir.x < 0f)
        {
            LookLeft();
        }
        else if (dir.x > 0f)
        {
            LookRight();
        }

        yield return StartCoroutine("GoTowardsPoint_Speed", endPos);
    }

    /// <summary>
    /// Works in the z = 0 plane. Each frame it recomputes the direction and moves currentSpeed ×
    /// deltaTime toward endPos, ending within 0.1 units. At speed 1 and 0.5 units away, this takes
    /// about 0.4 s.
    /// </summary>
    protected IEnumerator GoTowardsPoint_Speed(Vector3 endPos)
    {
        Vector3 startPos = this.transform.position;
        startPos.z = 0f;
        endPos.z = 0f;

        var tmpPos = startPos;
        
        float waypointAvoidRadius = 0.1f;
        var dir = (endPos - startPos).normalized;

        while ((endPos - tmpPos).sqrMagnitude > waypointAvoidRadius * waypointAvoidRadius)
        {
            dir = (endPos - tmpPos).normalized;

            tmpPos += Time.deltaTime * this.currentSpeed * dir;
            SetPos(tmpPos);

            yield return null;
        }
    }
    #endregion

    #region Voice
    public void StartSpeaking(SpeakBalloonType type)
    {
        this.balloonPopUp.ShowBalloon(type);
    }

    public void StartSpeakingRandom()
    {
        // Picks a random balloon type by casting a CRandom integer.
        StartSpeaking((SpeakBalloonType)CRandom.I.Int(0, 29, false));
    }

    public void SpeakShortRandom()
    {
        StartSpeakingRandom();
        // Invoke calls StopSpeaking by name after 1 second.
        Invoke("StopSpeaking", 1f);
    }

    public void StopSpeaking()
    {
        this.balloonPopUp.ShowBalloon(SpeakBalloonType.none);
    }
    #endregion

    /// <summary>
    /// Time spent on the current step, reset whenever the step changes.
    /// </summary>
    private float loopDuration;

    /// <summary>
    /// Keyboard control stays off until EnableControl is called.
    /// </summary>
    private bool _controlEnabled = false;
    public void EnableControl()
    {
        _controlEnabled = true;
    }

    /// <summary>
    /// While true, movement picks Walk or Idle automatically. A keypad animation choice turns it
    /// off, and Keypad0 turns it back on.
    /// </summary>
    private bool _autoAnim = true;
    public void Update()
    {
        // Step timing runs every frame, even without keyboard control.
        RefreshGraphics();

        if (!this._controlEnabled)
            return;

        Vector3 direction = Vector3.zero;

        // Right wins over Left and Up over Down when both are held. Horizontal and vertical steps
        // add together, so a diagonal move is √2 times longer per frame.
        if (Input.GetKey(KeyCode.RightArrow))
        {
            direction += Vector3.right * this.currentSpeed * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
            direction += -Vector3.right * this.currentSpeed * Time.deltaTime;
        }


        if (Input.GetKey(KeyCode.UpArrow))
        {
            direction += Vector3.up * this.currentSpeed * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            direction += -Vector3.up * this.currentSpeed * Time.deltaTime;
        }

        if (direction != Vector3.zero)
        {
            // Looks at a point ten steps ahead; LookTowards uses only the x difference.
            this.LookTowards(this.SmoothPos + direction * 10f);
            this.SetPos(this.SmoothPos + direction);

            if (_autoAnim)
                this.SetAnimation(AnimChoice.Walk);
        }
        else
        {
            if (_autoAnim)
                this.SetAnimation(AnimChoice.Idle);
        }


        // Keypad 1 and 2 force Idle or Yell and stop automatic animation.
        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            this.SetAnimation(AnimChoice.Idle);
            _autoAnim = false;
        }
        else if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            this.SetAnimation(AnimChoice.Yell);
            _autoAnim = false;
        }
        else if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            _autoAnim = true;
        }


        // Keypad 3 forces Work; Keypad 1 and 0 are checked again here with the same effect.
        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            this.SetAnimation(AnimChoice.Idle);
            _autoAnim = false;
        }
        else if (Input.GetKeyDown(KeyCode.Keypad3))
        {
            this.SetAnimation(AnimChoice.Work);
            _autoAnim = false;
        }
        else if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            _autoAnim = true;
        }


        // Keypad 7, 8 and 9 show the babble, question and surprise balloons; Keypad 5 hides the
        // balloon.
        if (Input.GetKeyDown(KeyCode.Keypad7))
        {
            this.StartSpeaking(SpeakBalloonType.babble);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            this.StartSpeaking(SpeakBalloonType.question);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            this.StartSpeaking(SpeakBalloonType.surprise);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            this.StartSpeaking(SpeakBalloonType.none);
        }

    }
}
