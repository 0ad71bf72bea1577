/*
 * Builds a pool of Size hidden clones of a prefab the first time an item is requested, and hands
 * them out by index. Items yields nothing until GetItem has run, and valid indexes run from 0 to
 * Size minus 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIList : MonoBehaviour
{
    public int Size = 3;
    MonoBehaviour[] items;

    public MonoBehaviour prefab;
    public IEnumerable<MonoBehaviour> Items()
    {
        if (items == null) yield break;
        foreach (var item in items)
        {
            yield return item;
        }
    }
    private void Init()
    {
        // Builds only once; later calls reuse the pool.
        if (items.HasElements())
            return;
        items = new MonoBehaviour[Size];
        for (int i = 0; i < Size; i++)
        {
            var instance = prefab.Clone();
            items[i] = instance;
            instance.SetActive(false);
        }
        prefab.SetActive(false);

    }
    public MonoBehaviour GetItem(int index)
    {
        Init();
        return items[index];
    }
}
