/*
 * Phases of the building viewer: closed, three type levels, then buildings.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

internal enum BuildingViewerPhase {
    CLOSED,
    TYPES1,
    TYPES2,
    TYPES3,
    BUILDINGS,
}
