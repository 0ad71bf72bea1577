using UnityEngine;

public class AbstractVisualKeeper : MonoBehaviour {

#if UNITY_EDITOR
	protected void OnValidate() {
		
		LogsForPackage.Test.LogIfNameNull (gameObject);
		LogsForPackage.Test.LogIfAssetNotFound (name);
	}
#endif
}
