/*
 * Extension helpers for Unity transforms: set one axis of the world position, local position or
 * local scale, mirror the local x, parent with a reset, and list the children. Each setter reads
 * the whole vector, changes one component and writes it back. This is needed because position,
 * localPosition and localScale return copies of a struct, which cannot be changed in place.
 */
using UnityEngine;

public static class TransformUtils
{
    public static T As<T>(this Component t) where T : Component
        => t as T;

    public static void SetX(this Transform t, float v)
    {
        Vector3 v3 = t.position;
        v3.x = v;
        t.position = v3;
    }
    public static void SetY(this Transform t, float v)
    {
        Vector3 v3 = t.position;
        v3.y = v;
        t.position = v3;
    }
    public static void SetZ(this Transform t, float v)
    {
        Vector3 v3 = t.position;
        v3.z = v;
        t.position = v3;
    }
    public static void SetScaleX(this Transform t, float v)
    {
        var v3 = t.localScale;
        v3.x = v;
        t.localScale = v3;
    }

    public static void FlipLocalX(this Transform t)
    {
        var v3 = t.localPosition;
        // Mirrors the position across the parent's origin. For example, local x 2 becomes -2, and
        // a second call restores it.
        v3.x *= -1f;
        t.localPosition = v3;
    }
    
    public static void FlipScaleX(this Transform t)
    {
        var v3 = t.localScale;
        v3.x *= -1f;
        t.localScale = v3;
    }

    public static void SetLocalX(this Transform t, float v)
    {
        Vector3 v3 = t.localPosition;
        v3.x = v;
        t.localPosition = v3;
    }

    public static void SetLocalZ(this Transform t, float v)
    {
        Vector3 v3 = t.localPosition;
        v3.z = v;
        t.localPosition = v3;
    }

    public static void AssignParent(this Transform t, Transform parentTr)
    {
        // After parenting, the local scale and position are reset so the child sits at the
        // parent's origin at scale 1. The rotation is left as it is.
        t.SetParent(parentTr);

        Transform tr = t.transform;
        tr.localScale = Vector3.one;
        tr.localPosition = Vector3.zero;
    }

    public static Transform[] Children(this Transform t)
    {
        Transform[] children = new Transform[t.childCount];
        int i = 0;
        // Children come in sibling order, one array slot for each.
        foreach (Transform child in t)
            children[i++] = child;
        return children;
    }

    public static T[] Children<T>(this Transform t) where T : Component
    {
        T[] children = new T[t.childCount];
        int i = 0;
        foreach (Transform child in t)
            children[i++] = child.GetComponent<T>();
        return children;
    }
}
