/*
 * Subclass of StartSequenceGeneralAnimation that adds no members and only gives a separate
 * component type.
 */
using UnityEngine;

public class StartSequenceCreaturesAnimation : StartSequenceGeneralAnimation
{
}
