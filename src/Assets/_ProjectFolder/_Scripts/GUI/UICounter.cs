/*
 * Shows the first n children of a container and hides the rest, as a simple pip counter.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICounter : MonoBehaviour
{
    public Transform containerTr;
    private List<GameObject> items = new List<GameObject>();

    public void SetNumber(int n)
    {
        // Children are cached on the first call. If the container has no children yet, it is
        // scanned again on every call.
        if (items.Count == 0)
            foreach (Transform tr in containerTr)
                items.Add(tr.gameObject);

        // Passing an n larger than the number of children throws an index error. Zero or a
        // negative n hides every child. For example, with 5 children and n = 3, children 0 to 2
        // are shown and 3 to 4 hidden.
        for (int i = 0; i < n; ++i)
            items[i].SetActiveFast(true);

        for (int i = n; i < items.Count; ++i)
            items[i].SetActiveFast(false);
    }
}
