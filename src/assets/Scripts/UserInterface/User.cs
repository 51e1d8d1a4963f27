/*
 * Runs the player's on-screen console. It keeps a list of timestamped messages, draws them in a
 * resizable panel with a command line along the bottom edge, and turns each entered line into an
 * action. OnGUI calls handleConsole on each GUI pass. That method first lays out and paints the
 * panel from consoleDisplayMode and consoleScrollBack, then on Return reads UserCommand as a URL,
 * a slash command or chat text. Slash commands reach _user_marble, _user_camera, _config and
 * _environment through late-bound calls by name, so a member missing on those objects fails only
 * at run time. Update separately watches mouse movement to switch an active/AFK flag on two
 * timers, and start must run first because it loads every texture the panel draws.
 */
using System;
using System.IO;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityScript.Lang;

/// <summary>
/// Console, command line and activity tracker built on Base; the engine drives OnGUI and Update,
/// and start prepares the state both use.
/// </summary>
[Serializable]
public class User : Base
{
	/// <summary>
	/// Marble component that many commands act on, reached only through late-bound property reads
	/// and method calls by name.
	/// </summary>
	public Component _user_marble;

	/// <summary>
	/// Selects how validateCheatCode checks a code: while this still holds its initial value the
	/// check is handed to the marble, otherwise the provided code must equal this string exactly.
	/// </summary>
	private string sCheatCode = "password";

	/// <summary>
	/// Textures loaded in start from Resources; "On" variants mark the selected icon, "Off"
	/// variants the clickable ones.
	/// </summary>
	private Texture textureTransparentBlack;

	private Texture textureIconSettingsOn;

	private Texture textureIconSettingsOff;

	private Texture textureIconOptionsOn;

	private Texture textureIconOptionsOff;

	private Texture textureIconContactOn;

	private Texture textureIconContactOff;

	private Texture textureIconConsoleMinOff;

	private Texture textureIconConsoleMinOn;

	private Texture textureIconConsoleMedOff;

	private Texture textureIconConsoleMedOn;

	private Texture textureIconConsoleMaxOff;

	private Texture textureIconConsoleMaxOn;

	/// <summary>
	/// Read by start together with bInvokeSiteLogin to decide whether the login notice is shown.
	/// </summary>
	public bool bIsAuthenticated;

	private bool bShowLogin;

	private bool bIsAuthenticating;

	private float authenticationW = 250f;

	private float authenticationH = 125f;

	private string sUser = string.Empty;

	private string sPassword = string.Empty;

	public string sAuthKey = string.Empty;

	private float authHeartbeatLength = 5f;

	private float authHeartbeatNext;

	/// <summary>
	/// True while the mouse has moved between two activity checks; start sets it, isActive flips
	/// it, and Update uses it to pick which timer applies.
	/// </summary>
	public bool bIsActive;

	/// <summary>
	/// Mouse position at the previous activity check, starting at the origin; isActive compares the
	/// current position against it.
	/// </summary>
	private Vector3 lastMousePosition = Vector3.zero;

	/// <summary>
	/// Seconds between activity checks while active (1800 s is 30 minutes), so going AFK is noticed
	/// only at the next check after the mouse stops.
	/// </summary>
	private float activeHeartbeatLength = 1800f;

	private float activeHeartbeatNext;

	/// <summary>
	/// Seconds between checks while AFK, so a return to activity is noticed within a tenth of a
	/// second.
	/// </summary>
	private float inactiveHeartbeatLength = 0.1f;

	private float inactiveHeartbeatNext;

	private bool bNotifiedAboutRedsiplayingLogin;

	private bool bInvokeSiteLogin;

	/// <summary>
	/// Toggled by the first button in handleMainOptions; when true the column shows the options and
	/// contact rows as well.
	/// </summary>
	private bool bMainOptsExpanded;

	/// <summary>
	/// Row counter that handleMainOptions resets to 0 and bumps after each button; row n sits at y
	/// = n * (25 + 2).
	/// </summary>
	private int mainOptCount;

	private int mainOptWindowPadding = 2;

	private int mainOptButtonOffset = 2;

	private int mainOptWindowWidth = 25;

	private int mainOptWindowHeight = 25;

	private int mainOptButtonWidth = 21;

	private int mainOptButtonHeight = 21;

	/// <summary>
	/// Console size: 0 shows only the command line, 1 three message lines, 2 the lower half, 3 the
	/// whole screen.
	/// </summary>
	private int consoleDisplayMode = 1;

	private int consoleLineHeight = 20;

	private int consoleLinePadding = 2;

	/// <summary>
	/// Panel rectangle, recomputed from the mode on every handleConsole pass.
	/// </summary>
	private int consoleX;

	public int consoleY;

	private int consoleW;

	private int consoleH;

	/// <summary>
	/// Messages in arrival order, each already prefixed with a timestamp; the newest has the
	/// highest index.
	/// </summary>
	private UnityScript.Lang.Array consoleMessages = new UnityScript.Lang.Array();

	private int consoleScrollButtonW = 20;

	private int consoleScrollButtonH = 10;

	private int consoleScrollButtonP = 2;

	/// <summary>
	/// Lines scrolled up from the newest message; handleConsole clamps it between 0 and the message
	/// count minus the visible lines.
	/// </summary>
	private int consoleScrollBack;

	private int consoleExpandIconW = 10;

	private int consoleExpandPad = 2;

	/// <summary>
	/// Text in the command-line field; emptied after each Return.
	/// </summary>
	private string UserCommand = string.Empty;

	/// <summary>
	/// Queued command that replaces UserCommand on the first pass where bCommandTriggered is set.
	/// </summary>
	private string UserCommandTriggered = string.Empty;

	private bool bCommandTriggered;

	private string CaptureUserCommand = string.Empty;

	/// <summary>
	/// Command word of the current slash command, without the slash.
	/// </summary>
	private string SlashCommand = string.Empty;

	private int CLIHeight = 20;

	private int CLIPadding = 2;

	/// <summary>
	/// Scratch slots for a command's first argument as text, int or float; several cases set Arg1s
	/// to null first so a value from an earlier command is not reused.
	/// </summary>
	private string Arg1s;

	private int Arg1i;

	private float Arg1f;

	/// <summary>
	/// Writing at index length grows the array by one. The text gets the local time in 12-hour form
	/// plus a one-letter AM/PM mark, e.g. "03:07:45 P: hello", and non-string messages are joined
	/// through the runtime's dynamic + operator.
	/// </summary>
	public override void addConsoleMessage(object newMessage)
	{
		consoleMessages[consoleMessages.length] = RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.op_Addition(DateTime.Now.ToString("hh:mm:ss t"), ": "), newMessage);
	}

	/// <summary>
	/// Posts the version line, raises the login flag and notice when needed, loads all console and
	/// menu textures, marks the player active with the first check one full interval ahead, and
	/// asks _environment to load marbles.
	/// </summary>
	public override void start()
	{
		if (this._bDebug)
		{
			Debug.Log("--[ Loading User ]--");
		}
		addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", "System loaded (v", UnityRuntimeServices.Invoke(_config, "getVersion", new object[0], typeof(MonoBehaviour))), ").  See /help for more information."));
		// bShowLogin is set only when site login is requested and the user is not yet
		// authenticated; otherwise it keeps its earlier value.
		if (bInvokeSiteLogin && !bIsAuthenticated)
		{
			bShowLogin = true;
			addConsoleMessage("Please note : system will be mostly unavailable until you log-in.  See https://accounts.example for account management.");
		}
		// Each path is under a Resources folder, and each cast requires the loaded asset to be a
		// texture.
		textureTransparentBlack = (Texture)Resources.Load("Images/transparent_black");
		textureIconSettingsOn = (Texture)Resources.Load("Images/icon_settings_on");
		textureIconSettingsOff = (Texture)Resources.Load("Images/icon_settings_off");
		textureIconOptionsOn = (Texture)Resources.Load("Images/icon_options_on");
		textureIconOptionsOff = (Texture)Resources.Load("Images/icon_options_off");
		textureIconContactOn = (Texture)Resources.Load("Images/icon_contact_on");
		textureIconContactOff = (Texture)Resources.Load("Images/icon_contact_off");
		textureIconConsoleMinOff = (Texture)Resources.Load("Images/gui_console_min_off");
		textureIconConsoleMinOn = (Texture)Resources.Load("Images/gui_console_min_on");
		textureIconConsoleMedOff = (Texture)Resources.Load("Images/gui_console_med_off");
		textureIconConsoleMedOn = (Texture)Resources.Load("Images/gui_console_med_on");
		textureIconConsoleMaxOff = (Texture)Resources.Load("Images/gui_console_max_off");
		textureIconConsoleMaxOn = (Texture)Resources.Load("Images/gui_console_max_on");
		bIsActive = true;
		// The first activity check comes one full active interval after start.
		activeHeartbeatNext = Time.time + activeHeartbeatLength;
		UnityRuntimeServices.Invoke(_environment, "loadMarbles", new object[0], typeof(MonoBehaviour));
	}

	/// <summary>
	/// Drawing and command handling both live in handleConsole, so they run on every GUI event the
	/// engine sends, which can be several per frame.
	/// </summary>
	public override void OnGUI()
	{
		handleConsole();
	}

	public override void Update()
	{
		// Tells _user_camera each frame whether the pointer is over an EventSystem UI object.
		if (EventSystem.current.IsPointerOverGameObject())
		{
			RuntimeServices.SetProperty(_user_camera, "bMouseOverGUI", true);
		}
		else
		{
			RuntimeServices.SetProperty(_user_camera, "bMouseOverGUI", false);
		}
		// The active state is checked on the long timer and the AFK state on the short one. If
		// this first block turns the flag off, the second block can also run in the same frame;
		// with the mouse unchanged it only confirms AFK and posts nothing.
		if (bIsActive && !(Time.time <= activeHeartbeatNext))
		{
			isActive();
			activeHeartbeatNext = Time.time + activeHeartbeatLength;
		}
		if (!bIsActive && !(Time.time <= inactiveHeartbeatNext))
		{
			isActive();
			inactiveHeartbeatNext = Time.time + inactiveHeartbeatLength;
		}
	}

	/// <summary>
	/// Replaces the array rather than emptying it, then sets scroll-back to 1. In modes 1 to 3 the
	/// next draw clamps that back to 0, because the empty list has fewer messages than visible
	/// lines.
	/// </summary>
	public override void clearConsole()
	{
		consoleMessages = new UnityScript.Lang.Array();
		consoleScrollBack = 1;
	}

	/// <summary>
	/// Any mouse movement since the previous check means active and none means AFK. A message is
	/// posted only when the state changes, and the position is stored for the next comparison.
	/// </summary>
	public override void isActive()
	{
		if (Input.mousePosition != lastMousePosition)
		{
			if (!bIsActive)
			{
				addConsoleMessage("Your status is now active.");
			}
			bIsActive = true;
		}
		else
		{
			if (bIsActive)
			{
				addConsoleMessage("Your status is now AFK.");
			}
			bIsActive = false;
		}
		lastMousePosition = Input.mousePosition;
	}

	/// <summary>
	/// Draws a column of square buttons down the right edge, one row per mainOptCount. Collapsed,
	/// it shows only the settings toggle; expanded, the options and contact icons follow below.
	/// Each button is 25×25 at x = screen width - 27, with a 21×21 icon inset by 2 px, and clicking
	/// the first row flips bMainOptsExpanded, which takes effect on the next GUI pass.
	/// </summary>
	public override void handleMainOptions()
	{
		mainOptCount = 0;
		if (!bMainOptsExpanded)
		{
			if (GUI.Button(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount, mainOptWindowWidth, mainOptWindowHeight), string.Empty))
			{
				bMainOptsExpanded = true;
			}
			GUI.DrawTexture(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding + mainOptButtonOffset, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight), textureIconSettingsOff, ScaleMode.StretchToFill, true, 10f);
			mainOptCount++;
			// The collapsed state stops after one row.
			return;
		}
		if (GUI.Button(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount, mainOptWindowWidth, mainOptWindowHeight), string.Empty))
		{
			bMainOptsExpanded = false;
		}
		GUI.DrawTexture(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding + mainOptButtonOffset, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight), textureIconSettingsOn, ScaleMode.StretchToFill, true, 10f);
		mainOptCount++;
		// Clicks on the options and contact rows change no state in this method.
		GUI.Button(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount, mainOptWindowWidth, mainOptWindowHeight), string.Empty);
		GUI.DrawTexture(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding + mainOptButtonOffset, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight), textureIconOptionsOff, ScaleMode.StretchToFill, true, 10f);
		mainOptCount++;
		GUI.Button(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount, mainOptWindowWidth, mainOptWindowHeight), string.Empty);
		GUI.DrawTexture(new Rect(Screen.width - mainOptWindowWidth - mainOptWindowPadding + mainOptButtonOffset, mainOptWindowHeight * mainOptCount + mainOptWindowPadding * mainOptCount + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight), textureIconContactOff, ScaleMode.StretchToFill, true, 10f);
		mainOptCount++;
	}

	/// <summary>
	/// Stores the value as given. handleConsole lays out only 0 to 3, and /console rejects other
	/// numbers before calling this; for any other value the previous rectangle is reused.
	/// </summary>
	public override void setConsoleDisplayMode(int iMode)
	{
		consoleDisplayMode = iMode;
	}

	public override int getConsoleDisplayMode()
	{
		return consoleDisplayMode;
	}

	public override void handleConsole()
	{
		switch (getConsoleDisplayMode())
		{
		// Mode 0: the panel is only the command-line strip, 20 + 2*2 = 24 px tall, at the bottom.
		case 0:
			consoleX = 0;
			consoleY = Screen.height - (CLIHeight + CLIPadding * 2);
			consoleW = Screen.width;
			consoleH = Screen.height - (Screen.height - (CLIHeight + CLIPadding * 2));
			break;
		// Mode 1: the strip plus three 22 px lines, 24 + 66 = 90 px tall at y = height - 90.
		case 1:
			consoleX = 0;
			consoleY = Screen.height - (CLIHeight + CLIPadding * 2) - (consoleLineHeight * 3 + consoleLinePadding * 3);
			consoleW = Screen.width;
			consoleH = Screen.height - (Screen.height - (CLIHeight + CLIPadding * 2) - (consoleLineHeight * 3 + consoleLinePadding * 3));
			break;
		// Mode 2: the top edge is at half height and the height is the remainder, so an odd height
		// leaves no gap; e.g. 601 gives y 300 and height 301.
		case 2:
			consoleX = 0;
			consoleY = Screen.height / 2;
			consoleW = Screen.width;
			consoleH = Screen.height - Screen.height / 2;
			break;
		case 3:
			consoleX = 0;
			consoleY = 0;
			consoleW = Screen.width;
			consoleH = Screen.height;
			break;
		}
		GUI.Box(new Rect(consoleX, consoleY, consoleW, consoleH), string.Empty);
		// Mode 0 skips the message lines and the scroll and size controls.
		if (getConsoleDisplayMode() != 0)
		{
			int lineStep = consoleLineHeight + consoleLinePadding;
			// consoleH / lineStep is integer division before Floor, and one row is left for the
			// command line; in mode 1, 90 / 22 = 4, so 3 lines show.
			float visibleLines = Mathf.Floor(consoleH / lineStep) - 1f;
			float firstLine = consoleMessages.length - visibleLines - consoleScrollBack;
			if (!(firstLine >= 0f))
			{
				firstLine = 0f;
			}
			// Keeps the window inside the list when there are fewer messages than visible lines.
			float lastLine = firstLine + visibleLines;
			if (!(lastLine <= consoleMessages.length))
			{
				lastLine = consoleMessages.length;
			}
			int row = 0;
			for (float lineIndex = firstLine; lineIndex < lastLine; lineIndex += 1f)
			{
				int left = consoleX + consoleLinePadding;
				// Rows stack from the top of the panel, each 22 px below the last.
				int top = consoleY + consoleLinePadding * row + consoleLineHeight * row;
				int width = Screen.width - consoleLinePadding * 2;
				int height = consoleLineHeight;
				// Label is called late-bound because the stored messages are untyped objects.
				UnityRuntimeServices.Invoke(typeof(GUI), "Label", new object[2]
				{
					new Rect(left, top, width, height),
					consoleMessages[(int)lineIndex]
				}, typeof(MonoBehaviour));
				row++;
			}
			int optionsOffset = 0;
			// In mode 3 the panel starts at y 0, so the controls move down 21 + 2*2 = 25 px, one
			// main-options button with its insets.
			if (consoleDisplayMode == 3)
			{
				optionsOffset = mainOptButtonHeight + mainOptButtonOffset * 2;
			}
			// Three 10 px size icons sit left of the scroll column at 12 px steps. The current
			// mode's icon is drawn highlighted with no button, and the others are buttons that
			// switch to their mode.
			if (consoleDisplayMode == 1)
			{
				GUI.DrawTexture(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 3 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), textureIconConsoleMinOn, ScaleMode.StretchToFill, true);
			}
			else
			{
				if (GUI.Button(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 3 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), string.Empty))
				{
					setConsoleDisplayMode(1);
				}
				GUI.DrawTexture(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 3 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), textureIconConsoleMinOff, ScaleMode.StretchToFill, true);
			}
			if (consoleDisplayMode == 2)
			{
				GUI.DrawTexture(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 2 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), textureIconConsoleMedOn, ScaleMode.StretchToFill, true);
			}
			else
			{
				if (GUI.Button(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 2 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), string.Empty))
				{
					setConsoleDisplayMode(2);
				}
				GUI.DrawTexture(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 2 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), textureIconConsoleMedOff, ScaleMode.StretchToFill, true);
			}
			if (consoleDisplayMode == 3)
			{
				GUI.DrawTexture(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 1 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), textureIconConsoleMaxOn, ScaleMode.StretchToFill, true);
			}
			else
			{
				if (GUI.Button(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 1 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), string.Empty))
				{
					setConsoleDisplayMode(3);
				}
				GUI.DrawTexture(new Rect(Screen.width - (consoleExpandIconW + consoleExpandPad) * 1 - (consoleScrollButtonW + consoleScrollButtonP), consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonH, consoleScrollButtonH), textureIconConsoleMaxOff, ScaleMode.StretchToFill, true);
			}
			// The up arrow scrolls toward older messages; the down arrow, placed just above the
			// command-line strip, scrolls toward newer ones.
			if (GUI.Button(new Rect(Screen.width - consoleScrollButtonW - consoleScrollButtonP * 2, consoleY + consoleScrollButtonP + optionsOffset, consoleScrollButtonW, consoleScrollButtonH), "^"))
			{
				consoleScrollBack++;
			}
			if (GUI.Button(new Rect(Screen.width - consoleScrollButtonW - consoleScrollButtonP * 2, consoleY + consoleH - (CLIHeight + CLIPadding * 2) - (consoleScrollButtonH + consoleScrollButtonP * 2), consoleScrollButtonW, consoleScrollButtonH), "V"))
			{
				consoleScrollBack--;
			}
			// Each wheel movement changes scroll-back by exactly one line, whatever the wheel
			// amount: up adds one, down removes one.
			if (Input.GetAxis("Mouse ScrollWheel") != 0f)
			{
				consoleScrollBack += ((Input.GetAxis("Mouse ScrollWheel") > 0f) ? 1 : (-1));
			}
			// The upper bound keeps the first shown line from going before index 0, and the second
			// check lifts the value to at least 0; e.g. 2 messages with 3 visible give a bound of
			// -1, which then becomes 0.
			if (!(consoleScrollBack <= consoleMessages.length - visibleLines))
			{
				consoleScrollBack = (int)(consoleMessages.length - visibleLines);
			}
			if (consoleScrollBack < 0)
			{
				consoleScrollBack = 0;
			}
		}
		// A queued command is handled as if Return had been pressed.
		if (Event.current.keyCode == KeyCode.Return || bCommandTriggered)
		{
			if (bCommandTriggered)
			{
				// Clearing the flag and the queue makes the queued text run only once.
				UserCommand = UserCommandTriggered;
				bCommandTriggered = false;
				UserCommandTriggered = string.Empty;
			}
			if (UnityScript.Lang.Extensions.get_length(UserCommand) > 0)
			{
				if (UserCommand.Length > 8 && (UserCommand.Substring(0, 7) == "http://" || UserCommand.Substring(0, 8) == "https://"))
				{
					addConsoleMessage(RuntimeServices.op_Addition("Trying to load website: ", UserCommand));
					Application.OpenURL(UserCommand);
				}
				else if (UserCommand.Length > 1 && UserCommand.Substring(0, 1) == "/")
				{
					// Splitting on '/' puts the text after the first slash in parts[1], e.g.
					// "/skin red" gives "skin red"; text after any further slash is not read.
					string[] parts = UserCommand.Split('/');
					object commandArgs = null;
					// With a space, the words are split: word 0 becomes the command and later
					// words are arguments read by index. Without a space commandArgs stays null,
					// so argument lookups below throw and land in their catch blocks.
					if (parts[1].Contains(" "))
					{
						commandArgs = parts[1].Split(' ');
						object firstArg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
						{
							0
						});
						if (!(firstArg is string))
						{
							firstArg = RuntimeServices.Coerce(firstArg, typeof(string));
						}
						SlashCommand = (string)firstArg;
					}
					else
					{
						SlashCommand = parts[1];
					}
					// A command word that matches no case does nothing.
					if (SlashCommand != string.Empty)
					{
						switch (SlashCommand)
						{
						case "bubble":
							// bubble, shield and shell each flip the active state of one object
							// read from the marble, and do nothing when that object is null.
							if (!RuntimeServices.EqualityOperator(UnityRuntimeServices.GetProperty(_user_marble, "MarbleBubble"), null))
							{
								if (RuntimeServices.ToBool(UnityRuntimeServices.GetProperty(UnityRuntimeServices.GetProperty(_user_marble, "MarbleBubble"), "activeSelf")))
								{
									UnityRuntimeServices.Invoke(UnityRuntimeServices.GetProperty(_user_marble, "MarbleBubble"), "SetActive", new object[1] { false }, typeof(MonoBehaviour));
								}
								else
								{
									UnityRuntimeServices.Invoke(UnityRuntimeServices.GetProperty(_user_marble, "MarbleBubble"), "SetActive", new object[1] { true }, typeof(MonoBehaviour));
								}
							}
							break;
						case "fly":
							// The first argument must pass validateCheatCode before the marble's
							// flying toggle is called with it; a missing argument ends in the
							// error message.
							try
							{
								object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									1
								});
								if (!(arg is string))
								{
									arg = RuntimeServices.Coerce(arg, typeof(string));
								}
								Arg1s = (string)arg;
								if (RuntimeServices.ToBool(validateCheatCode(Arg1s)))
								{
									UnityRuntimeServices.Invoke(_user_marble, "toggleAllowedToFly", new object[1] { Arg1s }, typeof(MonoBehaviour));
								}
								else
								{
									addConsoleMessage("Cheat code incorrect.");
								}
							}
							catch (Exception)
							{
								addConsoleMessage("ERROR : Bad fly command");
							}
							break;
						// Only "lasthiscore" and "skin" are acted on, and any failure, including a
						// missing argument, is swallowed without a message.
						case "buy":
							try
							{
								object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									1
								});
								if (!(arg is string))
								{
									arg = RuntimeServices.Coerce(arg, typeof(string));
								}
								Arg1s = (string)arg;
								string item = Arg1s;
								if (!(item == "lasthiscore"))
								{
									if (item == "skin")
									{
										// The skin name is the third word, e.g. "/buy skin red"
										// passes "red".
										object skinName = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
										{
											2
										});
										UnityRuntimeServices.Invoke(_user_marble, "buySkin", new object[1] { skinName }, typeof(MonoBehaviour));
									}
								}
								else
								{
									// The price is 25 times the marble's high score, e.g. a high
									// score of 40 costs 1000; /listitems shows the same figure.
									object price = RuntimeServices.InvokeBinaryOperator("op_Multiply", UnityRuntimeServices.Invoke(_user_marble, "getHiScore", new object[0], typeof(MonoBehaviour)), 25);
									UnityRuntimeServices.Invoke(_user_marble, "buyLastHiScore", new object[1] { price }, typeof(MonoBehaviour));
								}
							}
							catch (Exception)
							{
							}
							break;
						case "clear":
							clearConsole();
							break;
						case "console":
							try
							{
								// The mode word goes through parseInt; 0 to 3 set the mode with a
								// matching message, and any other number reports a bad mode.
								Arg1i = RuntimeServices.UnboxInt32(UnityRuntimeServices.Invoke(typeof(UnityBuiltins), "parseInt", new object[1]
								{
									RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1] { 1 })
								}, typeof(MonoBehaviour)));
								switch (Arg1i)
								{
								case 0:
									addConsoleMessage("Hiding console.");
									setConsoleDisplayMode(Arg1i);
									break;
								case 1:
									addConsoleMessage("Setting console : Minimal");
									setConsoleDisplayMode(Arg1i);
									break;
								case 2:
									addConsoleMessage("Setting console : Half Screen");
									setConsoleDisplayMode(Arg1i);
									break;
								case 3:
									addConsoleMessage("Setting console : Full Screen");
									setConsoleDisplayMode(Arg1i);
									break;
								default:
									addConsoleMessage("ERROR : Bad console mode");
									break;
								}
							}
							catch (Exception)
							{
								addConsoleMessage("ERROR : Bad console mode");
							}
							break;
						case "debug":
							try
							{
								object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									1
								});
								if (!(arg is string))
								{
									arg = RuntimeServices.Coerce(arg, typeof(string));
								}
								Arg1s = (string)arg;
								string target = Arg1s;
								// Only "camera" is accepted as a target, and it toggles debugging
								// on _user_camera.
								if (!(target == "camera"))
								{
									addConsoleMessage("ERROR : Bad debug parameter");
								}
								else
								{
									UnityRuntimeServices.Invoke(_user_camera, "toggleDebug", new object[0], typeof(MonoBehaviour));
								}
							}
							catch (Exception)
							{
								addConsoleMessage("ERROR : Bad debug command");
							}
							break;
						case "effectsvolume":
							try
							{
								// The value is clamped to 0..1, e.g. 1.5 becomes 1; the message
								// shows the old volume, read before setEffectsVolume applies the
								// new one.
								Arg1f = Mathf.Clamp(RuntimeServices.UnboxSingle(UnityRuntimeServices.Invoke(typeof(UnityBuiltins), "parseFloat", new object[1]
								{
									RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1] { 1 })
								}, typeof(MonoBehaviour))), 0f, 1f);
								addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", "Setting effects volume (", UnityRuntimeServices.Invoke(_user_marble, "getEffectsVolume", new object[0], typeof(MonoBehaviour))), ") to : "), Arg1f));
								UnityRuntimeServices.Invoke(_user_marble, "setEffectsVolume", new object[1] { Arg1f }, typeof(MonoBehaviour));
							}
							catch (Exception)
							{
								addConsoleMessage("ERROR : Bad effectsvolume command");
							}
							break;
						case "gift":
							try
							{
								object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									1
								});
								if (!(arg is string))
								{
									arg = RuntimeServices.Coerce(arg, typeof(string));
								}
								Arg1s = (string)arg;
								object amount = UnityRuntimeServices.Invoke(typeof(UnityBuiltins), "parseInt", new object[1]
								{
									RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1] { 2 })
								}, typeof(MonoBehaviour));
								object recipient = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									3
								});
								// Only the "gold" currency acts, and other currencies do nothing.
								// The amount is the third word as an integer and must be above 0,
								// and the recipient is only the fourth word, so a name with spaces
								// passes just its first word.
								string currency = Arg1s;
								if (currency == "gold")
								{
									if (RuntimeServices.ToBool(RuntimeServices.InvokeBinaryOperator("op_GreaterThan", amount, 0)))
									{
										UnityRuntimeServices.Invoke(_user_marble, "giftGold", new object[2] { amount, recipient }, typeof(MonoBehaviour));
									}
									else
									{
										addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", "Cannot gift ", amount), " gold"));
									}
								}
							}
							catch (Exception)
							{
								addConsoleMessage("ERROR : Bad gift command");
							}
							break;
						case "gui":
							UnityRuntimeServices.Invoke(_config, "toggleGUI", new object[0], typeof(MonoBehaviour));
							break;
						case "help":
							addConsoleMessage("Help:");
							addConsoleMessage("-------------------------------");
							addConsoleMessage("/buy <item> [amount] - Buys [amount] of <item>");
							addConsoleMessage("/clear - Clear all console messages");
							addConsoleMessage("/console <mode> - Set console <mode> : (0) none, (1) 3 lines, (2) half screen, (3) full screen");
							addConsoleMessage("/effectsvolume <volume> - Set the effects volume (0.0 - 1.0)");
							addConsoleMessage("/gift gold <amount> <player name> - Gifts <amount> of gold to <player name>");
							addConsoleMessage("/gui - Toggle the user interface");
							addConsoleMessage("/help - Show this help dialogue");
							addConsoleMessage("/leaderboard - Show the current Leaderboard");
							addConsoleMessage("/listitems - List of items for sale");
							addConsoleMessage("/listmyskins - List of skins for use with '/skin'");
							addConsoleMessage("/listskins - List of skins and prices for use with '/skin' and '/buy skin'");
							addConsoleMessage("/logout - Log out of the game");
							addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", "/mousespeed <optional speed> - Get or Set the game mouse speed (", UnityRuntimeServices.GetProperty(_user_camera, "mouseSpeedMin")), " - "), UnityRuntimeServices.GetProperty(_user_camera, "mouseSpeedMax")), ")"));
							addConsoleMessage("/musicvolume <volume> - Set the background music volume (0.0 - 1.0)");
							addConsoleMessage("/mute - Toggle mute");
							addConsoleMessage("/quit - Quit the game");
							addConsoleMessage("/restart - Restart from the beginning");
							addConsoleMessage("/screenshot [name] - Take a screenshot (named [name])");
							addConsoleMessage("/shield - Add a shield around your marble");
							addConsoleMessage("/shell - Add a shell around your marble");
							addConsoleMessage("/skin <skin name> - Change the skin on your marble");
							addConsoleMessage("/suicide - Kill yourself and reset current score to 0");
							addConsoleMessage("/version - Get current game version");
							break;
						case "leaderboard":
							if (!(_user_marble == null))
							{
								// The loaded flag is cleared before the query is started.
								RuntimeServices.SetProperty(_user_marble, "bLeaderboardDataLoaded", false);
								UnityRuntimeServices.Invoke(_user_marble, "queryLeaderboard", new object[0], typeof(MonoBehaviour));
							}
							break;
						case "listitems":
							addConsoleMessage("Items for sale:");
							addConsoleMessage("-------------------------------");
							addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", "lasthiscore - Brings you back to your last Hi Score - ", RuntimeServices.InvokeBinaryOperator("op_Multiply", UnityRuntimeServices.Invoke(_user_marble, "getHiScore", new object[0], typeof(MonoBehaviour)), 25)), "g"));
							break;
						case "listmyskins":
							if (!(_user_marble == null))
							{
								UnityRuntimeServices.Invoke(_user_marble, "listMySkins", new object[0], typeof(MonoBehaviour));
							}
							break;
						case "listskins":
							if (!(_user_marble == null))
							{
								UnityRuntimeServices.Invoke(_user_marble, "listSkins", new object[0], typeof(MonoBehaviour));
							}
							break;
						case "logout":
							// Tears down the current environment and reloads marbles, the same
							// load start performs; a failure is posted and logged with this object
							// as context.
							addConsoleMessage("Logging out..");
							try
							{
								UnityRuntimeServices.Invoke(_environment, "destroyCurrentEnvironment", new object[0], typeof(MonoBehaviour));
								UnityRuntimeServices.Invoke(_environment, "loadMarbles", new object[0], typeof(MonoBehaviour));
							}
							catch (Exception ex)
							{
								addConsoleMessage("ERROR : Could not destroy current environment");
								Debug.LogException(ex, this);
							}
							break;
						case "mousespeed":
							// With no argument commandArgs is null and the current speed is
							// reported. With one, the value is clamped to the camera's own min and
							// max before it is set, and any exception is ignored.
							Arg1s = null;
							try
							{
								if (!RuntimeServices.EqualityOperator(null, commandArgs))
								{
									object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
									{
										1
									});
									if (!(arg is string))
									{
										arg = RuntimeServices.Coerce(arg, typeof(string));
									}
									Arg1s = (string)arg;
									if (null != Arg1s)
									{
										Arg1f = Mathf.Clamp(UnityBuiltins.parseFloat(Arg1s), RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(_user_camera, "mouseSpeedMin")), RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(_user_camera, "mouseSpeedMax")));
										addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", "Setting mouse speed (", UnityRuntimeServices.Invoke(_user_camera, "getMouseSpeed", new object[0], typeof(MonoBehaviour))), ") to : "), Arg1f));
										UnityRuntimeServices.Invoke(_user_camera, "setMouseSpeed", new object[2] { Arg1f, true }, typeof(MonoBehaviour));
									}
								}
								else
								{
									addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", "Mouse speed is set to: ", UnityRuntimeServices.Invoke(_user_camera, "getMouseSpeed", new object[0], typeof(MonoBehaviour))));
								}
							}
							catch (Exception)
							{
							}
							break;
						case "musicvolume":
							try
							{
								// Works like effectsvolume, but reads and sets the music volume.
								Arg1f = Mathf.Clamp(RuntimeServices.UnboxSingle(UnityRuntimeServices.Invoke(typeof(UnityBuiltins), "parseFloat", new object[1]
								{
									RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1] { 1 })
								}, typeof(MonoBehaviour))), 0f, 1f);
								addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", "Setting music volume (", UnityRuntimeServices.Invoke(_user_marble, "getMusicVolume", new object[0], typeof(MonoBehaviour))), ") to : "), Arg1f));
								UnityRuntimeServices.Invoke(_user_marble, "setMusicVolume", new object[1] { Arg1f }, typeof(MonoBehaviour));
							}
							catch (Exception)
							{
								addConsoleMessage("ERROR : Bad musicvolume command");
							}
							break;
						case "mute":
							UnityRuntimeServices.Invoke(_config, "toggleMute", new object[0], typeof(MonoBehaviour));
							break;
						case "previewskin":
							// If the argument is missing, the exception is swallowed and
							// previewMarbleSkin receives null.
							Arg1s = null;
							try
							{
								object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									1
								});
								if (!(arg is string))
								{
									arg = RuntimeServices.Coerce(arg, typeof(string));
								}
								Arg1s = (string)arg;
							}
							catch (Exception)
							{
							}
							if (!(_user_marble == null))
							{
								UnityRuntimeServices.Invoke(_user_marble, "previewMarbleSkin", new object[1] { Arg1s }, typeof(MonoBehaviour));
							}
							break;
						case "quit":
							try
							{
								Application.Quit();
							}
							catch (Exception)
							{
								addConsoleMessage("/quit is unsupported in editor mode");
							}
							break;
						case "restart":
							// /restart and /suicide make the same handlePlayerDeath(false) call.
							UnityRuntimeServices.Invoke(_user_marble, "handlePlayerDeath", new object[1] { false }, typeof(MonoBehaviour));
							break;
						case "screenshot":
						{
							// The default name is a local timestamp of year, month, day, hour,
							// minute and second; a first argument replaces it.
							string screenshotName = DateTime.Now.ToString("yyyy.MM.dd.HH.mm.ss");
							Arg1s = null;
							try
							{
								object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									1
								});
								if (!(arg is string))
								{
									arg = RuntimeServices.Coerce(arg, typeof(string));
								}
								Arg1s = (string)arg;
							}
							catch (Exception)
							{
							}
							if (null != Arg1s)
							{
								screenshotName = Arg1s;
							}
							// The folder is relative to the working directory and is created on
							// first use; the file becomes Screenshots/<name>.png.
							if (!Directory.Exists("Screenshots"))
							{
								Directory.CreateDirectory("Screenshots");
							}
							try
							{
								ScreenCapture.CaptureScreenshot(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Screenshots/", screenshotName), ".png"));
							}
							catch (Exception ex)
							{
								addConsoleMessage("ERROR : Could not write screenshot to disk");
								Debug.LogException(ex, this);
							}
							break;
						}
						case "shield":
							if (!RuntimeServices.EqualityOperator(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShield"), null))
							{
								if (RuntimeServices.ToBool(UnityRuntimeServices.GetProperty(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShield"), "activeSelf")))
								{
									UnityRuntimeServices.Invoke(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShield"), "SetActive", new object[1] { false }, typeof(MonoBehaviour));
								}
								else
								{
									UnityRuntimeServices.Invoke(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShield"), "SetActive", new object[1] { true }, typeof(MonoBehaviour));
								}
							}
							break;
						case "shell":
							if (!RuntimeServices.EqualityOperator(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShell"), null))
							{
								if (RuntimeServices.ToBool(UnityRuntimeServices.GetProperty(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShell"), "activeSelf")))
								{
									UnityRuntimeServices.Invoke(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShell"), "SetActive", new object[1] { false }, typeof(MonoBehaviour));
								}
								else
								{
									UnityRuntimeServices.Invoke(UnityRuntimeServices.GetProperty(_user_marble, "MarbleShell"), "SetActive", new object[1] { true }, typeof(MonoBehaviour));
								}
							}
							break;
						case "skin":
							Arg1s = null;
							try
							{
								object arg = RuntimeServices.GetSlice(commandArgs, string.Empty, new object[1]
								{
									1
								});
								if (!(arg is string))
								{
									arg = RuntimeServices.Coerce(arg, typeof(string));
								}
								Arg1s = (string)arg;
								if (null != Arg1s)
								{
									UnityRuntimeServices.Invoke(_user_marble, "setMarbleSkin", new object[2] { Arg1s, true }, typeof(MonoBehaviour));
								}
							}
							catch (Exception)
							{
							}
							break;
						case "suicide":
							UnityRuntimeServices.Invoke(_user_marble, "handlePlayerDeath", new object[1] { false }, typeof(MonoBehaviour));
							break;
						case "version":
							addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", "Current game version: ", UnityRuntimeServices.Invoke(_config, "getVersion", new object[0], typeof(MonoBehaviour))));
							break;
						}
					}
				}
				else if (!(UserCommand.Length > 1 && UserCommand.Substring(0, 1) == "@"))
				{
					addConsoleMessage(RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.InvokeBinaryOperator("op_Addition", UnityRuntimeServices.GetProperty(_user_marble, "playerName"), ": "), UserCommand));
				}
			}
			// After any Return the field is emptied, redrawn and unfocused, so keys go back to the
			// game.
			UserCommand = string.Empty;
			GUI.SetNextControlName("CLI");
			UserCommand = GUI.TextField(new Rect(CLIPadding, Screen.height - (CLIHeight + CLIPadding), Screen.width - CLIPadding * 2, CLIHeight), UserCommand);
			GUI.FocusControl(null);
		}
		else
		{
			GUI.SetNextControlName("CLI");
			UserCommand = GUI.TextField(new Rect(CLIPadding, Screen.height - (CLIHeight + CLIPadding), Screen.width - CLIPadding * 2, CLIHeight), UserCommand);
			// Backquote puts focus on the field and empties its text.
			if (Input.GetKeyDown(KeyCode.BackQuote))
			{
				GUI.FocusControl("CLI");
				UserCommand = string.Empty;
			}
		}
		// Focus is removed on every pass while Escape is held.
		if (Input.GetKey(KeyCode.Escape))
		{
			GUI.FocusControl(null);
		}
	}

	/// <summary>
	/// Returns an untyped result that the caller converts with ToBool. While sCheatCode keeps its
	/// initial value, the marble's verifyUserPasword decides; otherwise the provided string must
	/// equal sCheatCode exactly. Each call also posts progress lines to the console.
	/// </summary>
	[Boo.Lang.DuckTyped]
	public override object validateCheatCode(string sProvidedCheatCode)
	{
		object obj;
		addConsoleMessage("checking code.");
		if (sCheatCode == "password")
		{
			addConsoleMessage("mode: password");
			obj = UnityRuntimeServices.Invoke(_user_marble, "verifyUserPasword", new object[1] { sProvidedCheatCode }, typeof(MonoBehaviour));
		}
		else
		{
			addConsoleMessage("mode: actual code");
			obj = sProvidedCheatCode == sCheatCode;
		}
		return obj;
	}
}
