/*
 * Holds references to a table row's header object and its cell objects, with no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableRowUI : MonoBehaviour
{
    public GameObject headerUI;
    public List<GameObject> cells;
}
