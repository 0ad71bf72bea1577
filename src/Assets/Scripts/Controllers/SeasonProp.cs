using UnityEngine;

/// <summary> A prop that changes with the seasons (coloured grass...): its animator plays the state named after the season. </summary>
public class SeasonProp : MonoBehaviour
{
    public Animator animator;

    public Season CurrentSeason { get; private set; } = Season.NONE;

    public void SetAnimationFor(Season season)
    {
        CurrentSeason = season;
        if (animator == null) animator = GetComponent<Animator>();
        if (animator != null) animator.Play(season.ToString());
    }
}
