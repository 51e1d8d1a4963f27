/*
 * A common parent for the game's scripts. In Awake each instance looks up the object tagged
 * Environment and caches its User, Config and Environment components, plus the UserCamera on the
 * object tagged MainCamera, so subclasses use these fields instead of searching the scene again.
 * Start forwards to a lowercase start hook meant for subclasses. All other methods are virtual
 * placeholders that do nothing and give false, null, zero or a coroutine that ends at once, so a
 * subclass overrides just what it implements. The cached fields stay null until Awake has run.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class Base : MonoBehaviour {
	/// <summary>
	/// Held as dynamic, so member uses such as _user._user_marble in Platform are bound at run
	/// time, and a missing member throws only when that line runs.
	/// </summary>
	public dynamic _user;
	public Config _config;
	public UserCamera _user_camera;
	public Environment _environment;
	/// <summary>
	/// The tagged scene object itself, not to be confused with _environment, which is the
	/// Environment component found on it.
	/// </summary>
	public GameObject _Environment;
	public bool _bDebug = false;
	
	/// <summary>
	/// Both tags must be on active objects before any subclass wakes; otherwise
	/// FindGameObjectWithTag gives null and the chained GetComponent call throws.
	/// </summary>
	public void Awake () {
		_Environment = GameObject.FindGameObjectWithTag("Environment");
		_user = _Environment.GetComponent<User>();
		_config = _Environment.GetComponent<Config>();
		_environment = _Environment.GetComponent<Environment>();
		_user_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<UserCamera>();
	}
	
	/// <summary>
	/// Subclasses override start rather than Start; an override of Start that skips base.Start
	/// never reaches start.
	/// </summary>
	public virtual void Start () { start(); }
	public virtual void start () { }
	
	// Unity messages
	public virtual void Update () { }
	/// <summary>
	/// Since these message methods exist on every subclass, Unity invokes them on each instance
	/// even where they stay empty.
	/// </summary>
	public virtual void FixedUpdate () { }
	public virtual void LateUpdate () { }
	public virtual void OnGUI () { }
	public virtual void OnCollisionEnter (Collision collision) { }
	public virtual void OnTriggerEnter (Collider collider) { }
	
	// Config
	public virtual bool bShowGUI () { return false; }
	/// <summary>
	/// Config overrides these six with its own flags; on other subclasses bShowGUI answers false
	/// and getVersion answers null.
	/// </summary>
	public virtual void showGUI () { }
	public virtual void toggleGUI () { }
	public virtual void toggleMute () { }
	public virtual void unMute () { }
	public virtual string getVersion () { return null; }
	
	// Environment
	public virtual void loadMarbles () { }
	public virtual void createLights () { }
	public virtual void createLight (dynamic x, dynamic y, dynamic z) { }
	public virtual void createMarbleTrial () { }
	public virtual void createMarbleTrial (bool bMakeNewPlatform) { }
	public virtual void destroyMarbleTrial () { }
	/// <summary>
	/// All four overloads return null here, so a caller that uses the returned Platform, as
	/// Platform.makeNewPlatform does, depends on an override in the object it calls.
	/// </summary>
	public virtual Platform createMarblePlatform (dynamic x, dynamic y, dynamic z) { return null; }
	public virtual Platform createMarblePlatform (dynamic x, dynamic y, dynamic z, bool bCreatePickup) { return null; }
	public virtual Platform createMarblePlatform (dynamic x, dynamic y, dynamic z, string materialName) { return null; }
	public virtual Platform createMarblePlatform (dynamic x, dynamic y, dynamic z, string materialName, bool bCreatePickup) { return null; }
	public virtual void createMarble () { }
	public virtual void setupMarbleCamera () { }
	public virtual void setSkybox (string material_name) { }
	public virtual void resetEnvironment () { }
	public virtual void destroyCurrentEnvironment () { }
	
	// Platform, PickupGold, GUIBase
	public virtual void makeNewPlatformOnLanding (bool bMakeNewPlatform) { }
	public virtual void makeNewPlatform () { }
	public virtual void enableRainbowMode () { }
	public virtual void handleShrinkage () { }
	public virtual void destroyMe () { }
	public virtual void setPlatform (Component newPlatform) { }
	public virtual void attachCanvas () { }
	
	// User
	public virtual void addConsoleMessage (object newMessage) { }
	public virtual void clearConsole () { }
	public virtual void isActive () { }
	public virtual void handleMainOptions () { }
	public virtual void setConsoleDisplayMode (int iMode) { }
	public virtual int getConsoleDisplayMode () { return 0; }
	public virtual void handleConsole () { }
	public virtual object validateCheatCode (string sProvidedCheatCode) { return null; }
	
	// UserCamera
	public virtual void toggleDebug () { }
	public virtual void enable (Transform newTarget) { }
	public virtual void setCameraLockedToShip (bool newFlag) { }
	public virtual void setCameraMinimumDistance (float newDistance) { }
	public virtual void setCameraMaximumDistance (float newDistance) { }
	public virtual void setCameraDistance (float newDistance) { }
	public virtual void orbitCamera () { }
	public virtual void setMouseSpeed (float speed, bool bUpdateAPI) { }
	public virtual float getMouseSpeed () { return 0; }
	/// <summary>
	/// Coroutines declared here end on their first step without yielding anything, so
	/// StartCoroutine completes them immediately.
	/// </summary>
	public virtual IEnumerator queryMouseSpeed () { yield break; }
	public virtual IEnumerator updateMouseSpeed () { yield break; }
	public virtual void queryCameraDistance () { }
	public virtual void updateCamearaDistance () { }
	
	// UserMarble
	public virtual void setupMarbleLogin () { }
	public virtual void dodgeForward () { }
	public virtual void playSoundPickup () { }
	public virtual void playBackgroundMusic () { }
	public virtual void stopBackgroundMusic () { }
	public virtual void setEffectsVolume (float volume) { }
	public virtual bool isMusicPlaying () { return false; }
	public virtual float getEffectsVolume () { return 0; }
	public virtual void setMusicVolume (float volume) { }
	public virtual float getMusicVolume () { return 0; }
	public virtual IEnumerator setMarbleSkin (string skin, bool bUpdateAPI) { yield break; }
	public virtual IEnumerator previewMarbleSkin (string skin) { yield break; }
	public virtual string getMarbleSkin () { return null; }
	public virtual void handlePlayerDeath () { }
	public virtual void handlePlayerDeath (bool show_leaderboard) { }
	public virtual IEnumerator buyLastHiScore (int cost) { yield break; }
	public virtual IEnumerator buySkin (string skin) { yield break; }
	public virtual void giftGold (int amount, string recipient) { }
	public virtual bool verifyUserPasword (object sProvidedPassword) { return false; }
	public virtual IEnumerator authenticate () { yield break; }
	public virtual void incrementGameScore () { }
	public virtual int getHiScore () { return 0; }
	public virtual void incrementPickupCount () { }
	public virtual IEnumerator listSkins () { yield break; }
	public virtual IEnumerator listMySkins () { yield break; }
	public virtual IEnumerator querySkins () { yield break; }
	public virtual IEnumerator queryMySkins () { yield break; }
	public virtual IEnumerator queryLeaderboard () { yield break; }
	public virtual IEnumerator queryEffectsVolume () { yield break; }
	public virtual IEnumerator updateEffectsVolume () { yield break; }
	public virtual IEnumerator queryMusicVolume () { yield break; }
	public virtual IEnumerator updateMusicVolume () { yield break; }
	public virtual IEnumerator queryCurrentScore () { yield break; }
	/// <summary>
	/// Two overloads share this name: the plain one runs when called, while the coroutine taking a
	/// score does nothing until it is stepped, for example by StartCoroutine.
	/// </summary>
	public virtual void updateCurrentScore () { }
	public virtual IEnumerator updateCurrentScore (int score) { yield break; }
	public virtual IEnumerator queryHiScore () { yield break; }
	public virtual IEnumerator updateHiScore () { yield break; }
	public virtual IEnumerator queryMarbleSkin () { yield break; }
	public virtual IEnumerator updateMarbleSkin () { yield break; }
	public virtual IEnumerator queryGold () { yield break; }
	public virtual void depositGold () { }
	public virtual IEnumerator depositGold (int amount) { yield break; }
	public virtual IEnumerator depositGoldAsGift (int amount, string recipient) { yield break; }
	public virtual int getMovementForceBuff () { return 0; }
	public virtual int getJumpForceBuff () { return 0; }
	/// <summary>
	/// If the marble keeps these zero defaults, Platform.makeNewPlatform places new platforms at
	/// the base distance of 6 and never enables rainbow mode, which needs at least 100 pickups.
	/// </summary>
	public virtual int getPlatformDistanceBuff () { return 0; }
	public virtual int getPickupCount () { return 0; }
	public virtual void setPickupCount (int count) { }
	public virtual void jump () { }
	public virtual void land () { }
	public virtual void toggleAllowedToFly (object sEnableCheatCode) { }
}
