using UnityEngine;

// The scene's holder of the configuration assets: RefreshValues makes them the ones the game reads
public class ConfigRuntimeContainer : MonoBehaviour
{
    public OConfig optionsConfig;

    public void RefreshValues()
    {
        GConfig.Define();
        if (optionsConfig != null) OConfig.SetInstance(optionsConfig);
        else OConfig.PrepareInstance();
    }
}
