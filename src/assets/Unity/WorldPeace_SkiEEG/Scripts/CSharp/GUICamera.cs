/*
 * GUI camera component with a render texture field and an empty Start.
 */
using UnityEngine;
using System;

[System.Serializable]
public class GUICamera : Base {
	RenderTexture guiCameraTexture;
	
	public override void Start () {
	}
}
