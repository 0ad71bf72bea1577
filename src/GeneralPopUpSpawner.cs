using UnityEngine;

// Holds the general pop-ups spawned over the game (they are its children); clearing the game removes them.
public class GeneralPopUpSpawner : MonoBehaviour, IClearable
{
    public void Clear()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}
