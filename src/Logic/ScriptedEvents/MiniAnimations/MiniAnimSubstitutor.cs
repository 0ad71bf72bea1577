using UnityEngine;

/// <summary>
///     Instantiates a substitute prefab under this object, then
///     lets the child substitutors do the same.
/// </summary>
public class MiniAnimSubstitutor : MonoBehaviour
{
    /// <summary>
    ///     Thing to substitute.
    /// </summary>
    public GameObject sobstitutedPrefab;

    private bool substituted;

    private void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;

        if (sobstitutedPrefab != null) name = "Sub_" + sobstitutedPrefab.name;
    }

    public void Substitute()
    {
        if (substituted)
            return;

        Instantiate(sobstitutedPrefab).transform.SetParent(transform);

        substituted = true;

        var subAnims = GetComponentsInChildren<MiniAnimSubstitutor>();

        foreach (var subAnim in subAnims)
        {
            if (subAnim == this) continue;

            subAnim.Substitute();
        }
    }
}
