/*
 * Holds the API key string, an audio mute flag and a GUI visibility flag, and overrides Base's
 * config methods to read and flip them.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Config : Base {
	public string marbleAPIKey = string.Empty;
	public bool bMuteAudio = true;			//Muted until login
	bool bGUIVisible = true;
	
	public override bool bShowGUI () { return bGUIVisible; }
	public override void showGUI () { bGUIVisible = true; }
	public override void toggleGUI () { bGUIVisible = !bGUIVisible; }
	public override void toggleMute () { bMuteAudio = !bMuteAudio; }
	public override void unMute () { bMuteAudio = false; }
	public override string getVersion () { return "1.0.0"; }
}
