/*
 * Two exploration phases, Selection and InProgress.
 */
using UnityEngine;

namespace Age.Exploration
{
    public enum ExplorationPhase
    {
        Selection,
        InProgress,
    }
}
