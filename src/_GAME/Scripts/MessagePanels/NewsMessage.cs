/*
 * Singleton news panel that reads a news table from CSV and lists its entries with the bottom row
 * first, each followed by a signature line. It also records the highest news number as seen. Row 0
 * is skipped as a header; column 0 holds an id of the form news_NNNN and column 1 the body. Both
 * methods share the cached grid, so whichever runs first decides which file is loaded.
 */
using System;
using System.Text;
using Cat;
using Cat.Localization;
using UnityEngine;

public class NewsMessage : MessagePanel
{
    private static NewsMessage _instance;

    public TextUI textUI;

    private string[,] newsGrid;

    public static NewsMessage I
    {
        get { return _instance; }
    }

    public override void Awake()
    {
        _instance = this;

        base.Awake();
    }

    public int GetLatestNewsVersion()
    {

        if (newsGrid == null)
        {
            newsGrid = CSVReader.ReadFile("Localization/dotAGE Feedback Plans - News");
        }

        int latestVersionFound = 0;

        // Keeps the largest number found, so ids news_0150 and news_0200 give 200. int.Parse
        // throws on an id that is not numeric once the prefix is removed.
        for (int i = newsGrid.GetLength(0) - 1; i >= 1; i--)
        {
            string id = newsGrid[i, 0];
            if (!id.IsNullOrEmpty())
            {
                id = id.Replace("news_", "");

                var intId = int.Parse(id);
                if (intId > latestVersionFound)
                {
                    latestVersionFound = intId;
                }
            }

        }

        return latestVersionFound;

    }

    public void OpenWith()
    {
        if (newsGrid == null)
        {
            newsGrid = CSVReader.ReadFile("news");
        }

        StringBuilder builder = new StringBuilder();

        // The last row is appended first, so rows lower in the file appear at the top.
        for (int i = newsGrid.GetLength(0) - 1; i >= 1; i--)
        {
            string id = newsGrid[i, 0];
            if (!id.IsNullOrEmpty())
            {
                // Without the China expansion, the news_0200 entry is left out.
                if (!ExpansionChecker.HasExpansion(GameExpansion.China))
                {
                    if (id == "news_0200")
                    {
                        continue;// skip it
                    }
                }


                string newsBody = newsGrid[i, 1];
                if (!newsBody.IsNullOrEmpty())
                {
                    builder.AppendLine($"{newsBody}\n           --- Robin\n\n");
                }
            }

        }


        textUI.Text = $"{builder}";

        // News up to the latest number is marked as seen before the panel opens.
        Game.I.PlayerProfileData.saveData.latestAutoNewsSeen = GetLatestNewsVersion();
        OpenMenu();

    }

}
