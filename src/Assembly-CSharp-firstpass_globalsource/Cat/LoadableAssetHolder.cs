using System.Collections.Generic;
using UnityEngine;

// Assets of one kind gathered in one asset under Resources/DefHolders, for DataLoader.LoadFromAssetBundles
public class LoadableAssetHolder<T> : ScriptableObject where T : Object
{
    public List<T> List = new List<T>();
}
