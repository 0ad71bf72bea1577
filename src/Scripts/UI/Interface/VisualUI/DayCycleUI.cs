using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

