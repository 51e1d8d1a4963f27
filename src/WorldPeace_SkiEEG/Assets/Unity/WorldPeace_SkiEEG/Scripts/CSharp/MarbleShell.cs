/*
 * Empty serializable Base subclass that createMarble adds to the marble's shell object.
 */
using UnityEngine;
using System;

[System.Serializable]
public class MarbleShell : Base {
	
	public MarbleShell () {
	}
}
