using UnityEngine;

/// <summary> The intro's bonus props: when the intro starts, one of them may show up, picked at random. </summary>
public class IntroBonusPropController : MonoBehaviour
{
    public GameObject[] bonusProps;
    [Range(0f, 1f)] public float showChance = 0.5f;

    public void Trigger()
    {
        foreach (var p in bonusProps) p.SetActive(false);
        if (bonusProps.Length > 0 && CRandom.I.RollCosmetic(showChance))
        {
            bonusProps[CRandom.I.IntCosmetic(bonusProps.Length)].SetActive(true);
        }
    }
}
