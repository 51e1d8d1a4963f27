/*
 * Shows the panel's RectTransform rect on screen while debug is set.
 */
using UnityEngine;

[System.Serializable]
public class GUIPanel : Base {
	
	private bool debug = true;
	
	private RectTransform rectTransform;

	public override void start () {
		rectTransform = this.GetComponent<RectTransform>();
	}
	
	public override void OnGUI() {
		if (debug) {
			// Relies on start having cached rectTransform first.
			GUI.Label(new Rect(20, 20, 250, 80), "Rect : " + rectTransform.rect);
		}
	}
}
