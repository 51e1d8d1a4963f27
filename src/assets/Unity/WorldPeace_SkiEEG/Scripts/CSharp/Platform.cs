/*
 * Reacts when the object named Marble lands on it: it updates the marble's platform heights and,
 * if armed, spawns one more platform through the Environment.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Platform : Base {
	/// <summary>
	/// One-shot flag: OnCollisionEnter clears it before spawning, so later landings spawn nothing
	/// until it is armed again.
	/// </summary>
	bool bMakeNewPlatformOnLanding = false;
	float fPlatformDistance = 6f;
	float fPlatformDistanceBuffMultiplier = 0.05f;
	
	public override void makeNewPlatformOnLanding (bool bMakeNewPlatform) {
		bMakeNewPlatformOnLanding = bMakeNewPlatform;
	}
	
	public override void OnCollisionEnter (Collision collision) {
		if (collision.gameObject.name == "Marble") {
			UserMarble userMarble = collision.gameObject.GetComponent<UserMarble>();
			userMarble.fLastPlatformY = userMarble.fCurrentPlatformY;
			userMarble.fCurrentPlatformY = transform.position.y;
			
			if (bMakeNewPlatformOnLanding) {
				bMakeNewPlatformOnLanding = false;
				makeNewPlatform();
			}
		}
	}
	
	public override void makeNewPlatform () {
		// With a distance buff of 20, distance is 6 + 20 × 0.05 = 7, so the new platform appears 7
		// units away at a random yaw, raised or lowered by up to one unit.
		float distance = fPlatformDistance + _user._user_marble.getPlatformDistanceBuff() * fPlatformDistanceBuffMultiplier;
		Vector3 position = transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward * distance;
		
		Platform newPlatform = _environment.createMarblePlatform(position.x, position.y + UnityEngine.Random.Range(-1f, 1f), position.z);
		if (_user._user_marble.getPickupCount() >= 100) newPlatform.enableRainbowMode();
	}
	
	public override void enableRainbowMode () {
		GetComponent<Renderer>().material = Resources.Load("Materials/grid_rainbow") as Material;
	}
}
