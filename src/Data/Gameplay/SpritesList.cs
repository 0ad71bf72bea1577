/*
 * Declares a list of sprite lists, one inner list per row or group.
 */
using System.Collections.Generic;
using UnityEngine;


using System.Xml.Serialization;
using UnityEngine.UI;

public class SpritesList : List<List<Sprite>>
{

}
