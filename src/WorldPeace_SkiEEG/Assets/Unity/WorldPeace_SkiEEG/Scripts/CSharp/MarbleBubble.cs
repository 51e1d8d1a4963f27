/*
 * Empty serializable Base subclass that createMarble adds to the marble's bubble object.
 */
using UnityEngine;
using System;

[System.Serializable]
public class MarbleBubble : Base {
	
	public MarbleBubble () {
	}
}
