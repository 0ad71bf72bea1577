using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Make sure to either assignToTr or show every object in the list, and finish on a final object with 
/// a different visual appearance.
/// </summary>
public class UIDottedLine : GameUIElement
{
    public enum LineType
    {
        Direct,
        VerticalRect,
        Elbow
    }
    
    public FloatingUIElement dotUIPrefab;

    public int ratio = 12;
    
    List<FloatingUIElement> dots = new List<FloatingUIElement>();
    List<Vector2> points = new List<Vector2>();
    Coroutine lineCO;

    public RectTransform testTr1, testTr2;

    public LineType lineType = LineType.Direct;
    public int xOffset = 0;

    public void OnEnable()
    {
        if (testTr1 != null && testTr2 != null)
            CreateLine(testTr1, testTr2, Color.white);
    }

    /// <summary>
    /// Using coroutine because we want to reconstruct depending on time, and also we might want to wait
    /// for the toTr to know its anchoredPosition
    /// </summary>
    /// <param name="fromTr"></param>
    /// <param name="toTr"></param>
    /// <param name="color"></param>
    /// <param name="dotSprite"></param>
    /// <param name="animated"></param>
    public void CreateLine(RectTransform fromTr, RectTransform toTr, Color color, Sprite dotSprite = null, bool animated = false)
    {
        for (int i = 0; i < dots.Count; i++)
        {
            dots[i].GetComponent<PooledObject>().Free(false);
        }
        dots.Clear();
        if (lineCO != null) StopCoroutine(lineCO);
        lineCO = StartCoroutine(StartLineCO(fromTr, toTr, color, dotSprite, animated));
    }
    IEnumerator StartLineCO(RectTransform fromTr, RectTransform toTr, Color color, Sprite dotSprite = null, bool animated = false)
    {
        if (dotSprite.IsNull())
            dotSprite = SpritesHandler.Instance.dotSprite;

        float tAnim = 0;
        int nPerSecond = 30;

        while (true)
        {
            int n = 0;
            tAnim += Time.deltaTime * nPerSecond;

            #region Get points
            points.Clear();
            points.Add(fromTr.anchoredPosition);
            if (lineType == LineType.VerticalRect)
            {
                points.Add(fromTr.anchoredPosition + Vector2.right * xOffset);
                points.Add(toTr.anchoredPosition + Vector2.right * xOffset);
            }
            else if (lineType == LineType.Elbow)
            {
                float yOffset = toTr.anchoredPosition.x - fromTr.anchoredPosition.x;
                points.Add(fromTr.anchoredPosition + new Vector2(yOffset, Mathf.Abs(yOffset)));
            }
            points.Add(toTr.anchoredPosition);
            #endregion

            #region Get Dots
            for (int j = 0; j < points.Count - 1; j++)
            {
                Vector2 p1 = points[j];
                Vector2 p2 = points[j + 1];
                Vector2 dir = (p1 - p2);
                float mag = dir.magnitude;

                for (int i = 0; i < Cat.Math.Round(mag / ratio); i++)
                {
                    //Get dot
                    if(n >= dots.Count)
                    {
                        //Create new dot
                        FloatingUIElement ui = Game.Ready ? 
                                       Game.I.gameElementsInfosController.CreateNewDotUI() 
                                       : dotUIPrefab.Clone();
                        ui.transform.AssignParent(this.transform);
                        dots.Add(ui);

                        Image im = ui.GetComponent<Image>();
                        im.AssignSprite(dotSprite);
                        im.color = color;
                        im.type = Image.Type.Simple;
                    }

                    //Now, get the position for this index and set the position
                    //Let's do a lerp from p1 to p2 by small steps
                    Vector2 pos = p1 + (p2 - p1).normalized * ratio * i;
                    dots[n].GetComponent<RectTransform>().anchoredPosition = pos;
                    dots[n].Show();
                    if (animated && (n > tAnim)) 
                    {
                        dots[n].Hide();
                    }

                    n++;
                }
            }
            #endregion

            //Hide the rest after the frame:
            for (int i = n; i < dots.Count; i++)
            {
                dots[i].Hide();
            }

            yield return null;
        }

    }
}
