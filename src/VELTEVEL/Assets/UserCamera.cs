/// <summary>
/// Drives a camera that orbits a target transform. Each Update reads left-mouse drags and the "-"
/// and "=" keys, adjusts the stored yaw, pitch and distance, then calls orbitCamera to place the
/// camera around the target and aim it there. Nothing moves until enable supplies a target, and
/// while cameraLockedToShip is set the camera orbits only during a drag and the zoom keys are
/// ignored. setMouseSpeed can push the mouse speed to the web API through updateMouseSpeed, and
/// queryMouseSpeed pulls it back. A debug overlay drawn in OnGUI shows the live camera state.
/// </summary>
[System.Serializable]
public class UserCamera : Base
{
	private UnityEngine.AudioListener audioListener;
	private UnityEngine.Transform target = null;
	private UnityEngine.Transform cachedTransform;
	/// <summary>
	/// Set only when a left click starts off any GUI element, and cleared on any left release. It
	/// feeds mouse deltas into the orbit and lets the orbit run while locked to the ship.
	/// </summary>
	private bool isDraggingView = false;
			
	public bool	cameraLockedToShip = false;
	
	private bool	orbitRaceLock	= false; // to avoid race issues between the physics engine (updating the ball's inertia) and the rendering engine (orbitCamera)

	public float 	xSpeed 	= 250.0f;
	public float 	ySpeed 	= 120.0f;
	
	/// <summary>
	/// Scales xSpeed by zoom level and is recomputed at the end of every Update, from 0.5 at
	/// distanceMin up to 1.0 at distanceMax.
	/// </summary>
	private float	xSpeedDampMultiplier = 1.0f;
	private float	ySpeedDampMultiplier = 1.0f;
	
	public float	orbitSpeedMultiplier = 1.0f;

	/// <summary>
	/// Accumulated yaw (x) and pitch (y) in degrees, fed to Quaternion.Euler; z is only shown in
	/// the debug overlay.
	/// </summary>
	private float	x 	= 0.0f;
	private float	y 	= 0.0f;
	private float	z 	= 0.0f;
		
	public float	distance = 5.5f;
	public float	distanceMin = 2.5f;
	public float	distanceMax = 6.5f;
	private float	distanceDamping = 0.055f;
	
	/// <summary>
	/// Pitch limits applied to y in orbitCamera, keeping it within -80..80 degrees.
	/// </summary>
	private bool	clampVertical	= true;
	private float 	verticalClampMax	= 80.0f;
	private float 	verticalClampMin	= -80.0f;
	
	private bool	isHoldingPlus	= false;
	private bool	isHoldingMinus	= false;

	public float	mouseSpeed;
	private float	mouseDefaultSpeed = 1.0f;
	public float	mouseSpeedMin	= 0.1f;
	public float	mouseSpeedMax	= 10.0f;
	
	private bool	bDebug	 = false;
	private int	debugGUIX = 500;
	private int	debugGUIY = 150;
	private int	debugGUIWidth = 500;
	private int	debugGUIHeight = 250;
	private int	debugGUILineSpacing = 20;
	
	/// <summary>
	/// Keep queryMouseSpeed and updateMouseSpeed from starting a second request while one is still
	/// awaiting a response.
	/// </summary>
	private bool	bIsQueryingMouseSpeed = false;
	private bool	bIsUpdatingMouseSpeed = false;
	
	private UnityEngine.GameObject	playerController;
	
	public bool			bMouseOverGUI;
	
	public override void addConsoleMessage( System.Object sMessage )
	{
		// Looks up the tagged object once and reuses it; later calls skip the search while the
		// cached object still exists.
		if( ! playerController )
		{
			playerController = UnityEngine.GameObject.FindGameObjectWithTag( "PlayerController" );
		}
			
		// Calls addConsoleMessage on the GUI_Player component by name through the UnityScript
		// runtime, so the method is resolved at run time.
		UnityScript.Lang.UnityRuntimeServices.Invoke( playerController.GetComponent("GUI_Player"), "addConsoleMessage", new object[]{ sMessage }, typeof(UnityEngine.MonoBehaviour) );
	}
		
	public override void toggleDebug()
	{
		if( bDebug )
		{
			bDebug = false;
		}
		else
		{
			bDebug = true;
		}
	}

	public override void OnGUI()
	{
	
		if( bDebug )
		{
			// Row index; each label sits at debugGUIY + debugGUILineSpacing * row, so with the
			// defaults the rows fall at y = 150, 170, 190 and so on.
			int Itterator = 0;
									
			UnityEngine.GUI.Label( new UnityEngine.Rect( debugGUIX, debugGUIY, debugGUIWidth, debugGUILineSpacing ), new UnityEngine.GUIContent("-- UserCamera debug --") );
			Itterator++;
			
			string sOrbitLockTmp = "No";
			if( orbitRaceLock == true )
			{
				sOrbitLockTmp = "Yes";
			}
			
			string sMouseOverUI	= "No";
			if ( UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
			{
				sMouseOverUI = "Yes";
			}			
			
			UnityEngine.GUI.Label( new UnityEngine.Rect( debugGUIX,debugGUIY + debugGUILineSpacing*Itterator,debugGUIWidth, debugGUILineSpacing),
						new UnityEngine.GUIContent( "orbitRaceLock         : " + sOrbitLockTmp ));
						
			Itterator ++;
			// These are the raw quaternion components scaled by 1000 and rounded, not Euler angles
			// in degrees.
			UnityEngine.GUI.Label( new UnityEngine.Rect( debugGUIX,debugGUIY + debugGUILineSpacing*Itterator,debugGUIWidth, debugGUILineSpacing),
			new UnityEngine.GUIContent( "Camera rotation x,y,z : " + UnityEngine.Mathf.Round(cachedTransform.rotation.x * 1000) + ", " + UnityEngine.Mathf.Round(cachedTransform.rotation.y * 1000) + ", " + UnityEngine.Mathf.Round(cachedTransform.rotation.z * 1000) ));
			
			Itterator ++;
			UnityEngine.GUI.Label( new UnityEngine.Rect( debugGUIX,debugGUIY + debugGUILineSpacing*Itterator,debugGUIWidth, debugGUILineSpacing),
			new UnityEngine.GUIContent( "Camera position x,y,z : " + UnityEngine.Mathf.Round(cachedTransform.position.x * 1000) + ", " + UnityEngine.Mathf.Round(cachedTransform.position.y*1000) + ", " + UnityEngine.Mathf.Round(cachedTransform.position.z*1000) ));	
			
			Itterator ++;
			UnityEngine.GUI.Label( new UnityEngine.Rect( debugGUIX,debugGUIY + debugGUILineSpacing*Itterator,debugGUIWidth, debugGUILineSpacing),
			new UnityEngine.GUIContent( "add to x,y,z          : " + (UnityEngine.Mathf.Round(x) ) + ", "+ (UnityEngine.Mathf.Round(y) ) + ", "+ (UnityEngine.Mathf.Round(z) )));
			
			Itterator ++;
			UnityEngine.GUI.Label( new UnityEngine.Rect( debugGUIX,debugGUIY + debugGUILineSpacing*Itterator,debugGUIWidth, debugGUILineSpacing),
			new UnityEngine.GUIContent( "Mouse Over UI         : " + sMouseOverUI	) );
			
			Itterator ++;
		}	
	}
	
	
	public override void start()
	{
		// orbitCamera and the debug overlay both use this cached transform, so they rely on start
		// having run.
		this.cachedTransform = transform;
		
		// Adds an AudioListener only when none is attached, then reads whichever one is present.
		if(!(this.gameObject.GetComponent("AudioListener"))){
			this.gameObject.AddComponent<UnityEngine.AudioListener>();
		}
		this.audioListener = (UnityEngine.AudioListener)this.gameObject.GetComponent("AudioListener");
		// orbitSpeedMultiplier keeps its own field default until setMouseSpeed runs.
		this.mouseSpeed = this.mouseDefaultSpeed;


	}
	
	public override void Update()
	{
		if(UnityEngine.Input.GetMouseButtonDown(0))
		{
			// A drag starts only if the press lands outside both the flagged GUI area and any
			// EventSystem UI object; the release below ends it wherever it happens.
			if( ! bMouseOverGUI && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
			{
				isDraggingView = true;
			} 
		}
		
		if(UnityEngine.Input.GetMouseButtonUp(0))
		{
			isDraggingView = false;
		}
			

		// Holding "-" moves the camera out and holding "=" moves it in, each by distanceDamping
		// per frame, clamped to distanceMin..distanceMax.
		if(UnityEngine.Input.GetKeyDown("-"))
		{
			isHoldingMinus = true;
		}
		
		if(UnityEngine.Input.GetKeyUp("-"))
		{
			isHoldingMinus = false;
		}
		
		if(UnityEngine.Input.GetKeyDown("="))
		{
			isHoldingPlus = true;
		}
		
		if(UnityEngine.Input.GetKeyUp("="))
		{
			isHoldingPlus = false;
		}

		if(isHoldingMinus && !cameraLockedToShip)
		{
			this.distance = UnityEngine.Mathf.Clamp(this.distance + this.distanceDamping, this.distanceMin, this.distanceMax);
		}	
		
		if(isHoldingPlus && !cameraLockedToShip)
		{
			this.distance = UnityEngine.Mathf.Clamp(this.distance - this.distanceDamping, this.distanceMin, this.distanceMax);
		}
		
		// Orbits before the multipliers below are recomputed, so this frame's drag uses last
		// frame's values, or 1.0 on the first frame.
		this.orbitCamera();

		
		// Maps distance into 0..1 across the zoom range, then halves it and adds 0.5. With a range
		// of 2.5..6.5 and distance 5.5: 3/4 = 0.75, plus (1-0.75)/2 = 0.125, gives 0.875, so
		// dragging turns slower when zoomed in.
		float tmpDistance	= this.distance - this.distanceMin;
		float tmpMaxDist	= this.distanceMax - this.distanceMin;
		
		float tmpMovPixRange		= tmpDistance / tmpMaxDist;
		
		
		float tmpPixRangeLeft = (1 - tmpMovPixRange) / 2;
		
		tmpMovPixRange = tmpMovPixRange + tmpPixRangeLeft;
		
		this.xSpeedDampMultiplier = tmpMovPixRange;
		this.ySpeedDampMultiplier = tmpMovPixRange;

	}

	public override void LateUpdate()
	{
	
	}
	
	public override void enable( UnityEngine.Transform newTarget )
	{

		// Until a target is set, orbitCamera returns without moving the camera.
		target 				= newTarget;

	}
	
	public override void setCameraLockedToShip( bool newFlag ) { cameraLockedToShip = newFlag; }
	/// <summary>
	/// These setters store values as given; distance is clamped only when a zoom key next changes
	/// it.
	/// </summary>
	public override void setCameraMinimumDistance( float newDistance ) { distanceMin = newDistance; }
	public override void setCameraMaximumDistance( float newDistance ) { distanceMax = newDistance; }
	public override void setCameraDistance( float newDistance ) { distance = newDistance; }

	public override void orbitCamera()
	{
		// While orbitRaceLock is set, this call does nothing and the camera keeps its last
		// placement.
		if( ! orbitRaceLock )
		{
			if( target ){
			
				// When locked to the ship, the camera is placed only while a drag is in progress.
				if( ! cameraLockedToShip || isDraggingView ){
				
					orbitRaceLock = true;
				
					if(isDraggingView)
					{
						// Multiplies the mouse delta by speed, zoom multiplier, 0.02 and the user
						// multiplier. A delta of 1 with xSpeed 250, multiplier 0.875 and user
						// speed 1 adds 4.375 degrees of yaw. The Y delta is subtracted, so moving
						// the mouse up lowers the pitch value.
						x += UnityEngine.Mathf.Clamp(UnityEngine.Input.GetAxis("Mouse X"), -90.0f, 90.0f) * (this.xSpeed * this.xSpeedDampMultiplier) * 0.02f * this.orbitSpeedMultiplier;
						y -= UnityEngine.Mathf.Clamp(UnityEngine.Input.GetAxis("Mouse Y"), -90.0f, 90.0f) * (this.ySpeed * this.ySpeedDampMultiplier) * 0.02f * this.orbitSpeedMultiplier;
					}
					
					if( clampVertical )
					{						
						if( y > 0 && y > verticalClampMax)
						{
							y = verticalClampMax;
						}
						else if( y < 0 && y < verticalClampMin)
						{
							y = verticalClampMin;
						}
					}
				
					UnityEngine.Quaternion rotation 	= UnityEngine.Quaternion.Euler(y, x, 0);
					// Rotates a point distance units behind the origin by the yaw and pitch, then
					// offsets it by the target's position, putting the camera on a sphere of that
					// radius around the target.
					UnityEngine.Vector3 position		= rotation * new UnityEngine.Vector3(0.0f, 0.0f, -distance) + target.position;


					cachedTransform.position 		= position;
					
					if(isDraggingView)
					{					
						cachedTransform.rotation 		= rotation;
					}
					
					// Re-aims at the target with world up, whatever rotation was set above.
					cachedTransform.LookAt( target, UnityEngine.Vector3.up );
					
					orbitRaceLock	= false;
					
				}
			
			}
		}
	
	}

	
	public override void setMouseSpeed( float speed, bool bUpdateAPI )
	{
		// Both fields hold the same speed: updateMouseSpeed sends mouseSpeed, while orbitCamera
		// uses orbitSpeedMultiplier.
		orbitSpeedMultiplier 	= speed;
		mouseSpeed 				= speed;
			
		// update server
		if( bUpdateAPI )
		{
			StartCoroutine( updateMouseSpeed() );
		}
	
	}
	
		
	 public override float getMouseSpeed()
	 {
		return orbitSpeedMultiplier;
	 }
	
	private object getUserMarbleProperty( string sName )
	{
		// Reads _user's _user_marble member and then its named property, both by name at run time.
		return UnityScript.Lang.UnityRuntimeServices.GetProperty( UnityScript.Lang.UnityRuntimeServices.GetProperty( _user, "_user_marble" ), sName );
	}
	
	public override System.Collections.IEnumerator queryMouseSpeed()
	{
	
		// Runs only once a player name is set and no query is pending; otherwise it just yields
		// once.
		if( System.Convert.ToBoolean( getUserMarbleProperty( "bPlayerNameSet" ) ) == true && ! bIsQueryingMouseSpeed  )
		{
			bIsQueryingMouseSpeed = true;
			
			UnityEngine.WWWForm form = new UnityEngine.WWWForm();
			form.AddField( "api_key", System.Convert.ToString( UnityScript.Lang.UnityRuntimeServices.GetProperty( _config, "marbleAPIKey" ) ) );
			form.AddField( "player_name", System.Convert.ToString( getUserMarbleProperty( "sPlayerName" ) ) );
			form.AddField( "password", System.Convert.ToString( getUserMarbleProperty( "sPassword" ) ) );
			
			System.Collections.Generic.Dictionary<string,string> headers	= form.headers;
			
			byte[] data = form.data;
			
			string[] tmpResponse;

			UnityEngine.WWW www = new UnityEngine.WWW("https://game-api.example/APIMarble/query_mouse_speed/", data, headers);
			
			yield return www;
				
			
			string tmpResponseStr = www.text;
			// The text before the first comma is split on ':', and its second part must be exactly
			// "1" for success.
			tmpResponse	= tmpResponseStr.Split( new char[]{ ',' } );
			
			if( tmpResponse[0].Length > 0 )
			{
						
				string[] result = tmpResponse[0].Split( new char[]{ ':' } );

				if( result.Length > 1 && result[1].Length > 0 && result[1] == "1" )
				{
					// On success the quote-split response gives the speed as segment 9. It is
					// applied with bUpdateAPI false, so the value is not posted back.
					string[] serverResults = tmpResponseStr.Split( new char[]{ '"' } );
					
					setMouseSpeed( UnityScript.Lang.UnityBuiltins.parseFloat( serverResults[9] ), false );
				}
				else
				{
					// On failure, a non-empty segment 5 of the quote-split response is shown as a
					// SERVER console message through _user.
					string[] serverResults = tmpResponseStr.Split( new char[]{ '"' } );
					
					if( serverResults.Length > 5 && serverResults[5] != "" )
					{
						UnityScript.Lang.UnityRuntimeServices.Invoke( _user, "addConsoleMessage", new object[]{ "SERVER: " + serverResults[5] }, typeof(UnityEngine.MonoBehaviour) );
					}
				}
				
			}
			
			// Cleared only after the response is handled, which lets the next query start.
			bIsQueryingMouseSpeed = false;
			
		}
		
		yield return null;
			
	}
	
	public override System.Collections.IEnumerator updateMouseSpeed()
	{

		if( System.Convert.ToBoolean( getUserMarbleProperty( "bPlayerNameSet" ) ) == true && ! bIsUpdatingMouseSpeed  )
		{
			bIsUpdatingMouseSpeed = true;
			
		
			UnityEngine.WWWForm form = new UnityEngine.WWWForm();
			form.AddField( "api_key", System.Convert.ToString( UnityScript.Lang.UnityRuntimeServices.GetProperty( _config, "marbleAPIKey" ) ) );
			form.AddField( "player_name", System.Convert.ToString( getUserMarbleProperty( "sPlayerName" ) ) );
			form.AddField( "password", System.Convert.ToString( getUserMarbleProperty( "sPassword" ) ) );
			// Invariant culture keeps a dot as the decimal separator whatever the device locale.
			form.AddField( "speed", mouseSpeed.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
			
			System.Collections.Generic.Dictionary<string,string> headers	= form.headers;
			
			byte[] data = form.data;
			
			string[] tmpResponse;

			UnityEngine.WWW www = new UnityEngine.WWW("https://game-api.example/APIMarble/update_mouse_speed/", data, headers);
			
			yield return www;
				
			
			string tmpResponseStr = www.text;
			tmpResponse	= tmpResponseStr.Split( new char[]{ ',' } );
			
			if( tmpResponse[0].Length > 0 )
			{
						
				string[] result = tmpResponse[0].Split( new char[]{ ':' } );

				// Success needs no further action here; only failures reach the console.
				if( result.Length > 1 && result[1].Length > 0 && result[1] == "1" )
				{
					string[] serverResults = tmpResponseStr.Split( new char[]{ '"' } );
				}
				else
				{
					string[] serverResults = tmpResponseStr.Split( new char[]{ '"' } );
					
					if( serverResults.Length > 5 && serverResults[5] != "" )
					{
						UnityScript.Lang.UnityRuntimeServices.Invoke( _user, "addConsoleMessage", new object[]{ "SERVER: " + serverResults[5] }, typeof(UnityEngine.MonoBehaviour) );
					}
				}
				
			}
			
			bIsUpdatingMouseSpeed = false;
			
		}
		
			
		yield return null;
			

	}	
	
	public override void queryCameraDistance()
	{
	
	}
	public override void updateCamearaDistance()
	{
		
	}
}
