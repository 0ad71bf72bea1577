using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A bar of repeated icons showing a value (one icon per point, e.g. the threat of a prediction).
public class IconsBarUI : MonoBehaviour
{
    public Image iconPrefab;

    private List<Image> icons;

    public void SetValue(int value)
    {
        if (icons == null)
        {
            icons = new List<Image>(GetComponentsInChildren<Image>(true));
            icons.Remove(GetComponent<Image>());
        }
        Image model = iconPrefab != null ? iconPrefab : icons.Count > 0 ? icons[0] : null;
        while (model != null && icons.Count < value) icons.Add(Instantiate(model, transform));
        for (int i = 0; i < icons.Count; i++) icons[i].SetActive(i < value);
    }
}
