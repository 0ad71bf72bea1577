/*
 * Subclass of StartSequenceGeneralAnimation that adds nothing and only gives a distinct component
 * type.
 */
using UnityEngine;

public class StartSequenceBuildingAnimation : StartSequenceGeneralAnimation
{
}
