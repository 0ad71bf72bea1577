/*
 * Shown only when the version reaches MinVersion and the expansion is owned.
 */
using UnityEngine;

public class ShowOnVersion : MonoBehaviour
{
    public int MinVersion;

    public void OnEnable()
    {
        bool show = VersionChecker.UNIQUE_VERSION >= MinVersion && ExpansionChecker.HasExpansion(GameExpansion.China);
        this.SetActive(show);
    }
}
