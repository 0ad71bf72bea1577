using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

///<summary>Attempts to accurately size a Rect Transform'd object & it's children without incorporating RectTransform changes that are caused by the object's current size.</summary>
[ExecuteInEditMode] //Runs constantly in-engine to make it quicker to edit prefabs at the cost of slightly slower editor on big hierachies.
public class ActualContentFitter : MonoBehaviour
{
    ///<summary>Debug info to confirm what ContentFitter is doing.</summary>
    public bool verbose;

    ///<summary>Trigger Trigger() on Component activation? Good to avoid having 0 sizings on Enable.</summary>
    public bool triggerOnEnable;

    public static bool SKIP_ACTUAL_FITTER_UPDATE = true;

    public bool ignoreSlowLayoutRebuild;

    ///<summary>Match the container's height to its children elements?</summary>
    public bool matchHeight;

    ///<summary>Match the container's width to its children elements?</summary>
    public bool matchWidth;

    ///<summary>Height added to the container.</summary>
    public float paddingHeight;

    ///<summary>Width added to the container.</summary>
    public float paddingWidth;

    public List<RectTransform> forcedOtherUIs = new List<RectTransform>();
    public List<TextUI> forcedTextUIS = new List<TextUI>();
    List<TextUI> foundTextUIs = new List<TextUI>();

    ///<summary>The RectTransform component, cached for a little bit of speed.</summary>
    private RectTransform rectTr;

    ///<summary>Used to prevent AddComponent from running before Awake's GetComponents have occured. AddComponent() runs OnValidate before Awake, causing an error.</summary>
    private bool awoken;

    public bool useForcedTextUIs;

    private float totHeight;
    private float totWidth;

    private void Awake()
    {
        if (!awoken)
        {
            awoken = true;
            rectTr = GetComponent<RectTransform>();
        }

        if (triggerOnEnable)
        {
            Trigger();
        }
    }

    public void Trigger()
    {
        if (!awoken)
        {
            awoken = true;
            rectTr = GetComponent<RectTransform>();
        }

        totHeight = 0;
        totWidth = 0;

        if (useForcedTextUIs)
        {
            foreach (var child in forcedOtherUIs)
            {
                if (!ignoreSlowLayoutRebuild)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(child);

                var rect = child.rect;
                var h = rect.height;
                var w = rect.width;

                totHeight += h;
                totWidth += w;
            }

            foreach (var child in forcedTextUIS)
            {
                var rectT = child.transform as RectTransform;

                if (!ignoreSlowLayoutRebuild)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectT);

                var w = child.textUI.preferredWidth;
                var h = child.textUI.preferredHeight;

                totHeight += h;
                totWidth += w;
            }
        }
        else
        {
            foundTextUIs.Clear();

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);

                //we ignore a child if it's inactive
                if (!child.gameObject.activeSelf) continue;

                var rectT = child as RectTransform;

                if (!ignoreSlowLayoutRebuild)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectT);

                var rect = rectT.rect;
                var h = rect.height;
                var w = rect.width;

                if (rectT.TryGetComponent(out TextUI textUI))
                {
                    foundTextUIs.Add(textUI);

                    w = textUI.textUI.preferredWidth;
                    h = textUI.textUI.preferredHeight;
                }

                totHeight += h;
                totWidth += w;
            }
        }

        if (matchHeight)
            rectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totHeight + paddingHeight);
        if (matchWidth)
            rectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totWidth + paddingWidth);

        if (verbose)
            Debug.Log($"FITTING W {totWidth} H {totHeight} nChildren {transform.childCount}");

        //Once we've set all of the sizes, finally Rebuild the container so that the Layout Group that uses this object for calculations has the correct size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTr);
    }

    private void OnEnable()
    {
        if (!triggerOnEnable) return;

        Trigger();
    }

    private void Update()
    {
        if (SKIP_ACTUAL_FITTER_UPDATE) return;

        float w = 0f;
        float h = 0f;
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);

            //we ignore a child if it's inactive
            if (!child.gameObject.activeSelf) continue;

            var rectT = child as RectTransform;
            var rect = rectT.rect;
            var currH = rect.height;
            var currW = rect.width;

            if (rectT.TryGetComponent(out TextUI textUI))
            {
                currW = textUI.textUI.preferredWidth;
                currH = textUI.textUI.preferredHeight;
            }

            w += currW;
            h += currH;
        }

        if (Mathf.Abs(w - totWidth) > .01f || Mathf.Abs(h - totHeight) > .01f)
            Trigger();
    }
}
