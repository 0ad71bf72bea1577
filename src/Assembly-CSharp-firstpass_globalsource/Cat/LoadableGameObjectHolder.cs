using UnityEngine;

// Prefabs with the IDs of their definitions, in the same order (the event logics of the event definitions)
public class LoadableGameObjectHolder : ScriptableObject
{
    public int[] IDs = new int[0];
    public GameObject[] List = new GameObject[0];
}
