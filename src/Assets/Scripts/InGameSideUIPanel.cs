/*
 * Moves this panel under the in-game sides UI layer's transform when PostLoadScene is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameSidesUIPanel : MonoBehaviour
{
    public void PostLoadScene()
    {
        TransformUtils.AssignParent(transform, InGameSidesUILayer.I.transform);
    }
}
