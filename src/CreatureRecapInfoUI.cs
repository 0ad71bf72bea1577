/*
 * Fills a creature recap panel from one creature. It first shows the portrait, age, days in
 * village, job experience and special states, then, only for a Pipo, the job, VIP, race, class,
 * food, connections, dynamic traits, work action and workplace widgets. The untrain, demote and
 * unassign button actions call SetCreature again on the same Pipo, so the panel redraws after the
 * change.
 */
using System;
using UnityEngine;

public class CreatureRecapInfoUI : GameUIElement
{
    public void SetCreature(Creature c)
    {
        this.gameObject.SetActiveFast(true);
        this.uiPip.SetCreature(c);
        this.lifetimeUI.SetNumber(c.saveData.age);
        this.daysInVillageUI.SetNumber(c.saveData.daysInVillage);
        // The job experience widget is hidden when experience is zero or less, but its number is
        // still set either way.
        this.jobExperienceUI.SetActive(c.saveData.jobExperience > 0);
        this.jobExperienceUI.SetNumber(c.saveData.jobExperience);
        this.ssIconListUI.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.CSSDefinition), "piprecap_css", true);
        // Each special state adds one list item. A timed state passes its name and remaining
        // turns, so a state with 3 turns left passes {name, "3"} and the value 3. A lastsForever
        // state uses the "forever" keys with only the name and a value of 0.
        for (int i = 0; i < c.specialStates.Count; i++)
        {
            CreatureSpecialStateLogic creatureSpecialStateLogic = c.specialStates[i];
            if (!creatureSpecialStateLogic.cssDef.lastsForever)
            {
                string[] loc = new string[]
                {
                    creatureSpecialStateLogic.cssDef.GetPrettyName(false),
                    creatureSpecialStateLogic.RemainingTurns.ToString()
                };
                this.ssIconListUI.AddItem(creatureSpecialStateLogic.cssDef.Icon, new LocKey("piprecap_css_item", loc), new LocKey("tp_piprecap_css_item", loc), creatureSpecialStateLogic.RemainingTurns);
            }
            else
            {
                string[] loc2 = new string[]
                {
                    creatureSpecialStateLogic.cssDef.GetPrettyName(false)
                };
                int num = 0;
                this.ssIconListUI.AddItem(creatureSpecialStateLogic.cssDef.Icon, new LocKey("piprecap_css_item_forever", loc2), new LocKey("tp_piprecap_css_item_forever", loc2), num);
            }
        }
        this.nameTextUI.SetCreature(c);
        // All steps below apply only to a Pipo; for any other creature this call leaves these
        // widgets as they were.
        if (c is Pipo)
        {
            Pipo p = c as Pipo;
            // A job that is a profession is shown as it is; otherwise the class's idle job is
            // shown in its place.
            if (p.jobDefinition != null && p.jobDefinition.IsProfession)
            {
                this.jobUI.Assign(p.jobDefinition, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
            }
            else
            {
                this.jobUI.Assign(p.ClassDefinition.idleJobDef, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
            }
            // A VIP shows its VIP definition and hides the job widget, so the two never show
            // together.
            if (p.IsVip)
            {
                this.vipUI.Assign(p.VipDefinition, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
                this.jobUI.Hide();
            }
            else
            {
                this.vipUI.Hide();
            }
            if (p.RaceDefinition != null)
            {
                this.raceUI.Assign(p.RaceDefinition, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
            }
            else
            {
                this.raceUI.Hide();
            }
            if (p.ClassDefinition != null)
            {
                this.classUI.Assign(p.ClassDefinition, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
            }
            else
            {
                this.classUI.Hide();
            }
            // The untrain button appears only for professionals. Its callback rebuilds the panel
            // once TryUntrainProfession calls back.
            if (p.IsProfessional)
            {
                this.UntrainButton.SetActive(true);
                this.UntrainButton.action = delegate ()
                {
                    p.TryUntrainProfession(delegate
                    {
                        this.SetCreature(p);
                    });
                };
            }
            else
            {
                this.UntrainButton.SetActive(false);
            }
            // Demote follows the same pattern but depends on the class being Trainable rather than
            // on the Pipo being a professional.
            if (p.ClassDefinition.Trainable)
            {
                this.DemoteButton.SetActive(true);
                this.DemoteButton.action = delegate ()
                {
                    p.TryDemoteClass(delegate
                    {
                        this.SetCreature(p);
                    });
                };
            }
            else
            {
                this.DemoteButton.SetActive(false);
            }
            // The food widget is filled only when food is separated from buildings. When FoodFor
            // returns null, the handler's noFoodResourceType is shown.
            if (GConfig.I.foodSeparatedFromBuildings)
            {
                ResourceType gedOfType = Game.I.buildingsHandler.FoodFor(p);
                this.eatingResUI.Assign((gedOfType != null) ? gedOfType : Game.I.resourcesHandler.noFoodResourceType, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
            }
            this.linkTagListUI.SetTitle("connection", "piprecap_connections", true);
            // The connections list is skipped when tagLinks has no elements. Each TagLink adds its
            // own entry to the list.
            if (ListUtilities.HasElements<TagLink>(p.saveData.tagLinks))
            {
                for (int i = 0; i < p.saveData.tagLinks.Length; i++)
                {
                    TagLink tagLink = p.saveData.tagLinks[i];
                    tagLink.AddTo(this.linkTagListUI);
                }
            }
            this.dynTraitsListUI.SetTitle("label", "piprecap_traitdyn", true);
            for (int i = 0; i < p.DynamicTraits.Pairs.Count; i++)
            {
                DynamicTraits.TraitPair traitPair = p.DynamicTraits.Pairs[i];
                // Traits flagged AlwaysHidden are never listed.
                if (!traitPair.ptr.trait.AlwaysHidden)
                {
                    this.dynTraitsListUI.AddItem(traitPair.ptr, default(LocKey));
                }
            }
            this.actionUI.SetIcon(SpritesHandler.Instance.GetIcon(p.workAction));
            // The label key is "workaction_" followed by the lowercased enum name of the work
            // action.
            this.actionUI.SetText(new LocKey("workaction_" + p.workAction.ToString().ToLower()).Text);
            // The unassign action removes the Pipo from its building and redraws the panel.
            // Without a working building, the building widget is hidden.
            if (p.HasWorkingBuilding())
            {
                this.UnassignButton.action = delegate ()
                {
                    p.RemoveFromCurrentWorkingBuilding();
                    this.SetCreature(p);
                };
                this.buildingUI.SetActive(true);
                this.buildingUI.Assign(p.WorkingBuilding.definition, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, false);
            }
            else
            {
                this.buildingUI.SetActive(false);
            }
        }
    }

    public UIPip uiPip;

    public RenameCreatureUI nameTextUI;

    public ControllerIconUI nameControllerIconUI;

    public ControllerIconUI selectControllerIconUI;

    public InfoContainerUI ssIconListUI;

    public ValuedIconUI lifetimeUI;

    public ValuedIconUI daysInVillageUI;

    public ValuedIconUI jobExperienceUI;

    public GameDefIconUI jobUI;

    public GameDefIconUI raceUI;

    public GameDefIconUI vipUI;

    public GameDefIconUI classUI;

    public GameDefIconUI eatingResUI;

    public InfoContainerUI linkTagListUI;

    public InfoContainerUI tagListUI;

    public InfoContainerUI dynTraitsListUI;

    public ValuedIconUI actionUI;

    public ValuedIconUI buildingUI;

    public ActionButton UntrainButton;

    public ActionButton DemoteButton;

    public ActionButton UnassignButton;

    public InputFocusGroupNonGeneric FocusGroup;
}
