using UnityEngine;

// An item of a RecyclingListView: a copy of the list's child prefab, showing the row it is placed at.
public class RecyclingListViewItem : MonoBehaviour
{
    public int CurrentRow { get; set; } = -1;
}
