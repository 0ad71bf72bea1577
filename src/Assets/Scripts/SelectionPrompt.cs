using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cat.Localization.LocTables;

public class SelectionPrompt : MonoSingleton<SelectionPrompt>
{
}
