/*
 * Waits 0.1 s after Start, then gives each child SineMoveUI a phase 20 above the previous one in
 * hierarchy order (0, 20, 40…) and initialises it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedScalesMainMenu : MonoBehaviour
{
    private void Start()
    {
        Invoke("InitSineMoves", 0.1f);
    }

    private void InitSineMoves()
    {
        var moves = GetComponentsInChildren<SineMoveUI>();

        int curIdx = 0;
        foreach (var move in moves)
        {
            move.phase = 20 * curIdx;
            move.Init();
            curIdx++;
        }
    }

    private void RemoveGroup()
    {
        GetComponent<HorizontalLayoutGroup>().enabled = false;
    }
}
