using UnityEngine;

public class ShowOnVersion : MonoBehaviour
{
    public int MinVersion;

    public void OnEnable()
    {
        bool show = MinVersion >= VersionChecker.UNIQUE_VERSION && ExpansionChecker.HasExpansion(GameExpansion.China);
        this.SetActive(show);
    }
}
