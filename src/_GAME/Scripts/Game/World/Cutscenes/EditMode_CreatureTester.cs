/*
 * A play-mode testing aid attached to a Creature. Every enable or inspector edit reapplies the
 * chosen sex, balloon, colours, special state, elder definition, morph, race, VIP status and job.
 * It also freezes the creature's own behaviour and disables its colliders. A positive animPeriod
 * cycles through anims on a timer, and the Period key picks a random animation and advances the
 * balloon type.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditMode_CreatureTester : GameWorldElement
{
    [Header("Parameters")]
    public AnimChoice[] anims = new AnimChoice[1];
    public float animPeriod;
    public bool isMale = true;


    public JobDefinition jobDef;

    public SpeakBalloonType speakBalloon;
    public Sprite speakIcon;
    public CreatureSpecialStateDefinition cssDef;

    public MorphDefinition morphDef;
    public RaceDefinition raceDef;
    public VipDefinition vipDef;
    public ElderDefinition elderDef;

    public bool changeColorIndices;
    public int bodyColorIndex;
    public int pipColorIndex;
    public int pipHairIndex;

    public bool stopMoving;

    void OnEnable()
    {
        RefreshData();
    }

    void OnValidate()
    {
        RefreshData();
    }

    void RefreshData()
    {
        // OnValidate also runs outside play mode, so nothing is applied there.
        if (!Application.isPlaying)
            return;

        Creature c = GetComponent<Creature>();
        if (!c)
        {
            Debug.LogError("Attach to a Creature!");
            return;
        }

        // Disabling the Creature component stops its Unity update callbacks, so they cannot
        // override the test setup.
        c.enabled = false;

        // The animator is rebuilt only when the sex actually changes.
        if (c.isMale != isMale)
        {
            c.isMale = isMale;
            c.ResetupAnimator();
        }

        c.Do_Idle();
        c.StartSpeaking(speakBalloon, speakIcon, true);
        c._isFree = false;

        if (changeColorIndices)
        {
            c.SetBodyColorIndex(bodyColorIndex);
        }

        c.SetCanBeMoveInterrupted(stopMoving);
        c.ClearSpecialStates();
        if (cssDef != null)
        {
            c.AddSpecialState(cssDef, -1);
        }

        // Both colliders are switched off when present.
        var col = c.GetComponent<CircleCollider2D>();
        if (col) col.enabled = false;

        var bx = c.GetComponent<BoxCollider2D>();
        if (bx) bx.enabled = false;

        // The elder definition is applied only when the creature is an Elder.
        if (elderDef != null && c is Elder)
        {
            (c as Elder).SetElderDefinition(elderDef);
        }

        // Morph, race, VIP, forced colour, forced hair and job apply only to Pipo creatures. Morph
        // is cleared first so that a null morphDef removes any earlier morph.
        if (c is Pipo)
        {
            Pipo p = c as Pipo;
            p.ClearMorphed();

            if (morphDef != null)
            {
                p.SetMorphed(morphDef, 0);
            }

            p.SetRace(raceDef);
            if (vipDef != null)
            {
                p.SetVIP(vipDef);
            }

            if (changeColorIndices)
            {
                p.ForceColor(pipColorIndex);
            }

            if (changeColorIndices)
            {
                p.ForceHair(pipHairIndex);
            }

            p.SetJob(jobDef);
        }

        if (animPeriod > 0f)
        {
            // InvokeRepeating adds a new timer on each call, so existing invokes are cancelled
            // first to keep only one running.
            this.CancelInvoke();
            this.InvokeRepeating("RefreshAnim", animPeriod, animPeriod);
        }

        // anims must hold at least one entry, since index 0 is read unconditionally.
        c.SetAnimation(anims[0]);
    }

    int animIndex;
    /// <summary>
    /// Advances and wraps; with three animations, it plays index 1, 2, 0, 1…
    /// </summary>
    void RefreshAnim()
    {
        Creature c = GetComponent<Creature>();
        if (!c)
        {
            return;
        }

        animIndex++;
        if (animIndex >= anims.Length)
        {
            animIndex = 0;
        }

        c.SetAnimation(anims[animIndex]);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Period))
        {
            AnimChoice[] r = new AnimChoice[] { AnimChoice.Angry, AnimChoice.Walk, AnimChoice.Think, AnimChoice.Idle, AnimChoice.Yeah, AnimChoice.Oracle };

            this.anims = new AnimChoice[] { RandomUtilities.ChooseOne(r) };

            // The balloon type advances by one and wraps to 0 after the value just before MAX.
            speakBalloon = (SpeakBalloonType)((int)(speakBalloon + 1) % (int)SpeakBalloonType.MAX);
            RefreshData();
        }
    }
}
