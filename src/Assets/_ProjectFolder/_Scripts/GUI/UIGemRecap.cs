/*
 * Lets a hoverable element break down one scale's gem total into a popup of contributing sources,
 * positioned over the element. Enter opens and fills the shared recap panel owned by
 * scalesHandlerGUI, and Exit hides it. forRising chooses the attack or defense side and can be set
 * through SetAsAttack or SetAsDefense. The overloads of AddIfNonZero add rows and keep a running
 * sum in totCached. Later rows read that sum, so the order in which rows are added matters.
 */
using Cat;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class UIGemRecap : InteractableUIElement
{
    public ScaleDefinition scaleDef;
    public bool forRising;
    public Image totBG;
    public Image numBG;

    /// <summary>
    /// Running sum of every nonzero value added during the current Enter. It is reset at the start
    /// of each Enter.
    /// </summary>
    private int totCached;

    public void SetAsAttack()
    {
        forRising = true;
        totBG.color = ColorHelper.Mandy;
    }

    public void SetAsDefense()
    {
        forRising = false;
        totBG.color = ColorHelper.RainForest;
    }

    /// <summary>
    /// Nothing opens during a prediction battle or when the game is not playing.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        
        if (Game.I.PredictionBattleHandler.IsCurrentlyBattling)
            return;

        if (!Game.I.GameIsPlaying())
            return;

        InfoContainerUI recapUI = Game.I.scalesHandlerGUI.gemRecapInfoUI;
        
        // The recap container's parent holds the UIGemsDetails component and is what gets shown,
        // moved and later hidden in Exit.
        Transform detailsTr = recapUI.transform.parent;
        UIGemsDetails gemsDetailsUI = detailsTr.GetComponent<UIGemsDetails>();
        
        detailsTr.SetActive(true);
        detailsTr.position = transform.position;

        
        string safe = scaleDef.GetValuedPrettyName(forRising);
        // The key suffix is "bad" when forRising is true and "good" otherwise. The title icon uses
        // the gem of the opposite side.
        string title = LocalizationEngine.GetText($"ui_gems_recap_{(forRising?"bad":"good")}", safe);
        recapUI.SetTitleRaw(scaleDef.GetGemFor(!forRising).SpecificIcon, title);
        
        // The hoverer is anchored to this element and CheckLimits is run after moving the panel.
        var h = detailsTr.GetComponent<Hoverer>();
        h.hoverTransform = transform;
        h.CheckLimits();
        
        bool forDefense = !forRising;

        totCached = 0;
        
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGeneralIcon("threat"), 
            Game.I.scalesHandler.GetGemValue(GemType.Threat, scaleDef, forDefense), LocalizationEngine.GetText($"ui_gems_recap_from_threat"));  
        
        // A separate resources row appears only when attack gems are not produced by threat.
        if (!ScalesHandler.ATTACK_GEMS_PRODUCED_BY_THREAT)
            AddIfNonZero(recapUI, Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.ResourceType), 
                Game.I.scalesHandler.GetGemValue(GemType.Resources, scaleDef, forDefense));  
        
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGeneralIcon("production"), 
            Game.I.scalesHandler.GetGemValue(GemType.Production, scaleDef, forDefense), LocalizationEngine.GetText($"ui_gems_recap_from_production"));
        
        var defs = Game.I.specialStatesHandler.GetAllBSSDefinitions();
        
        // Each BSS definition gets one row, which sums its building and terrain gems.
        for(int i=0; i<defs.Count; i++)
        {
            var def = defs[i];
            int valB = Game.I.scalesHandler.GetGemValue(GemType.Buildings, scaleDef, forDefense, 0, false, 
                GemSourceType.SS, def);
            int valT = Game.I.scalesHandler.GetGemValue(GemType.Terrains, scaleDef, forDefense, 0, false, 
                GemSourceType.SS, def);
            AddIfNonZero(recapUI, def.SpecificIcon, valB + valT, LocalizationEngine.GetText($"ui_gems_recap_from_def", def.GetPrettyName()));
        }

        AddIfNonZero(recapUI, Game.I.spritesHandler.GetTraitTypeSprite(TraitType.Building_Trait), Game.I.scalesHandler.GetGemValue(GemType.Buildings, scaleDef, forDefense, 0, false, GemSourceType.Traits), LocalizationEngine.GetText($"ui_gems_recap_from_traits"));
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.BuildingDefinition), Game.I.scalesHandler.GetGemValue(GemType.Buildings, scaleDef, forDefense, 0, false, GemSourceType.Production), LocalizationEngine.GetText($"ui_gems_recap_from_buildings"));
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition), Game.I.scalesHandler.GetGemValue(GemType.Terrains, scaleDef, forDefense, 0, false, GemSourceType.Production), LocalizationEngine.GetText($"ui_gems_recap_from_terrains"));
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.ElderDefinition), Game.I.scalesHandler.GetGemValue(GemType.Elder, scaleDef, forDefense, 0, false, GemSourceType.Traits), LocalizationEngine.GetText($"ui_gems_recap_from_elder"));

        var cdefs = Game.I.specialStatesHandler.GetAllCSSDefinitions();
        
        for(int i=0; i<cdefs.Count; i++)
        {
            var def = cdefs[i];
            AddIfNonZero(recapUI, def.SpecificIcon, Game.I.scalesHandler.GetGemValue(GemType.Creatures, scaleDef, forDefense, 0, false, GemSourceType.SS, def), LocalizationEngine.GetText($"ui_gems_recap_from_def", def.GetPrettyName()));
        }

        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGeneralIcon("pip_dead"), Game.I.scalesHandler.GetGemValue(GemType.Creatures, scaleDef, forDefense, 0, false, GemSourceType.Dead), LocalizationEngine.GetText($"ui_gems_recap_from_deaths"));
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.VIPDefinition), Game.I.scalesHandler.GetGemValue(GemType.Creatures, scaleDef, forDefense, 0, false, GemSourceType.VIP), LocalizationEngine.GetText($"ui_gems_recap_from_vips"));
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetTraitTypeSprite(TraitType.Creature_Quirk), Game.I.scalesHandler.GetGemValue(GemType.Creatures, scaleDef, forDefense, 0, false, GemSourceType.Traits), LocalizationEngine.GetText($"ui_gems_recap_from_traits"));

        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGeneralIcon("boss"), Game.I.scalesHandler.GetGemValue(GemType.Boss, scaleDef, forDefense), LocalizationEngine.GetText($"ui_gems_recap_from_doom"));

        var diffSprite = SpritesHandler.Instance.GetIcon(Game.I.difficultyHandler.GetCurrentDifficultyChoice());
        // Village size, boon and difficulty are computed with totCached, the sum of the rows added
        // before them. Village size and boon then add to that sum themselves, so the difficulty
        // row sees both. The village size and difficulty rows are shown only on the attack side.
        if(!forDefense) AddIfNonZero(recapUI, Game.I.spritesHandler.GetGeneralIcon("pip_village"), Game.I.scalesHandler.GetGemValue(GemType.VillageSize, scaleDef, forDefense, totCached), LocalizationEngine.GetText($"ui_gems_recap_from_villagesize"));
        AddIfNonZero(recapUI, Game.I.spritesHandler.GetGeneralIcon("boon"), Game.I.scalesHandler.GetGemValue(GemType.Boon, scaleDef, forDefense, totCached), LocalizationEngine.GetText($"ui_gems_recap_from_boon"));
        // The difficulty row is shown only for game versions below 103, or when the difficulty
        // threat modifier is under 1.
        if(!forDefense) if(VersionChecker.GameUniqueVersion < 103 || Game.I.difficultyHandler.DifficultyThreatModifier < 1)
                AddIfNonZero(recapUI, diffSprite, Game.I.scalesHandler.GetGemValue(GemType.Difficulty, scaleDef, forDefense, totCached), LocalizationEngine.GetText($"ui_gems_recap_from_difficulty"));

        
         // The base is raised to the other-side total when that is larger. For example, 4 and 6
         // give SetPercentage(6, 6, ...), so the first argument never exceeds the second.
         float tot = Game.I.scalesHandler.GetTotGemValue(scaleDef, forRising);
        float facey = Game.I.scalesHandler.GetTotGemValue(scaleDef, forDefense);
        if (facey > tot)
            tot = facey;
        
        var chanceUI = gemsDetailsUI.chanceUI;
        // The chance widget is deactivated before its percentage is set, and the difficulty widget
        // is hidden, so neither is visible in this popup.
        chanceUI.SetActive(false);
        chanceUI.SetPercentage(facey, tot, PConfig.I.EventPreventionChanceModifier.Get(), false);

        gemsDetailsUI.difficultyUI.Hide();
    }

    /// <summary>
    /// Rows without text pass empty keys and 1 as the last AddItem argument. Zero values are
    /// skipped and not summed, while negative values are both added and summed.
    /// </summary>
    void AddIfNonZero(InfoContainerUI recapUI, Sprite icon, int value)
    {
        if (value == 0) return;

        totCached += value;
        recapUI.AddItem(icon, value, default(LocKey), default(LocKey), 1);
    }
    
    /// <summary>
    /// Rows with text wrap the already localized string as a raw key and pass 0 as the last
    /// argument.
    /// </summary>
    void AddIfNonZero(InfoContainerUI recapUI, Sprite icon, int value, string text)
    {
        if (value == 0) return;

        totCached += value;
        recapUI.AddItem(icon, value, LocKey.RAW(text), default(LocKey), 0);
    }


    /// <summary>
    /// Hides the same parent panel that Enter showed.
    /// </summary>
    public override void Exit()
    {
        base.Exit();
        
        InfoContainerUI recapUI = Game.I.scalesHandlerGUI.gemRecapInfoUI;
        recapUI.transform.parent.SetActive(false);
    }
}
