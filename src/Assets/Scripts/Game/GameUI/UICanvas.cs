using UnityEngine;

//Used to automatically assign camera and parent for UI canvasses
public class UICanvas : MonoBehaviour
{
    //Called on LoadingState PostLoadScene
    public void PostLoadScene()
    {
        GetComponent<Canvas>().worldCamera = CameraUnzooming.I.GetComponent<Camera>();
        TransformUtils.AssignParent(transform, UICanvasesMain.I.transform.parent);
    }
}
