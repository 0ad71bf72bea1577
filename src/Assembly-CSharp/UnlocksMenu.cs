/*
 * Builds the unlock menu as a list of placeholders, one for each mechanic or for each pair of
 * mechanics that share an AutoSort value, and gives pooled mechanic widgets only to placeholders
 * near the horizontal centre. Redraw runs on every open: it rebuilds the placeholder list and
 * remembers the first placeholder that still holds a locked mechanic. Update then attaches widgets
 * to placeholders inside the band, frees the widgets of those outside it, and under controller
 * input focuses the remembered target. Refresh updates the progression points display and the
 * points of each placeholder.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class UnlocksMenu : MessagePanel, IClearable
{
    private static UnlocksMenu _instance;
    public ScrollRectEnsureVisible ScrollRectEnsureVisible;
    public UIUnlockMechanic_Placeholder UIUnlockMechanicPlaceholderPrefab;
    public UIUnlockMechanic UIUnlockMechanicPrefab;
    /// <summary>
    /// Both pools are created on the first Redraw, so they stay null until the menu has opened
    /// once; Clear checks for that.
    /// </summary>
    public PooledList<UIUnlockMechanic> UIUnlockMechanicPool;
    public PooledList<UIUnlockMechanic_Placeholder> PlaceholdersPool;

    /// <summary>
    /// Rebuilt by Redraw in display order. Update walks it every frame to attach or free widgets.
    /// </summary>
    public List<UIUnlockMechanic_Placeholder> Placeholders = new List<UIUnlockMechanic_Placeholder>();


    public ValuedIconUI CurrentPoints;
    public RectTransform MechanicsPivot;

    public static bool IS_OPENING_UNLOCK_MENU;

    /// <summary>
    /// Placeholder of the first group that contains a locked mechanic, or null when every shown
    /// mechanic is unlocked; Update uses it as the first controller focus.
    /// </summary>
    public static UIUnlockMechanic_Placeholder firstLockedPlaceholder_TARGET_MECHANIC;
    public UnlockMechanicFocusGroup FocusGroup;

    public static UnlocksMenu I{
        get { return _instance; }
    }

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public override void OpenMenu(bool skipAnimation = false)
    {
        IS_OPENING_UNLOCK_MENU = true;
        Redraw();
        base.OpenMenu(skipAnimation);
    }

    public override void CloseMessage(bool forceClear = false)
    {
        // hasClosedSomething is raised only when the panel was actually open, so closing a menu
        // that is already closed reports nothing.
        if (IsOpen)
        {
            ClickAnywhereActions.hasClosedSomething = true;
        }
        base.CloseMessage(forceClear);
    }

    private void Redraw()
    {
        // Points are refreshed first. The pools are then created if needed, and every pooled
        // widget and placeholder is released before the list is rebuilt.
        Refresh();

        if (UIUnlockMechanicPool == null)
        {
            UIUnlockMechanicPool = new PooledList<UIUnlockMechanic>(UIUnlockMechanicPrefab.gameObject, 5);
        }
        if (PlaceholdersPool == null)
        {
            PlaceholdersPool = new PooledList<UIUnlockMechanic_Placeholder>(UIUnlockMechanicPlaceholderPrefab);
        }

        PlaceholdersPool.FreeAll();
        UIUnlockMechanicPool.FreeAll();

        // Definitions are sorted by AutoSort before filtering, so mechanics with equal AutoSort
        // sit next to each other; the pairing below relies on that.
        var defs = DefinitionsHelper.GetAllDefinitions<MechanicDefinition>(GameDefinitionType.MechanicDefinition, false, true);
        defs.SortBy(x => x.AutoSort);
        defs = defs.Where(x => x.CheckCanBeUnlocked_ShowInDemo() && x.IsUniqueVersionAvailable()).ToList();

        // order counts distinct AutoSort values, not definitions.
        int order = 0;
        Placeholders.Clear();

        UIUnlockMechanic_Placeholder firstLockedPlaceholder = null;

        // Worked example with AutoSort values 1, 2, 2, 3: index 0 gets order 1 and its own
        // placeholder; index 1 matches the next value, so order becomes 2 but nothing is added;
        // index 2 matches the previous value, keeps order 2 and adds one alternate placeholder
        // holding itself and index 1; index 3 gets order 3 and its own placeholder.
        for (var index = 0; index < defs.Count; index++)
        {
            var def = defs[index];
            if (def.CheckCanBeUnlocked_ShowInDemo() && def.IsUniqueVersionAvailable())
            {
                bool sameOrderAsPrevious = false;
                bool sameOrderAsNext = false;
                // Check if has same order as previous/next mechanic
                if (index > 0 && defs[index - 1].AutoSort == def.AutoSort)
                {
                    Cat.Debug.LogWarning("Mechanic " + defs[index - 1].name + " and " + def.name + " have same order.");

                    sameOrderAsPrevious = true;
                }

                if (index < defs.Count - 1)
                {
                    if (def.AutoSort == defs[index + 1].AutoSort)
                    {
                        sameOrderAsNext = true;
                    }
                }

                // A definition that shares its value with the previous one reuses the previous
                // order number.
                if (!sameOrderAsPrevious)
                    order++;


                // A placeholder is added only at the last definition of a run, so a pair becomes
                // one alternate placeholder with the current definition first.
                if (!sameOrderAsNext)
                {
                    if (sameOrderAsPrevious)
                    {
                        AddMechanics(new[] {def, defs[index - 1]}, order, true);
                    }
                    else
                    {
                        AddMechanics(new[] {def}, order, false);
                    }
                }

                // This is tested only right after a placeholder was added, so Placeholders.Last()
                // is that placeholder. A pair counts as locked if either of its mechanics is
                // locked, and only the first such placeholder is kept.
                if (!sameOrderAsNext && (!def.IsUnlocked() || (sameOrderAsPrevious && !defs[index - 1].IsUnlocked())) && firstLockedPlaceholder == null)
                {
                    firstLockedPlaceholder = Placeholders.Last();
                }
            }
        }

        // Reset on every redraw so that an old target is not focused once nothing is locked.
        firstLockedPlaceholder_TARGET_MECHANIC = null;

        if (firstLockedPlaceholder != null)
        {
            firstLockedPlaceholder_TARGET_MECHANIC = firstLockedPlaceholder;
            // Scrolls so the first locked group is centred when the menu opens.
            ScrollRectEnsureVisible.CenterOnItem(firstLockedPlaceholder.RectTr, true, ScrollRectEnsureVisible._sr.transform);
        }
    }

    /// <summary>
    /// Takes a placeholder from the pool, activates it, assigns its definitions, order and
    /// alternate flag, parents it under MechanicsPivot and appends it, so Placeholders follows the
    /// order of the calls.
    /// </summary>
    void AddMechanics(MechanicDefinition[] mechanicDefs, int order, bool isAlternate)
    {
        var p = PlaceholdersPool.Take();
        p.SetActive(true);
        p.Assign(mechanicDefs, order, isAlternate);
        p.transform.AssignParent(MechanicsPivot);
        Placeholders.Add(p);
    }

    public void Clear()
    {
        // The null checks cover the case where Redraw has never run.
        if (UIUnlockMechanicPool != null)
        {
            UIUnlockMechanicPool.FreeAll();
        }

        if (PlaceholdersPool != null)
        {
            PlaceholdersPool.FreeAll();
        }
    }

    public void Refresh()
    {
        // Shows the current progression counter with the mechanic icon and asks the pass-turn
        // controller to refresh its next unlock, before each placeholder refreshes its own points.
        CurrentPoints.Assign(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.MechanicDefinition), Game.I.PlayerProfileData.CurrentProgressionCounter);
        Game.I.passTurnController.RefreshNextUnlock();

        foreach (var p in Placeholders)
        {
            p.RefreshPoints();
        }

        // Sums Points over every mechanic the current placeholders hold, both mechanics of a pair
        // included, and logs the total.
        int total = 0;

        foreach (var p in Placeholders)
        {
            total += p.mechanicDefs.Sum(x => x.Points);
        }

        Cat.Debug.LogError("TOT POINTS: " + total);
    }

    public void Update()
    {
        // Focus is handled only while the menu is open under controller input. The target is
        // focused only when nothing has focus yet and its placeholder has a widget, which happens
        // only inside the band below.
        if (StaticInput.CurrentInputSystem == InputSystem.Controller && IsOpen)
        {
            FocusGroup.RefreshButtons();

            if (FocusGroup.Current == null && firstLockedPlaceholder_TARGET_MECHANIC != null && firstLockedPlaceholder_TARGET_MECHANIC.uiRef.isSet)
            {
                FocusGroup.StartFocusing(firstLockedPlaceholder_TARGET_MECHANIC.uiRef.reference);
            }
        }

        foreach (var p in Placeholders)
        {
            // Placeholders whose world x lies strictly between -10 and 10 get widgets. All others
            // return their widgets to the pool, so only the part of the list near the centre holds
            // pooled widgets.
            if (p.transform.position.x > -10f && p.transform.position.x < 10f)
            {
                // An alternate placeholder needs two widgets: one under Pivot1 for its first
                // definition and one under Pivot2 for its second.
                if (p.isAlternate)
                {
                    // A referenced widget that now sits under a different parent no longer belongs
                    // to this slot, so the reference is dropped and a new widget is taken from the
                    // pool.
                    if (p.uiRef.isSet && p.uiRef.reference.transform.parent != p.Pivot1)
                    {
                        p.uiRef.Unset();
                    }
                    if (p.uiRef.isNull)
                    {
                        var obj = UIUnlockMechanicPool.Take();
                        obj.SetActive(true);
                        p.AssignUI1(obj);
                        obj.Assign(p.mechanicDefs[0], p.order);
                        obj.transform.AssignParent(p.Pivot1);
                    }

                    if (p.uiRef2.isSet && p.uiRef2.reference.transform.parent != p.Pivot2)
                    {
                        p.uiRef2.Unset();
                    }
                    if (p.uiRef2.isNull)
                    {
                        var obj = UIUnlockMechanicPool.Take();
                        obj.SetActive(true);
                        p.AssignUI2(obj);
                        obj.Assign(p.mechanicDefs[1], p.order);
                        obj.transform.AssignParent(p.Pivot2);
                    }
                }
                else
                {
                    // A single placeholder uses one widget under Pivot for its first definition,
                    // with the same parent check.
                    if (p.uiRef.isSet && p.uiRef.reference.transform.parent != p.Pivot)
                    {
                        p.uiRef.Unset();
                    }
                    if (p.uiRef.isNull)
                    {
                        var obj = UIUnlockMechanicPool.Take();
                        obj.SetActive(true);
                        if (p.isAlternate)
                        {
                            p.AssignUI1(obj);
                        }
                        else
                        {
                            p.AssignUI(obj);
                        }
                        obj.Assign(p.mechanicDefs[0], p.order);
                        obj.transform.AssignParent(p.isAlternate ? p.Pivot1 : p.Pivot);
                    }
                }
            }
            else
            {
                if (p.uiRef.isSet)
                {
                    // Freeing through the PooledObject component returns the widget to its pool
                    // before the reference is cleared.
                    p.uiRef.reference.GetComponent<PooledObject>().Free();
                    p.uiRef.Unset();
                }
                if (p.uiRef2.isSet)
                {
                    p.uiRef2.reference.GetComponent<PooledObject>().Free();
                    p.uiRef2.Unset();
                }
            }
        }

        // In cheat mode, pressing P adds 100 progression points and refreshes the display.
        if (TConfig.I.CheatModeOn)
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                Game.I.PlayerProfileData.saveData.unlockProgressionCounter += 100;
                Refresh();
            }
        }
    }
}
