/*
 * Logs twelve picks from a random pool set up with CRandom.I and three string categories, added
 * with the numbers 1, 2 and 3.
 */
using UnityEngine;

public class TestRandomPool : MonoBehaviour
{
    void Start()
    {
        RandomPool<string> rp = new RandomPool<string>();
        rp.Initialise(CRandom.I);

        rp.AddCategory("test 1", 1);
        rp.AddCategory("test 2", 2);
        rp.AddCategory("test 3", 3);

        for (int i = 0; i < 12; i++)
            Debug.Log(rp.PickNext());
    }
}
