/*
 * Makes a gold pickup that spins and, when the marble touches it, scores it, asks its platform for
 * a new one and shrinks away. setPlatform must be called first, as createMarblePlatform does.
 * Triggering happens only once, guarded by bHasBeenTriggered. Shrinking runs each frame from then
 * on, and the object is destroyed three seconds later.
 */
using UnityEngine;
using System;

[System.Serializable]
public class PickupGold : Base {
	
	Transform cachedTransform;
	Rigidbody cachedRigidbody;
	
	bool bHasBeenTriggered = false;
	
	float fNormalSize = 1f;
	float fCurrentSize;
	float fTargetSize;
	float fFinalSize;
	
	float fShrinkRate = 0.02f;
	float fShrinkSpeed = 0.3f;
	
	float fJumpForce = 1.25f;
	
	Component platform;
	
	public override void start () {
		
		cachedTransform = transform;
		cachedRigidbody = GetComponent<Rigidbody>();
		
	}
	
	// Update is called once per frame
	public override void Update()
	{
		// Spins at 75 degrees per second, whatever the frame rate.
		cachedTransform.Rotate(Vector3.up * 75 * Time.deltaTime);
		
		if (bHasBeenTriggered) handleShrinkage();
	}
	
	public override void handleShrinkage () {
		// The size steps down by 0.02 per frame, clamped between fFinalSize and 1. On the first
		// frame the target is 0.98, and the lerp at 0.3 multiplies the scale by 0.7 + 0.3 × 0.98 =
		// 0.994.
		fTargetSize = Mathf.Clamp (fCurrentSize - fShrinkRate, fFinalSize, fNormalSize);
		
		fCurrentSize = fTargetSize;
		
		cachedTransform.localScale = Vector3.Lerp(cachedTransform.localScale, cachedTransform.localScale * fTargetSize, fShrinkSpeed);
	}
	
	public override void OnTriggerEnter(Collider collider) {
		
		if (!bHasBeenTriggered) {
			
			// Matches the name createMarble gives the player's marble.
			if (collider.name == "Marble") {
				bHasBeenTriggered = true;
			
				cachedRigidbody.AddForce(cachedTransform.up * fJumpForce);
				
				// Shrinkage starts counting down from full size.
				fCurrentSize = fNormalSize;
				
				if (!_config.bMuteAudio) _user._user_marble.playSoundPickup();
				
				UserMarble userMarbleComponent = collider.GetComponent<UserMarble>();
				userMarbleComponent.incrementGameScore();
				// After scoring, the pickup tells its platform to make the next platform.
				userMarbleComponent.incrementPickupCount();
				
				((dynamic) platform).makeNewPlatform();
				
				// Invoke calls destroyMe by name, so renaming that method would stop the pickup
				// from being destroyed.
				Invoke("destroyMe", 3f);
			}
		}
		
	}
	
	public override void destroyMe () { Destroy(gameObject); }
	
	public override void setPlatform (Component newPlatform) {
		platform = newPlatform;
	}
}
