/*
 * Base subclass with a Shield reference, read from the Marble_Shield prefab instance.
 */
using UnityEngine;
using System;

[System.Serializable]
public class MarbleShield : Base {
	
	public GameObject Shield;
	
	public MarbleShield () {
	}
}
