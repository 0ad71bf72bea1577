using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public enum DayCyclePhase {
	Morning,
	Afternoon,
	Night,
	PostMidNight,

	COUNT,
}
