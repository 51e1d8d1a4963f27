/*
 * A Base script with no behaviour of its own beyond Base's defaults.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Platforms : Base {
	
	public Platforms () {
	}
}
