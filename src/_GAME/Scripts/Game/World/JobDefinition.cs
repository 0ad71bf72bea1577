/*
 * A data asset describing a job: hat and tool graphics, training cost, class, and a category that
 * drives several derived flags. Icon properties fall back to the handler's empty sprite when the
 * hat or class is missing. Training helpers read the first required resource and combine turns
 * with resource value into one score.
 */
using UnityEngine;

public class JobDefinition : SubPipDefinition
{
	[Header("Graphics")]
    public Sprite hatSprite;

    public Sprite toolSprite;
    public Sprite toolSpriteA1;

    public Vector2 toolOffset;

    public JobDefinitionType jobDefType;

    public HolidaySprites holidayHat;

    public ActionCost trainingCost;

    public AnimChoice workAnim = AnimChoice.Work;

    [Header("Gameplay")]
    public bool canWork = true;

    public ClassDefinition ClassDefinition;

    public ResourceType resForUI;

    public override bool EncounteredWhenUnlocked { get { return false; } }
    public override bool KnownWhenUnlocked { get { return false; } }
    public override GameDefinitionType DefType { get { return GameDefinitionType.JobDefinition; } }

    #region Util
    /// <summary>
    /// The default hat is passed through holidayHat.Current, which supplies the sprite that is
    /// actually shown.
    /// </summary>
    public Sprite HatSprite { get { return this.holidayHat.Current(hatSprite); } }

    protected override string TextSuffix
    {
        get
        {
            return "";
        }
    }

    public override Sprite SpecificIcon
    {
        get
        {
            if (this.HatSprite != null)
                return this.HatSprite;
            else
                return SpritesHandler.Instance.emptySprite;
        }
    }

    public override bool HasHeadgearIcon
    {
        get
        {
            return true;
        }
    }

    public override Sprite BGIcon
    {
        get
        {
            if (this.ClassDefinition != null)
                return this.ClassDefinition.BGIcon;
            else
                return SpritesHandler.Instance.emptySprite;
        }
    }

    public override bool HasToolIcon
    {
        get
        {
            return this.RequiresSpecificToolsToTrain;
        }
    }

    /// <summary>
    /// Unlike IsProfession, VIP jobs are excluded.
    /// </summary>
    public bool IsProfession_NoVips
    {
        get
        {
            return this.jobDefType == JobDefinitionType.Profession;
        }
    }
    public bool IsProfession
    {
        get
        {
            return this.jobDefType == JobDefinitionType.Profession || this.jobDefType == JobDefinitionType.VIP;
        }
    }

    /// <summary>
    /// True for the Profession, Events, Morph, VIP and ClassIdle categories; false for Building,
    /// Gameplay, Generic and Custom.
    /// </summary>
    public bool OverridesHat
    {
        get
        {
            return jobDefType == JobDefinitionType.Profession || jobDefType == JobDefinitionType.Events || jobDefType == JobDefinitionType.Morph || jobDefType == JobDefinitionType.VIP || jobDefType == JobDefinitionType.ClassIdle;
        }
    }
    #endregion

    public bool RequiresSpecificToolsToTrain
    {
        get
        {
            return this.trainingCost.Resources.HasElements();
        }
    }

    /// <summary>
    /// Valid only when RequiresSpecificToolsToTrain is true, since it reads the first training
    /// resource directly.
    /// </summary>
    public ResourceType RequiredToolToTrain
    {
        get
        {
            return this.trainingCost.Resources[0].type;
        }
    }

    /// <summary>
    /// Turns plus the balance helper's value for the training resources. For example, 3 turns and
    /// resources valued at 1.5 give 4.5.
    /// </summary>
    public float ActionValue
    {
        get
        {
            int turns = this.trainingCost.Turns;
            float res = MonoSingleton<BalanceHelper>.I.ActionValueOf(this.trainingCost.Resources);
            return turns + res;
        }
    }

    public enum JobDefinitionType
    {
        Building,
        Gameplay,
        Generic,
        VIP,
        Morph,
        Profession,
        Custom,
        Events,
        ClassIdle
    }
}
