using System;
using UnityEngine;
using System.Collections.Generic;

// Brute force attempt to block any piracy.
public class SiteLock : MonoBehaviour
{
    public GameObject appearGo;

    private void Awake()
    {
        if (!Config.PIRATING_CHECK)
        {
            return;
        }

        List<string> allowedAbsoluteUrls = new List<string>();
        allowedAbsoluteUrls.Add("http://gamejolt.com");
        allowedAbsoluteUrls.Add("http://gamejolt.net/");
        allowedAbsoluteUrls.Add("http://d.gjcdn.net/");
        allowedAbsoluteUrls.Add("http://www.developer-site.example/");
        allowedAbsoluteUrls.Add("*.gamejolt.*");
        allowedAbsoluteUrls.Add("http://itch.zone/*");
        allowedAbsoluteUrls.Add("*itch.zone*");

        if (this.IsPiratedWebPlayer(allowedAbsoluteUrls))
        {
            appearGo.gameObject.SetActiveFast(true);
        }
        else
        {
            appearGo.gameObject.SetActiveFast(false);
        }
    }

    /// <summary>
    /// Piracy check for web players. Currently never reports piracy.
    /// </summary>
    /// <param name="allowedAbsoluteUrls">List of wildcard URLs</param>
    /// <returns>Always false</returns>
    public bool IsPiratedWebPlayer(IList<string> allowedAbsoluteUrls)
    {
        return false;
    }

    // Converts a wildcard to a regular expression
    // Wildcard e.g.: http://www.example.com/*
    public static string WildcardToRegex(string pattern)
    {
        return "^" + System.Text.RegularExpressions.Regex.Escape(pattern).
        Replace(@"\*", ".*").
        Replace(@"\?", ".") + "$";
    }
}
