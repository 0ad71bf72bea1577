/*
 * Holds the saved state of one creature, plus TagLink, which describes one labelled relation
 * between two pips. TagLink stores only ids and looks up the label definition and the other pip on
 * each access. It then adds a localized line for the link to a UI list, worded from the target's
 * or the actor's side.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public struct TagLink
{
    /// <summary>
    /// 0 means no link; Exists tests exactly that.
    /// </summary>
    public int                      labelId;
    public GameDefinitionType       otherDef;
    public int                      otherId;
    public bool                     isTarget;
    public int                      turnsElapsed;
    public TagLinkType              tagLinkType => labelDef.TagLinkType;
    /// <summary>
    /// Looked up through LabelsHandler on every access, so repeated reads repeat the lookup.
    /// </summary>
    public LabelDefinition          labelDef =>  MonoSingleton<LabelsHandler>.I.GetLabelDefByID(labelId);
    public bool                     CanOtherParticipateInEvents => Other.CanParticipateInEvents(false);
    public Pipo                     Other => Game.I.pipsHandler.GetPipByUID(otherId);
    public bool                     Exists => labelId != 0;

    public void AddAsTarget(InfoContainerUI linkTagListUI)
    {
        string key = string.Format("piprecap_taglink_target_{0}",tagLinkType);

        string lname = labelDef.GetActiveName();
        Pipo   other = Other;

        linkTagListUI.AddItemWithCustomLocs(labelDef,
            new LocKey(key,lname,other.OwnName(false)),
            new LocKey("tp_"+key,lname,other.OwnName(false)));
    }

    public void AddAsActor(InfoContainerUI linkTagListUI)
    {
        string key = string.Format("piprecap_taglink_other_{0}",tagLinkType);
        string lname = labelDef.GetPassiveName();
        Pipo   other = Other;

        linkTagListUI.AddItemWithCustomLocs(labelDef,
            new LocKey(key,lname,other.OwnName(false)),
            new LocKey("tp_"+key,lname,other.OwnName(false)));
    }

    /// <summary>
    /// A target link uses the label's active name and a piprecap_taglink_target_ key, while an
    /// actor link uses its passive name and a piprecap_taglink_other_ key. Both also pass a second
    /// key with a tp_ prefix.
    /// </summary>
    public void AddTo(InfoContainerUI linkTagListUI)
    {
        if(isTarget)
        {
            AddAsTarget(linkTagListUI);
        }
        else
        {
            AddAsActor(linkTagListUI);
        }
    }
}

[System.Serializable]
public class CreatureSaveData : ISaveData
{
    public int              age;
    public int              daysInVillage;
    public int              jobExperience;
    public DeathType        deathType;
    public WorkAction       occupyAction;
    public int              fed;
    public bool             offVillage;
    public TagLink[]        tagLinks;
    public int              classID;
    public int              raceID;
    public int              vipID;
    public int              jobID;
    public int              posX;
    public int              posY;
    public int              homeTerrainId=-1;
    /// <summary>
    /// Stored as thousandths in two ints, and the cast truncates, so x 1.2345 saves as 1234 and
    /// reads back as 1.234. JsonIgnore keeps only posX and posY in JSON.
    /// </summary>
    [JsonIgnore] public UnityEngine.Vector2 VillagePos
    {
        get {
            return new UnityEngine.Vector2(posX/1000.0f,posY/1000.0f);
        }
        set {
            posX = (int)(value.x*1000);
            posY = (int)(value.y*1000);
        }
    }
}
