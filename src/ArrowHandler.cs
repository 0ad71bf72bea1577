/*
 * Builds arrows from prefabs as children of this object, keeps them in a list, and destroys them
 * on Clear or RemoveArrow. Each dynamic arrow gets one head, six line pieces and six joint pieces,
 * all created at the origin. Positioning is left to Arrow.Redraw, which the arrow's follow
 * coroutine calls after the offsets and routing fields have been copied onto it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArrowsHandler : MonoBehaviour, IClearable
{
    public Arrow arrowPrefab = null;

    public GameObject pointPrefab = null;
    public GameObject linePrefab = null;
    public GameObject jointPrefab = null;

    /// <summary>
    /// Line thickness in UI units, used by Arrow.Redraw for the thin axis of every segment.
    /// </summary>
    public static int LINE_SIZE = 4;

    public List<Arrow> arrows = null;

    void Awake()
    {
        // The list is created here, so Clear, CreateDynamicArrowFromTo and RemoveArrow must not
        // run before Awake.
        arrows = new List<Arrow>();
    }

    public void Clear()
    {
        ClearAllArrows();
    }

    void ClearAllArrows()
    {
        foreach (var a in arrows)
        {
            Destroy(a.gameObject);
        }
        arrows.Clear();
    }

    public Arrow CreateDynamicArrowFromTo(Transform fromTr, Transform toTr,
                                int offset_value = 0,
                                bool offset_horizontal = true,
                                float fromOffset = 0f,
                                float toOffset = 0f,
                                Vector3 fromVecOffset = default,
                                Vector3 toVecOffset = default,
                                Vector3[] customPivots = null,
                                bool switchOffset = false,
                                bool keepUpdating = true,
                                float distOffset = 0)
    {
        // The head is created before the lines and joints, so as an earlier sibling it is drawn
        // beneath them.
        Arrow arrow = CreateArrowObject();
        arrow.name = "Arrow_Dynamic";
        CreateArrowPoint(Vector3.zero, Vector3.zero, Color.white, arrow, 0f);
        for (int i = 0; i < arrow.arrowLines.Length; i++)
            CreateLine(Vector3.zero, Vector3.zero, 1, 1, Color.white, arrow, i);
        for (int i = 0; i < arrow.arrowJoints.Length; i++)
            CreateJoint(Vector3.zero, Vector3.zero, Color.white, arrow, i);

        // The scalar fromOffset is pushed toward the target along x: right when the target's world
        // x is greater, left otherwise, including equal x. The scalar toOffset always starts to
        // the left and is mirrored by the arrow when the source is to its right.
        Vector3 leftRight = Vector3.left;
        if (((toTr.transform.position- fromTr.transform.position).x) > 0) // Invert offsets if arrow inverted
            leftRight = Vector3.right;

        arrow.fromOffset = leftRight * fromOffset + fromVecOffset;
        arrow.toOffset = Vector3.left * toOffset + toVecOffset;
        arrow.offset_value = offset_value;
        arrow.offset_horizontal = offset_horizontal;
        arrow.customPivots = customPivots;
        arrow.finalDistOffset = distOffset;

        // Every routing field must be set before this call, because the first redraw runs inside
        // it.
        arrow.StartFollowing(fromTr, toTr, switchOffset, keepUpdating);
        arrows.Add(arrow);

        return arrow;
    }

    public void RemoveArrow(Arrow arrow)
    {
        arrows.Remove(arrow);
        Destroy(arrow.gameObject);
        Destroy(arrow);
    }

    Arrow CreateArrowObject()
    {
        var go = Instantiate(arrowPrefab.gameObject);
        // Passing false keeps the prefab's local values instead of its world position; the root is
        // then sized to a 300 by 300 rect.
        go.transform.SetParent(transform, false);
        go.transform.localScale = Vector3.one;
        go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 300);
        go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 300);
        var arrow = go.GetComponent<Arrow>();
        // These pool sizes cap a route at six segments, and so at most five custom pivots.
        int nLines = 6;
        int nJoints = 6;
        arrow.arrowLines = new RectTransform[nLines];
        arrow.arrowJoints = new RectTransform[nJoints];

        return arrow;
    }

    void CreateArrowPoint(Vector3 pos, Vector3 offset_x, Color col, Arrow arrow, float rotation)
    {
        var go = Instantiate(pointPrefab);
        // This SetParent keeps the world position, so the scale is reset to one after parenting.
        go.transform.SetParent(arrow.transform);
        go.transform.localScale = Vector3.one;
        go.GetComponent<Image>().ForceNativeSize();

        pos += offset_x;

        go.GetComponent<RectTransform>().anchoredPosition = pos;
        go.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, rotation);
        go.GetComponent<Image>().color = col;
        arrow.arrowPoint = go.GetComponent<RectTransform>();
        arrow._arrowPointImage = go.GetComponent<Image>();
    }

    void CreateLine(Vector3 pos, Vector3 offset, float size_x, float size_y, Color col, Arrow arrow, int index = 0)
    {
        var line = Instantiate(linePrefab);
        line.transform.SetParent(arrow.transform);
        line.transform.localScale = Vector3.one;
        line.GetComponent<Image>().ForceNativeSize();

        pos += offset;

        line.GetComponent<RectTransform>().anchoredPosition = pos;
        // Lines start as 1 by 1 rects; Redraw gives them their real size.
        line.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size_x);
        line.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size_y);
        line.GetComponent<Image>().color = col;

        arrow.arrowLines[index] = line.GetComponent<RectTransform>();
    }

    void CreateJoint(Vector3 pos, Vector3 offset, Color col, Arrow arrow, int index = 0)
    {
        var joint = Instantiate(jointPrefab);
        joint.transform.SetParent(arrow.transform);
        joint.transform.localScale = Vector3.one;
        joint.GetComponent<Image>().ForceNativeSize();

        pos += offset;

        joint.GetComponent<RectTransform>().anchoredPosition = pos;
        joint.GetComponent<Image>().color = col;

        arrow.arrowJoints[index] = joint.GetComponent<RectTransform>();
    }
}
