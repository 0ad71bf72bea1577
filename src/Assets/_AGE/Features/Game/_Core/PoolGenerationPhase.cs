/*
 * Contexts in which a pool is generated: editor, game or map.
 */
using UnityEngine;

public enum PoolGenerationPhase
{
    Editor,
    Game,
    Map

}
