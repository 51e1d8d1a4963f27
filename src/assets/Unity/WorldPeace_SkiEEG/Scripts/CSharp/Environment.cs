/*
 * Builds the marble game scene under a single "Current Environment" root object, which is torn
 * down and rebuilt each time the scene loads. Loading clears the old root and skybox, sets a star
 * skybox, adds four point lights, spawns the player's marble with its shield, shell and bubble
 * layers, points the camera at it, and starts a trial of platforms. Platforms live under a tagged
 * container so the whole trial can be removed by tag, and each platform may carry a gold pickup
 * placed at random on it. The marble and the trial share _user._user_marble, which createMarble
 * sets and createMarbleTrial reads, so the calls must run in that order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Environment : Base {
	//Game Objects
	GameObject currentEnvironment;
	string environmentType = string.Empty;			//Current Environment Type
	public GameObject lights;

	GameObject earth;
	GameObject marble;
	GameObject LANConnectionsContainer;
	GameObject WANArcsContainer;
	GameObject dataPointsContainer;
	GameObject plottedCoordinatesContainer;
	Dictionary <string, GameObject> dataPoints;
	Dictionary <string, GameObject> dataPointConnections;
	Dictionary <string, bool> dataPointsBeingLookedUp;
	Dictionary <string, bool> arcsBeingDrawn;
	
	public int gridPointsWidth = 7;
	public int gridPointsHeight;
	public int gridPointsDepth = 7;
	public int gridPointsLayerCounter;
	public int gridPointsZCounter;
	public int gridPointsZIndex;
	
	// Debug
	public string sMyIP;
	
	// VizData
	
	float vizDataHeartbeatLength = 30f;
	float vizDataHeartbeatNext = 0f;
	bool bGettingVizData = false;
	
	// Marble Specific
	
	public GameObject Platforms;
	public Component platforms;
	
	public override void start () {
		if(_bDebug) Debug.Log("--[ Loading Environment ]--");
	}
	
	/// <summary>
	/// Order matters: resetEnvironment creates currentEnvironment, which the lights, marble and
	/// platforms are parented to. createMarble must also run before createMarbleTrial, which reads
	/// the pickup count from the marble component.
	/// </summary>
	public override void loadMarbles () {
		resetEnvironment();
		
		setSkybox("Materials/Skybox_Stars");
		
		createLights();
		
		createMarble();
		createMarbleTrial(true);
		
	}
	
	/// <summary>
	/// Needs currentEnvironment to exist, so resetEnvironment has to run first.
	/// </summary>
	public override void createLights () {
		lights = new GameObject();
		lights.name = "Lights";
		lights.transform.parent = currentEnvironment.transform;
		lights.transform.position = new Vector3(0, 0, 0);
		
		createLight(0, 25000, 0);
		createLight(0, -25000, 0);
		createLight(25000, 25000, 25000);
		createLight(-25000, -25000, -25000);
	}

	/// <summary>
	/// The dynamic coordinates are bound at runtime, so any numeric argument is accepted as long as
	/// Vector3 can take it.
	/// </summary>
	public override void createLight (dynamic x, dynamic y, dynamic z) {
		GameObject light = new GameObject();
		light.name = "Light";
		light.transform.parent = lights.transform;

		Light l = light.AddComponent<Light>();
		l.type = LightType.Point;
 		// The corner lights at (25000, 25000, 25000) are about 43301 units from the origin, well
 		// inside the 100000 range, so all four lights reach the play area.
 		l.range = 100000;
		l.intensity = 2.25f;

		light.transform.position = new Vector3(x, y, z);
	}
	
	public override void createMarbleTrial () {
		createMarbleTrial (false);
	}
	
	/// <summary>
	/// Each call makes a new container tagged Marble_Platforms. That tag is the only handle
	/// destroyMarbleTrial uses to remove the trial.
	/// </summary>
	public override void createMarbleTrial (bool bMakeNewPlatform) {
		
		Platforms = new GameObject();
		Platforms.name = "Marble Platforms";
		Platforms.tag = "Marble_Platforms";
		Platforms.transform.parent = currentEnvironment.transform;
		
		platforms = Platforms.AddComponent<Platforms>();
		
		// The starting platform is green and has no pickup. If the marble already holds 100 or
		// more pickups, it starts in rainbow mode.
		Platform initialMarblePlatform = createMarblePlatform(0f, -3.5f, 0f, "grid_green", false);
		if (_user._user_marble.getPickupCount() >= 100) initialMarblePlatform.enableRainbowMode();
		initialMarblePlatform.makeNewPlatformOnLanding (bMakeNewPlatform);
	}
	
	public override void destroyMarbleTrial () {
		// FindGameObjectWithTag returns only one object, so only one tagged container is removed
		// per call. Any exception is swallowed.
		try {
			UnityEngine.Object.Destroy(GameObject.FindGameObjectWithTag("Marble_Platforms"));
		}
		catch (Exception) {  }
	}
	
	/// <summary>
	/// Shorter overloads default to the grid_white material and to creating a pickup.
	/// </summary>
	public override Platform createMarblePlatform (dynamic x, dynamic y, dynamic z) 	{ return createMarblePlatform(x, y, z, "grid_white"); }
	public override Platform createMarblePlatform (dynamic x, dynamic y, dynamic z, bool bCreatePickup) 	{ return createMarblePlatform(x, y, z, "grid_white", bCreatePickup); }
	public override Platform createMarblePlatform (dynamic x, dynamic y, dynamic z, string materialName) {
		return createMarblePlatform (x, y, z, materialName, true);
	}
	
	public override Platform createMarblePlatform (dynamic x, dynamic y, dynamic z, string materialName, bool bCreatePickup) {
		GameObject platformObj;
		platformObj = GameObject.Instantiate(Resources.Load("Prefabs/Cube_White"), new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0)) as GameObject;
		
		platformObj.name = "Marble Platform";
		platformObj.transform.parent = Platforms.transform;
		
		platformObj.transform.position = new Vector3(x, y, z);
		// Flattens the cube prefab into a 5 by 0.25 by 5 slab.
		platformObj.transform.localScale = new Vector3(5f, 0.25f, 5f);
		
		Platform platformComponent = platformObj.AddComponent<Platform>();
		
		platformObj.GetComponent<Renderer>().material = Resources.Load("Materials/" + materialName) as Material;
		
		
		if (bCreatePickup) {
			GameObject pickupObj;
			pickupObj = GameObject.Instantiate(Resources.Load("Prefabs/Pickup_Gold"), new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0)) as GameObject;
			
			pickupObj.name = "Pickup";
			pickupObj.transform.localScale = new Vector3(10f, 10f, 10f);
			pickupObj.transform.parent = platformObj.transform;

			
			// The pickup lands within 2 units of the platform centre on each horizontal axis. For
			// example, x = 10 gives rX somewhere between 8 and 12.
			dynamic rX = UnityEngine.Random.Range (x-2f, x+2f);
			dynamic rZ = UnityEngine.Random.Range (z-2f, z+2f);
			pickupObj.transform.position = new Vector3(rX, y + 0.5f, rZ);
			
			PickupGold pickupComponent = pickupObj.AddComponent<PickupGold>();
			// Gives the pickup its platform so that touching the pickup can ask the platform for
			// the next one.
			pickupComponent.setPlatform(platformComponent);
		}
		
		// Returns the Platform component added above.
		return platformObj.GetComponent<Platform>();
		
	}
	
	public override void createMarble () {
		marble = (GameObject) Instantiate(Resources.Load("Prefabs/Marble"), new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));

		
		marble.name = "Marble";
		marble.transform.parent = currentEnvironment.transform;
		marble.transform.position = new Vector3(0, 0, 0);
		
		// The shield, shell and bubble are children of the marble, so their scales are relative to
		// this 0.02.
		marble.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
		
		// setupMarbleCamera reads the marble field, so it must come after marble is assigned.
		setupMarbleCamera ();
		
		// Assigned before the layers below because each layer is stored on this component.
		_user._user_marble = marble.AddComponent<UserMarble>();
		
		
		marble.GetComponent<Renderer>().material = Resources.Load ("Materials/skin_blue") as Material;
		
		GameObject shield = (GameObject) Instantiate(Resources.Load("Prefabs/Marble_Shield"), new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
		shield.name = "Shield";
		shield.transform.parent = marble.transform;
		shield.transform.position = new Vector3 (0, 0, 0);
		shield.transform.localScale = new Vector3(1f, 1f, 1f);
		
		// The shield prefab already carries MarbleShield, so it is fetched with GetComponent. The
		// shell and bubble get their components added instead.
		MarbleShield mShield = shield.GetComponent<MarbleShield>();
		_user._user_marble.marbleShield = mShield;
		_user._user_marble.MarbleShield = shield;
		
		
		GameObject shell = (GameObject) Instantiate(Resources.Load("Prefabs/Marble_Shell"), new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
		shell.name = "Shell";
		shell.transform.parent = marble.transform;
		shell.transform.position = new Vector3 (0, 0, 0);
		// The nested layers scale 1, 1.025 and 1.25 relative to the marble, so the shell sits just
		// outside it and the bubble wraps both.
		shell.transform.localScale = new Vector3(1.025f, 1.025f, 1.025f);
		
		MarbleShell mShell = shell.AddComponent<MarbleShell>();
		_user._user_marble.marbleShell = mShell;
		_user._user_marble.MarbleShell = shell;
		
		shell.GetComponent<Renderer>().material = Resources.Load ("Materials/color_transparent25_white") as Material;
		
		GameObject bubble = (GameObject) Instantiate(Resources.Load("Prefabs/Marble_Bubble"), new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
		bubble.name = "Bubble";
		bubble.transform.parent = marble.transform;
		bubble.transform.position = new Vector3 (0, 0, 0);
		bubble.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
		
		MarbleBubble mBubble = bubble.AddComponent<MarbleBubble>();
		_user._user_marble.marbleBubble = mBubble;
		_user._user_marble.MarbleBubble = bubble;
		
		bubble.GetComponent<Renderer>().material = Resources.Load ("Materials/color_transparent10_white") as Material;
	}
	
	public override void setupMarbleCamera () {
	
		_user_camera.setCameraMinimumDistance 	( 0.15f	);
		_user_camera.setCameraMaximumDistance	( 15f	);
		
		// The distance is reset to 4.25 only when the current value falls outside
		// distanceMin..distanceMax. A distance already in range is kept.
		if (_user_camera.distance > _user_camera.distanceMax 
				|| _user_camera.distance < _user_camera.distanceMin) _user_camera.setCameraDistance (4.25f);
		
		_user_camera.orbitSpeedMultiplier = 5f;
		
		_user_camera.enable(marble.transform);
	}
	
	public override void setSkybox(string material_name) {
		// If the material is missing, Resources.Load returns null and the skybox is cleared.
		try {
			RenderSettings.skybox = Resources.Load(material_name) as Material;
		}
		catch (Exception)
		{
		}
	}
	
	public override void resetEnvironment() {
		
		// Object.Destroy takes effect at the end of the frame, so the old tagged root may still
		// exist while the new one is being created.
		destroyCurrentEnvironment();
		
		//resets the current environment by destroying it first
		
		currentEnvironment = new GameObject();
		currentEnvironment.name = "Current Environment";
		currentEnvironment.tag = "Environment_Current";
		// Every environment root hangs under _Environment.
		currentEnvironment.transform.parent = _Environment.transform;
		currentEnvironment.transform.position = new Vector3(0, 0, 0);
	}
	
	public override void destroyCurrentEnvironment() {
		try {
			
			// Clears the type, skybox and data points so that the next load starts from nothing.
			// loadMarbles sets the skybox again afterwards.
			environmentType = string.Empty;
			UnityEngine.Object.Destroy(GameObject.FindGameObjectWithTag("Environment_Current"));
			
			
			RenderSettings.skybox = null;
			
			dataPoints = null;
		}
		catch (Exception)
		{
		}
	}
}
