/*
 * Builds a table of unlock statistics, with one row for each unlockable definition type and one
 * column for each counting rule, and recounts whenever the panel opens. Start hooks the panel's
 * open event, builds the columns and then the rows, and binds the reset button; after the player
 * confirms, that button clears the profile and recounts. Rows are cloned from the row prefab only
 * after the columns have added their cells to it. Locked types show question marks instead of
 * their name and counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cat.Localization;

public class UnlocksRecapMenu : MonoSingleton<UnlocksRecapMenu>
{
    public ActionButton resetUnlocksButton;

    public MessagePanel messagePanel;

    public ValuedIconUI completionTotalUI;
    public ValuedIconUI pointsToNextMemory;

    public GameObject[] Tables;
    public ValuedIconUI headerCellPrefab;
    public ValuedIconUI rowCellPrefab;
    public TableRowUI rowPrefab;
    public TableRowUI titleRowPrefab;

    void Start()
    {
        messagePanel = GetComponent<MessagePanel>();
        messagePanel.onOpen += HandlePanelOpen;
        Initialise();
        resetUnlocksButton.action = ResetUnlocksAction;

        UpdateValues();
    }

    void HandlePanelOpen()
    {
        UpdateValues();
    }

    Dictionary<GameDefSelection, TableRowUI> rowsTable = new Dictionary<GameDefSelection, TableRowUI>();
    /// <summary>
    /// Maps a cell index to the predicate counted in that column. The indices match the order in
    /// which CreateColumn added cells to the row prefab.
    /// </summary>
    Dictionary<int, Func<GameElementDefinition, bool>> columnFunctions = new Dictionary<int, Func<GameElementDefinition, bool>>();

    public void Initialise()
    {
        CreateColumn(SpritesHandler.Instance.GetGeneralIcon("unlock"), "ui_encountered_total", x => x.CountAsEncountered());
        CreateColumn(SpritesHandler.Instance.GetGeneralIcon("graphs"), "ui_totals_total",x => x.CountAsVisible());

        // The header and cell templates are destroyed once both columns exist, so columns can only
        // be created before this point.
        Destroy(headerCellPrefab.gameObject);
        Destroy(rowCellPrefab.gameObject);

        foreach (var table in Tables)
        {
            titleRowPrefab.Clone().transform.AssignParent(table.transform);
        }

        titleRowPrefab.SetActive(false);

        //up to 2 row tables
        int ROW_WIDTH = Game.I.unlocksHandler.EnumerateUnlockableDefTypes().Count();
        int r = 0;
        foreach (var x in Game.I.unlocksHandler.EnumerateUnlockableDefTypes())
        {
            var row = rowPrefab.Clone();
            int tableIndex = r / (ROW_WIDTH / 2);
            if (tableIndex >= 2)
            {
                tableIndex = 1;
            }
            row.transform.SetParent(Tables[tableIndex].transform);
            rowsTable[x] = row;
            r++;
        }

        rowPrefab.gameObject.SetActive(false);
        UIUtils.RefreshLayout(GetComponent<RectTransform>());

        foreach (var x in Game.I.unlocksHandler.EnumerateUnlockableDefTypes())
        {
            var def = x;
            var ui = rowsTable[def].headerUI.GetComponent<ValuedIconUI>();
            ui.name = def.DefType.ToString();
            // Locked types show a lock icon and ??? instead of their own icon and name.
            if (def.IsLocked)
            {
                ui.SetIcon(Game.I.spritesHandler.GetGeneralIcon("lock"));
                ui.SetText("???");
            }
            else
            {
                rowsTable[def].headerUI.GetComponent<ValuedIconUI>().Assign(def.DefType);
            }
        }
    }

    void CreateColumn(Sprite icon, string tooltipKey, Func<GameElementDefinition, bool> function)
    {
        // The new column's index is the prefab's cell count before adding, so the first column is
        // 0 and the second is 1, matching the keys in columnFunctions.
        int columnIndex = rowPrefab.cells.Count;

        var header = headerCellPrefab.Clone();
        header.SetIcon(icon);
        header.SetText(tooltipKey.Localize());
        header.autoTooltipKey = tooltipKey;

        columnFunctions[columnIndex] = function;

        var cell = rowCellPrefab.Clone();
        cell.gameObject.SetActive(true);
        cell.SetNumber(0);
        cell.autoTooltipKey = tooltipKey;
        rowPrefab.cells.Add(cell.gameObject);
    }

    void ResetUnlocksAction()
    {
        // CommitResetUnlocks runs only if the question is accepted; the decline callback is null.
        Game.I.confirmationMessage.PoseQuestion(
            "question_reset_unlocks".Localize(),
            () => CommitResetUnlocks(),
            null
        );
    }

    void CommitResetUnlocks()
    {
        Game.I.PlayerProfileData.ClearProfile();
        UpdateValues();
    }

    /// <summary>
    /// Refreshes the completion and memory totals. Then, for each row, counts all definitions of
    /// its type that satisfy each column's predicate; locked types show ? in every cell.
    /// </summary>
    void UpdateValues()
    {
        Game.I.unlocksHandler.AssignEncounteredPercentage(completionTotalUI);
        Game.I.unlocksHandler.AssignMemoriesFactor(pointsToNextMemory);

        foreach (var defType in Game.I.unlocksHandler.EnumerateUnlockableDefTypes())
        {
            var tableRow = rowsTable[defType];
            var allDefs = DefinitionsHelper.GetAllGameDefinitions(defType, false, true);

            for (int i = 0; i < tableRow.cells.Count; i++)
            {
                var c = allDefs.Count(columnFunctions[i]);
                var ui = tableRow.cells[i].GetComponent<ValuedIconUI>();
                if (defType.IsLocked)
                {
                    ui.SetText("?");
                }
                else
                {
                    ui.SetNumber(c);
                }
            }
        }
    }
}
