using System.IO;
using UnityEngine;
using Xunit;

public class DesignDataTests
{
    [Fact]
    public void CSVReader_ReadsADesignSheetFromResources()
    {
        string root = Path.Combine(Path.GetTempPath(), "tribecode-csv-" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(root, "DesignData"));
        File.WriteAllText(Path.Combine(root, "DesignData", "Buildings.csv"), "NAME,COST,NOTE\n\"Hut, big\",3,\nFarm,5,\"food, grain\"");
        AssetRegistry.RootFolder = root;
        try
        {
            string[,] grid = Cat.CSVReader.ReadFile("DesignData/Buildings");

            Assert.Equal("Hut, big", grid[1, 0]);
            Assert.Equal("3", grid[1, 1]);
            Assert.Equal("Farm", grid[2, 0]);
            Assert.Equal("food, grain", grid[2, 2]);
            Assert.Null(Cat.CSVReader.ReadFile("DesignData/Missing"));
        }
        finally
        {
            AssetRegistry.RootFolder = null;
            Directory.Delete(root, true);
        }
    }
}
