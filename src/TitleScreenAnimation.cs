/*
 * Bobs a UI element above its start anchored position forever, snapping each frame's position
 * through ViewGrid.Align.
 */
using System.Collections;
using UnityEngine;

public class TitleScreenAnimation : MonoBehaviour
{
    private Vector3 startPos;
    private RectTransform rectTr;
    
    void Start()
    {
        rectTr = GetComponent<RectTransform>();
        startPos = rectTr.anchoredPosition;
        StartCoroutine("AnimateCoroutine");
    }

    IEnumerator AnimateCoroutine()
    {
        float t = 0;
        Vector3 newPos = startPos;
        float speed = 0.5f;
        float magnitude = 0.5f;

        while (true)
        {
            t += Time.deltaTime;

            // The absolute sine only rises and returns: with speed 0.5 it repeats about every 6.3
            // s and peaks 0.5 units up.
            newPos = startPos +
                     new Vector3(0, Mathf.Abs(Mathf.Sin(t * speed) * magnitude), 0);

            rectTr.anchoredPosition = ViewGrid.Align(newPos, true);
            
            yield return null;
        }
    }
}
