/*
 * Unity component that tags its GameObject with a GameDefinitionType.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgepediaTaggedUI : MonoBehaviour
{
    public GameDefinitionType type;
}
