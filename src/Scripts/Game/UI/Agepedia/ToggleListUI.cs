using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A row of toggles showing a value out of a maximum (the rarity of an event: 3 of 5 on).
public class ToggleListUI : MonoBehaviour
{
    private List<Toggle> toggles;

    public void SetValue(int value, int max)
    {
        if (toggles == null) toggles = new List<Toggle>(GetComponentsInChildren<Toggle>(true));
        while (toggles.Count > 0 && toggles.Count < max) toggles.Add(Instantiate(toggles[0], toggles[0].transform.parent));
        for (int i = 0; i < toggles.Count; i++)
        {
            toggles[i].SetActive(i < max);
            toggles[i].isOn = i < value;
        }
    }
}
