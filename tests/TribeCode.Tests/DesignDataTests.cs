using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DesignDataTests
{
    // The jobs' and the resources' design sheets imported at the title, as the editor's menu runs them: the next new game's
    // carpentry trains its carpenter as the sheet says (a wood and two turns), not as the shipped definition does (one
    // turn, nothing spent), and the balance's print gives wood the sheet's action value (2, not the default 1).
    [Fact]
    public void TheJobsAndResourcesImport_ChangesTheCarpentersTrainingAndWoodsActionValue_InTheNextNewGame()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session, "call CSVAssetInterpreter.ReadJobs", "call CSVAssetInterpreter.ReadResources", "wait 1");
        ContinueTests.Choose(session, "Crafts", "Carpentry");
        string carpentry = ContinueTests.NearestCellShowing(session, "PoolResource_Wood/modThisTurnCost/textUI: -3", click: true);
        ContinueTests.PassTurn(session);
        Assert.Contains("PoolResource_Wood/modThisTurnCost/textUI: -1", ContinueTests.SideAction(session, carpentry, "trainprofession"));
        Assert.Contains("Game/ActionsUi/busyPipsUI/textUI: 1", ContinueTests.PassTurn(session));
        Assert.Contains("Game/ActionsUi/busyPipsUI/textUI: 0", ContinueTests.PassTurn(session));
        session.Send("call BalanceHelper.PrintActionValues_Resource", "wait 1");
        Assert.Contains("\nWood: 2", session.Log());
    }

    [Fact]
    public void CSVReader_ReadsADesignSheetFromResources()
    {
        string root = Path.Combine(Path.GetTempPath(), "tribecode-csv-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(root, "DesignData"));
        File.WriteAllText(Path.Combine(root, "DesignData", "Buildings.csv"), "NAME,COST,NOTE\n\"Hut, big\",3,\nFarm,5,\"food, grain\"\n\"The \"\"Old\"\" Mill\",2,");
        AssetRegistry.RootFolder = root;
        try
        {
            string[,] grid = Cat.CSVReader.ReadFile("DesignData/Buildings");

            Assert.Equal("Hut, big", grid[1, 0]);
            Assert.Equal("3", grid[1, 1]);
            Assert.Equal("Farm", grid[2, 0]);
            Assert.Equal("food, grain", grid[2, 2]);
            // a doubled quote in a quoted cell is a quote; the grid is as wide as the sheet
            Assert.Equal("The \"Old\" Mill", grid[3, 0]);
            Assert.Equal(3, grid.GetLength(1));
            Assert.Null(Cat.CSVReader.ReadFile("DesignData/Missing"));
        }
        finally
        {
            AssetRegistry.RootFolder = null;
            Directory.Delete(root, true);
        }
    }
}
