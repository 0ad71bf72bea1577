/*
 * Holds the settings for one kill: the notification type, text and icon to show, and how the death
 * is staged through its type, animation, effect prefab and morph.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;


using Random = System.Random;

// Just an object to save kill params
[Serializable]
public struct KillParams {
	public NotificationType notificationType;
	public string notificationText;
	public Sprite notificationIcon;

	public bool bloody;
	public DeathType deathType;
	public AnimChoice deathAnim;
	public GameObject deathFXPrefab;
	public MorphDefinition deathMorph;
}
