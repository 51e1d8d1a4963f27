/*
 * Finds the tagged GUI canvas at start unless one was already assigned.
 */
using UnityEngine;
using System;

[System.Serializable]
public class GUIBase : Base {
	public GameObject _GUI_Canvas;
	
	public override void start () { attachCanvas(); }
	
	/// <summary>
	/// Looks up by tag only when the field is null, so a canvas assigned in the inspector is kept.
	/// </summary>
	public override void attachCanvas () { if (null == _GUI_Canvas) _GUI_Canvas = GameObject.FindGameObjectWithTag("GUI_Canvas"); }
	
}
