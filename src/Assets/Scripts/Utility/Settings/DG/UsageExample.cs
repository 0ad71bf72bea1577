using System;
using System.IO;
using UnityEngine;

namespace DG
{
    /// <summary>
    /// Sends bug reports (title, description) to a list of the team's board; here the board is a folder of
    /// the persistent data path: reports/[list]/[time].txt
    /// </summary>
    public class UsageExample : Util.Singleton<UsageExample>
    {
        public void SendReport(string title, string description, string listName)
        {
            string folder = Path.Combine(Application.persistentDataPath, "reports", listName);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".txt");
            File.WriteAllText(file, title + "\n\n" + description + "\n");
            Debug.Log("Report sent to " + file);
        }
    }
}
