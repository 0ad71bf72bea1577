/*
 * Gives front-cover panels a shared singleton layer, and each panel moves itself under it in
 * PostLoadScene.
 */
using UnityEngine;

public class FrontCoverLayer : MonoSingleton<FrontCoverLayer> {
}

public class FrontCoverUIPanel : MonoBehaviour {

    public void PostLoadScene() {
        TransformUtils.AssignParent(transform, FrontCoverLayer.I.transform);
    }
}
