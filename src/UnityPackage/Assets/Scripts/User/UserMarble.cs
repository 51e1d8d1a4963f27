/*
 * Drives a player-controlled marble and keeps the player's account data in step with a web API.
 * Update turns key presses into flags and dodge timings. FixedUpdate turns those flags into
 * rigidbody forces, jumps, landings and falls, and OnGUI draws the login box, the scoreboard and
 * the leaderboard. Each server call is a coroutine that posts a form with the stored name and
 * password, waits for the reply and parses it by splitting on commas, colons and double quotes. A
 * successful authenticate sets bPlayerNameSet, which most requests need, and one busy flag per
 * request kind stops overlapping calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UserMarble : Base
{
    /// <summary>
    /// fLastPlatformY sets the death line: FixedUpdate resets the run once the marble's y drops
    /// more than 10 below it, so a platform at y 5 kills below -5.
    /// </summary>
    public float fCurrentPlatformY;
    public float fLastPlatformY;

    /// <summary>
    /// The login box position is recomputed on every OnGUI pass, so the 300 by 200 box stays
    /// centred when the screen size changes.
    /// </summary>
    float playerLoginX;
    float playerLoginY;
    float playerLoginW = 300f;
    float playerLoginH = 200f;
    float playerLoginTextH = 20f;
    float playerLoginTextP = 2f;
    /// <summary>
    /// Both are bound to the login fields and sent with every account request, so editing them
    /// after login changes what later requests send; playerName is only a copy taken when
    /// authentication succeeds.
    /// </summary>
    public string sPlayerName = string.Empty;
    public string sPassword = string.Empty;
    /// <summary>
    /// True while the auth request is in flight; OnGUI swaps the button for a status label, and
    /// authenticate ignores repeat calls while it is set.
    /// </summary>
    bool bIsLoggingIn = false;

    GameObject oLoginPanel;
    RectTransform loginPanelRectTransform;

    public bool bIsVerifyingUserPassword = false;

    /// <summary>
    /// bPlayerNameSet becomes true only in authenticate's success branch, and nothing in this class
    /// sets it back; it gates the scoreboard, isMoving and nearly every server request.
    /// </summary>
    int playerId = 0;
    public string playerName = string.Empty;
    public bool bPlayerNameSet = false;
    /// <summary>
    /// playerGold collects pickup rewards until depositGold() sends them, limboGold holds amounts
    /// whose deposit was skipped or failed, and serverGold is the balance the server last reported.
    /// The scoreboard shows serverGold plus playerGold and leaves out limboGold.
    /// </summary>
    int playerHiScore = 0;
    int playerGold = 0;
    int limboGold = 0;
    int serverGold = 0;
    public int pickupCount = 0;

    /// <summary>
    /// One flag per request kind: each coroutine sets its flag before the request and clears it
    /// after parsing, and a call made while the flag is set does nothing, except depositGold, which
    /// moves the amount into limboGold instead.
    /// </summary>
    bool bIsDepositingGold = false;
    bool bIsQueryingGold = false;
    bool bIsUpdatingHiScore = false;
    bool bIsQueryingHiScore = false;
    bool bIsQueryingLeaderboard = false;
    bool bIsQueryingEffectsVolume = false;
    bool bIsUpdatingEffectsVolume = false;
    bool bIsQueryingMusicVolume = false;
    bool bIsUpdatingMusicVolume = false;
    bool bIsQueryingMarbleSkin = false;
    bool bIsUpdatingMarbleSkin = false;
    bool bIsQueryingCurrentScore = false;
    bool bIsUpdatingCurrentScore = false;
    bool bIsGiftingGold = false;
    bool bIsQueryingSkins = false;
    bool bIsQueryingMySkins = false;
    bool bIsBuyingSkin = false;

    /// <summary>
    /// Limbo gold is retried every 5 seconds while movement is allowed, and the open leaderboard is
    /// refreshed every 5 seconds.
    /// </summary>
    float limboGoldHeartbeatLength = 5f;
    float limboGoldHeartbeatNext;
    float showLeaderboardHeartbeatLength = 5f;
    float showLeaderboardHeartbeatNext;
    bool bShowLeaderboard = false;

    /// <summary>
    /// Leaderboard rows are 22 high with 1 of padding, so row n starts at leaderboardY + 1 + 23n;
    /// row 10 starts at +231 and ends at +251, just past the 250-high box.
    /// </summary>
    float leaderboardX;
    float leaderboardY;
    float leaderboardW = 200f;
    float leaderboardH = 250f;
    float leaderboardTextHeight = 22f;
    float leaderboardTextPadding = 1;
    /// <summary>
    /// Created lazily inside OnGUI, where GUI.skin can be read, and reused after that.
    /// </summary>
    GUIStyle leaderboardTitleStyle;
    GUIStyle leaderboardScoreStyle;

    /// <summary>
    /// Ten name and score pairs filled by queryLeaderboard; before the first successful load they
    /// are null and the rows show only their rank prefix.
    /// </summary>
    string sLeaderboardPayload;
    string sLeaderboardName1;
    string sLeaderboardScore1;
    string sLeaderboardName2;
    string sLeaderboardScore2;
    string sLeaderboardName3;
    string sLeaderboardScore3;
    string sLeaderboardName4;
    string sLeaderboardScore4;
    string sLeaderboardName5;
    string sLeaderboardScore5;
    string sLeaderboardName6;
    string sLeaderboardScore6;
    string sLeaderboardName7;
    string sLeaderboardScore7;
    string sLeaderboardName8;
    string sLeaderboardScore8;
    string sLeaderboardName9;
    string sLeaderboardScore9;
    string sLeaderboardName10;
    string sLeaderboardScore10;
    /// <summary>
    /// Set true after the first parsed reply and not cleared in this class, so the "Loading .."
    /// label can only appear before the first load.
    /// </summary>
    public bool bLeaderboardDataLoaded = false;

    /// <summary>
    /// Filled in start; Update, FixedUpdate and the death and jump code read them without null
    /// checks, so start must run before those.
    /// </summary>
    private Rigidbody cachedRigidbody;
    private Transform cachedTransform;

    /// <summary>
    /// Update sets these flags on the frame a key goes down, and they are cleared when handled;
    /// space and F are consumed in FixedUpdate, which lets a press made between physics steps still
    /// reach the physics code.
    /// </summary>
    bool bForwardPressed = false;
    bool bLeftPressed = false;
    bool bRightPressed = false;
    bool bBackPressed = false;
    bool bAllowedToMove = false;
    /// <summary>
    /// FixedUpdate pushes with (movementForce + 12 × movement buff) × deltaTime, so the buff can
    /// add up to 12 × 75 = 900 to the base 225.
    /// </summary>
    public float movementForce = 225f;
    public int movementForceMaxBuff = 75;
    bool isMoving = false;
    bool bSpacebarPressed = false;
    bool bAllowedToFly = false;
    bool bFlyPressed = false;
    /// <summary>
    /// Jumps use jumpForce + 12 × jump buff in a single AddForce call, capped at 225 + 900 = 1125.
    /// </summary>
    public float jumpForce = 225f;
    public int jumpForceMaxBuff = 75;
    /// <summary>
    /// currentJump counts jumps since the last landing; the scoreboard shows jumpsAllowed minus
    /// currentJump, and jump stops counting at jumpsAllowed.
    /// </summary>
    public int jumpsAllowed = 4;
    bool bIsJumping = false;
    bool bAllowedToJump = false;
    string sAllowedToJump = "no";
    int currentJump = 0;
    /// <summary>
    /// A jump is allowed only while vertical velocity lies strictly between vertThreshDown and
    /// vertThreshUp, e.g. 1.0 passes but 3.0 while rising fast does not.
    /// </summary>
    public float vertThreshUp = 2.25f;
    public float vertThreshDown = -1.07f;

    /// <summary>
    /// Tracks the highest y reached; land sets it to the current y, and a death resets it to 0.
    /// </summary>
    float maxPlayerHeight = 0f;
    /// <summary>
    /// Double-tap dodge state: a second press of the same key counts as a dodge when it comes more
    /// than 0.13 and less than 0.18 seconds after the first, and more than 1.45 seconds after the
    /// last dodge.
    /// </summary>
    bool bDodgeForwardPressed = false;
    bool bDodgeLeftPressed = false;
    bool bDodgeRightPressed = false;
    bool bDodgeBackPressed = false;
    /// <summary>
    /// Start at 0, so the very first press of a key only counts as a dodge if it happens between
    /// 0.13 and 0.18 seconds of game time.
    /// </summary>
    float fForwardLastPressed;
    float fLeftLastPressed;
    float fRightLastPressed;
    float fBackLastPressed;
    float fLastDodged;
    float fDodgeDelayTime = 1.45f;
    float fDodgeDetectMin = .13f;
    float fDodgeDetectMax = .18f;

    /// <summary>
    /// audioSource plays one effect clip at a time, since each effect swaps its clip and calls
    /// Play; backgroundAudioSource loops the music. Both start at volume 0.
    /// </summary>
    AudioSource audioSource;
    AudioSource backgroundAudioSource;
    AudioClip soundJump;
    AudioClip soundLoseJump;
    AudioClip soundLand;
    AudioClip soundLemoncreamMelody;
    AudioClip soundPickup;

    /// <summary>
    /// marbleSkin is the skin last applied for real, not a preview. The two dictionaries are keyed
    /// by skin name; catalogue entries hold name, price and id, and owned entries hold name and id.
    /// </summary>
    string marbleSkin = string.Empty;
    Dictionary<string, string[]> marbleSkinsData = new Dictionary<string, string[]>();
    Dictionary<string, string[]> marbleMySkinsData = new Dictionary<string, string[]>();
    string marbleDefaultSkin = "green";
    /// <summary>
    /// A preview lasts 3 seconds; skinPreviewTimeStop 0 means the preview timer is not yet armed.
    /// </summary>
    float fSkinPreviewLength = 3f;
    bool bIsPreviewingSkin = false;
    float skinPreviewTimeStop;

    /// <summary>
    /// Update re-aims MarbleShield every frame when it is set.
    /// </summary>
    public GameObject MarbleShield;
    public Component marbleShield;
    public GameObject MarbleShell;
    public Component marbleShell;
    public GameObject MarbleBubble;
    public Component marbleBubble;

    string gameName = "Marbles";
    /// <summary>
    /// LateUpdate compares gameScore with lastGameScore once per frame to decide whether to send
    /// the current score.
    /// </summary>
    public int gameScore = 0;
    public int lastGameScore = 0;
    int gameHiScore = 0;
    /// <summary>
    /// Scoreboard rows are 20 high with 1.5 padding; the box is 21.5 × 6 + 1.5 = 130.5 high. X and
    /// Y are never assigned here, so the board sits at the top-left corner.
    /// </summary>
    float scoreBoardX;
    float scoreBoardY;
    float scoreBoardW = 150f;
    float scoreBoardTextHeight = 20f;
    float scoreBoardTextPadding = 1.5f;

    // Start is called before the first frame update
    public override void start ()
    {
        // Greets the player, caches components and clips, creates both audio sources muted, arms
        // the first limbo gold retry and calls the login setup hook.
        _user.addConsoleMessage ("Welcome to Marble Challenge.  Login to play!");
        _user.addConsoleMessage ("New?  Registration is simple: Pick a Name and Password and hit the \"Login / Register\" button!");

        // Store references to components for better performance
        cachedRigidbody = GetComponent<Rigidbody>();
        // Cached once so the per-frame code avoids repeated component lookups.
        cachedTransform = transform;

        // Cache audio clips
        soundJump = Resources.Load ("Audio/jump") as AudioClip;
        // Resources.Load returns null for a missing asset and the as cast yields null for a wrong
        // type, so a missing file leaves its clip null.
        soundLoseJump = Resources.Load ("Audio/lose_jump") as AudioClip;
        soundLand = Resources.Load ("Audio/land") as AudioClip;
        soundLemoncreamMelody = Resources.Load ("Audio/lemoncream_melody") as AudioClip;
        soundPickup = Resources.Load ("Audio/pickup") as AudioClip;

        // Added at runtime rather than expected on the prefab; volume 0 keeps effects silent until
        // the server value or setEffectsVolume sets it.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.volume = 0;

        // The music starts playing at once but stays inaudible at volume 0 until queryMusicVolume
        // or setMusicVolume raises it.
        backgroundAudioSource = gameObject.AddComponent<AudioSource>();
        backgroundAudioSource.clip = soundLemoncreamMelody;
        backgroundAudioSource.playOnAwake = true;
        backgroundAudioSource.volume = 0;
        backgroundAudioSource.loop = true;
        backgroundAudioSource.Play();

        // Stays green until queryMarbleSkin applies the skin stored on the server after login.
        marbleSkin = marbleDefaultSkin;

        // The first limbo retry falls due 5 seconds after start; Update re-arms it each time it
        // fires.
        limboGoldHeartbeatNext = Time.time + limboGoldHeartbeatLength;

        // The override below is empty here; the login box itself comes from OnGUI.
        setupMarbleLogin ();
    }

    /// <summary>
    /// Empty override; nothing else in this class calls it besides start.
    /// </summary>
    public override void setupMarbleLogin () {

    }

    /// <summary>
    /// Runs after every Update in a frame, so a score changed during the frame is sent once with
    /// its final value. If a send is still in flight, updateCurrentScore(int) skips, yet
    /// lastGameScore is updated anyway, so that value is not resent until the score changes again.
    /// </summary>
    public override void LateUpdate ()
    {
        if (lastGameScore != gameScore) updateCurrentScore ();

        // Recording the score here is what stops the same value being sent every frame.
        lastGameScore = gameScore;
    }

    // Scoreboard
    public override void OnGUI ()
    {
        // Draws nothing unless _config.bShowGUI() allows it; when logged in it draws the
        // scoreboard, otherwise the centred login box, and the leaderboard is drawn on top in
        // either case when it is open.
        if (_config.bShowGUI ()) {
            if (bPlayerNameSet) 
            {
                // Game data
                int gameScoreToDisplay = gameScore;
                // Negative scores are shown as 0 on the board only; the stored values keep their
                // sign.
                if (gameScoreToDisplay < 0) gameScoreToDisplay = 0;
                int gameHiScoreToDisplay = gameHiScore;
                if (gameHiScoreToDisplay < 0) gameHiScoreToDisplay = 0;
                // Includes gold picked up but not yet deposited, but not gold parked in limboGold.
                int goldBalance = serverGold + playerGold;
                // E.g. 4 allowed with 3 used shows 1.
                int jumpsRemaining = jumpsAllowed - currentJump;
                sAllowedToJump = "no";
                if (bAllowedToJump) sAllowedToJump = "yes";

                // Six rows sized by the text height and padding; each label below steps down by
                // one row height of 21.5.
                GUI.Box (new Rect (scoreBoardX, scoreBoardY, scoreBoardW, ((scoreBoardTextHeight + scoreBoardTextPadding) * 6) + scoreBoardTextPadding), string.Empty);
                GUI.Label (new Rect (scoreBoardX + scoreBoardTextPadding, scoreBoardY + scoreBoardTextPadding, scoreBoardW - (scoreBoardTextPadding * 2), scoreBoardTextHeight), playerName);
                GUI.Label (new Rect (scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 1), scoreBoardW - (scoreBoardTextPadding * 2), scoreBoardTextHeight), "Score: " + gameScoreToDisplay);
                GUI.Label (new Rect (scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 2), scoreBoardW - (scoreBoardTextPadding * 2), scoreBoardTextHeight), "Hi Score: " + gameHiScoreToDisplay);
                GUI.Label (new Rect (scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 3), scoreBoardW - (scoreBoardTextPadding * 2), scoreBoardTextHeight), "Gold: " + goldBalance);
                GUI.Label (new Rect (scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 4), scoreBoardW - (scoreBoardTextPadding * 2), scoreBoardTextHeight), "Jumps Remaining: " + jumpsRemaining);
                GUI.Label (new Rect (scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 5), scoreBoardW - (scoreBoardTextPadding * 2), scoreBoardTextHeight), "Allowed To Jump: " + sAllowedToJump);
            }
            else
            {
                // Screen.width / 2 is integer division before the float subtraction, e.g. a width
                // of 1920 gives 960 - 150 = 810.
                playerLoginX = Screen.width / 2 - (playerLoginW / 2);
                playerLoginY = Screen.height / 2 - (playerLoginH / 2);

                GUI.Box (new Rect (playerLoginX, playerLoginY, playerLoginW, playerLoginH), string.Empty);
                GUI.Label (new Rect (playerLoginX + 32, playerLoginY + 40, 100, 24), "Name");
                // The field caps input at 25 characters and returns the edited text each pass,
                // which is why it is assigned back.
                sPlayerName = GUI.TextField (new Rect (playerLoginX + 100, playerLoginY + 40, 150, 20), sPlayerName, 25);
                GUI.Label (new Rect (playerLoginX + 32, playerLoginY + 80, 100, 24), "Password");
                // The third argument is the mask character; the field also caps input at 25
                // characters.
                sPassword = GUI.PasswordField (new Rect (playerLoginX + 100, playerLoginY + 80, 150, 20), sPassword, "*"[0], 25);

                // While a login request is pending the button is replaced by a label, so it cannot
                // be clicked twice.
                if (!bIsLoggingIn)
                {
                    if (GUI.Button (new Rect (playerLoginX + 100, playerLoginY + 140, 150, 20), "Login / Register"))
                    {
                        // authenticate reads sPlayerName and sPassword when it builds its form, so
                        // what is typed at click time is what gets sent.
                        StartCoroutine (authenticate ());
                    }
                }
                else
                {
                    GUI.Label (new Rect (playerLoginX + 100, playerLoginY + 140, 150, 20), "Contacting Game Server ..");
                }
            }
        
            // bShowLeaderboard is only set by queryLeaderboard, which needs a logged-in player.
            if (bShowLeaderboard)
            {
                // Copies the skin's label style so the alignment change does not affect other
                // labels.
                if (leaderboardTitleStyle == null)
                {
                    leaderboardTitleStyle = new GUIStyle (GUI.skin.GetStyle ("Label"));
                    leaderboardTitleStyle.alignment = TextAnchor.MiddleCenter;
                }
                if (leaderboardScoreStyle == null)
                {
                    leaderboardScoreStyle = new GUIStyle (GUI.skin.GetStyle ("Label"));
                    leaderboardScoreStyle.alignment = TextAnchor.MiddleRight;
                }

                // Centred the same way as the login box; with a 1080 high screen the top is 540 -
                // 125 = 415.
                leaderboardX = Screen.width / 2 - (leaderboardW / 2);
                leaderboardY = Screen.height / 2 - (leaderboardH / 2);

                GUI.Box (new Rect (leaderboardX, leaderboardY, leaderboardW, leaderboardH), string.Empty);
                GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding, leaderboardW - (leaderboardTextPadding * 2), leaderboardTextHeight - (leaderboardTextPadding * 2)), "Leaderboard", leaderboardTitleStyle);
                // The close button sits in the top-right corner, 20 wide and inset by the padding.
                // Closing the board also stops the refresh in Update, which only runs while
                // bShowLeaderboard is true, and lets the marble move again.
                if (GUI.Button (new Rect (Screen.width / 2 + leaderboardW / 2 - leaderboardTextPadding - 20, leaderboardY + leaderboardTextPadding, 20, 20), "X"))
                {
                    bAllowedToMove = true;
                    bShowLeaderboard = false;
                }

                // Once data has loaded, later refreshes keep drawing the previous rows instead of
                // the loading label.
                if (bIsQueryingLeaderboard && !bLeaderboardDataLoaded)
                {
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, Screen.height / 2 - leaderboardTextHeight / 2, leaderboardW - (leaderboardTextPadding * 2), leaderboardTextHeight - (leaderboardTextPadding * 2)), "Loading ..", leaderboardTitleStyle);
                }
                else
                {
                    // Each row splits the inner width of 198 into two 99-wide halves: the rank and
                    // name on the left and the right-aligned score on the right, all at the row
                    // height minus twice the padding.
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 1), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#1 - " + sLeaderboardName1);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 1), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore1, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 2), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#2 - " + sLeaderboardName2);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 2), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore2, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 3), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#3 - " + sLeaderboardName3);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 3), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore3, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 4), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#4 - " + sLeaderboardName4);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 4), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore4, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 5), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#5 - " + sLeaderboardName5);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 5), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore5, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 6), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#6 - " + sLeaderboardName6);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 6), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore6, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 7), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#7 - " + sLeaderboardName7);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 7), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore7, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 8), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#8 - " + sLeaderboardName8);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 8), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore8, leaderboardScoreStyle);

                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 9), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#9 - " + sLeaderboardName9);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 9), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore9, leaderboardScoreStyle);

                    // The tenth row, placed 10 row heights down, is the last slot filled by
                    // queryLeaderboard.
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 10), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), "#10 - " + sLeaderboardName10);
                    GUI.Label (new Rect (leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding * 2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 10), (leaderboardW - (leaderboardTextPadding * 2)) / 2, leaderboardTextHeight - (leaderboardTextPadding * 2)), sLeaderboardScore10, leaderboardScoreStyle);
                }
            }
        }
    }

    // Update is called once every game tick
    public override void Update()
    {
    
        // Key handling, jump eligibility and the limbo retry all stop while bAllowedToMove is
        // false: before login, while the leaderboard is open and during a skin preview. The
        // leaderboard refresh and the preview timer below still run.
        if (bAllowedToMove)
        {
            // GetKeyDown is true only on the frame the key goes down, so holding a key sets each
            // flag once.
            if (!bForwardPressed && bAllowedToMove && Input.GetKeyDown ("w")) bForwardPressed = true;
            if (!bLeftPressed && bAllowedToMove && Input.GetKeyDown ("a")) bLeftPressed = true;
            if (!bRightPressed && bAllowedToMove && Input.GetKeyDown ("d")) bRightPressed = true;
            if (!bBackPressed && bAllowedToMove && Input.GetKeyDown ("s")) bBackPressed = true;
            // fNow is the time since the last dodge and fNowDelta the time since the previous
            // press of the same key.
            float fNow = 0;
            float fNowDelta;
            if (bForwardPressed)
            {
                // Example: W pressed at 10.00 and again at 10.15 gives a delta of 0.15, inside the
                // window, so a forward dodge fires if the last dodge was before 8.55. The press
                // time is stored either way, so the next tap is timed from this one.
                fNowDelta = Time.time - fForwardLastPressed;
                fNow = Time.time - fLastDodged;
                if (fNowDelta > fDodgeDetectMin && fNowDelta < fDodgeDetectMax && fNow > fDodgeDelayTime)
                {
                    _user.addConsoleMessage ("Forward dodge detected");
                    bDodgeForwardPressed = true;
                    fLastDodged = Time.time;
                }
                // Recording the press after the check is what lets the next press compare against
                // this one.
                fForwardLastPressed = Time.time;
                bForwardPressed = false;
            }
            if (bBackPressed)
            {
                fNowDelta = Time.time - fBackLastPressed;
                fNow = Time.time - fLastDodged;
                if (fNowDelta > fDodgeDetectMin && fNowDelta < fDodgeDetectMax && fNow > fDodgeDelayTime)
                {
                    _user.addConsoleMessage ("Back dodge detected");
                    bDodgeBackPressed = true;
                    fLastDodged = Time.time;
                }
                fBackLastPressed = Time.time;
                bBackPressed = false;
            }
            if (bLeftPressed)
            {
                fNowDelta = Time.time - fLeftLastPressed;
                fNow = Time.time - fLastDodged;
                if (fNowDelta > fDodgeDetectMin && fNowDelta < fDodgeDetectMax && fNow > fDodgeDelayTime)
                {
                    _user.addConsoleMessage ("Left dodge detected");
                    bDodgeLeftPressed = true;
                    fLastDodged = Time.time;
                }
                fLeftLastPressed = Time.time;
                bLeftPressed = false;
            }
            if (bRightPressed)
            {
                fNowDelta = Time.time - fRightLastPressed;
                fNow = Time.time - fLastDodged;
                if (fNowDelta > fDodgeDetectMin && fNowDelta < fDodgeDetectMax && fNow > fDodgeDelayTime)
                {
                    _user.addConsoleMessage ("Right dodge detected");
                    bDodgeRightPressed = true;
                    fLastDodged = Time.time;
                }
                fRightLastPressed = Time.time;
                bRightPressed = false;
            }
        
            // Recomputed every frame; e.g. a vertical velocity of 1.0 with 2 of 4 jumps used
            // allows a jump, while 3.0 or 4 used jumps does not.
            if (cachedRigidbody.velocity.y < vertThreshUp && cachedRigidbody.velocity.y > vertThreshDown && currentJump < jumpsAllowed)
            {
                bAllowedToJump = true;
            }
            else
            {
                bAllowedToJump = false;
            }
        
            // Uses raw axes so smoothing does not keep the marble pushing after release; a
            // combined magnitude above 0.1 counts as moving, and only a logged-in player can move.
            if (bPlayerNameSet && Mathf.Abs(Input.GetAxisRaw("Vertical")) + Mathf.Abs (Input.GetAxisRaw("Horizontal")) > .1f) isMoving = true;
            else isMoving = false;
            // Handled and cleared in FixedUpdate, which calls jump.
            if (!bSpacebarPressed && bAllowedToMove && Input.GetKeyDown ("space")) bSpacebarPressed = true;
            // Only honoured after toggleAllowedToFly has granted flight; FixedUpdate then flips
            // gravity.
            if (Input.GetKeyDown ("f") && bAllowedToFly) bFlyPressed = true;
        
            // Limbo gold deposit
            if (Time.time > limboGoldHeartbeatNext)
            {
                limboGoldHeartbeatNext = Time.time + limboGoldHeartbeatLength;
                // Zeroing right after starting the coroutine is what keeps the amount from being
                // sent twice.
                if (limboGold != 0)
                {
                    StartCoroutine (depositGold (limboGold));
                    limboGold = 0;
                }
            }
        }
        
        // Leaderboard 
        if (bShowLeaderboard && Time.time > showLeaderboardHeartbeatNext)
        {
            showLeaderboardHeartbeatNext = Time.time + showLeaderboardHeartbeatLength;
            StartCoroutine (queryLeaderboard ());
        }
    
        // While a preview runs, movement and jumping are forced off every frame. The timer is
        // armed on the first frame, and after 3 seconds the saved skin is applied again without
        // being persisted, then movement and jumping are set back on unconditionally.
        if (bIsPreviewingSkin)
        {
            if (bAllowedToMove) bAllowedToMove = false;
            if (bAllowedToJump) bAllowedToJump = false;
            if (skinPreviewTimeStop == 0) skinPreviewTimeStop = Time.time + fSkinPreviewLength;
            if (Time.time > skinPreviewTimeStop)
            {   
                // Call setMarbleSkin on self
                StartCoroutine (setMarbleSkin (marbleSkin, false));

                bAllowedToMove = true;
                bAllowedToJump = true;
                bIsPreviewingSkin = false;
                skinPreviewTimeStop = 0;
            }
        }
    
        // Keep shields rotation fixed at original orientation
        if (MarbleShield != null) MarbleShield.transform.rotation = Quaternion.LookRotation(_Environment.transform.forward, _Environment.transform.up);
    }

    /// <summary>
    /// Physics step: applies flight toggles, movement force, dodges and jumps, detects landings and
    /// falls, all only while movement is allowed.
    /// </summary>
    public override void FixedUpdate()
    {
        if (bAllowedToMove)
        {
            // Flight means gravity off; each F press flips useGravity and reports the new mode.
            if (bFlyPressed)
            {
                bFlyPressed = false;
                if (cachedRigidbody.useGravity == true)
                {
                    cachedRigidbody.useGravity = false;
                    _user.addConsoleMessage ("Flying.");
                }
                else
                {
                    cachedRigidbody.useGravity = true;
                    _user.addConsoleMessage ("Falling.");
                }
            }

            // Movement
            float horizontal = Input.GetAxis ("Horizontal");
            float vertical = Input.GetAxis ("Vertical");
            Vector3 push = new Vector3 (horizontal, 0, vertical);
            Vector3 move = new Vector3(0,0,0);
            Vector3 right;
            Vector3 forward;
            float moveHorizontal;
            float moveVertical;

            // isMoving comes from Update, so a logged-out player never gets pushed.
            if (isMoving)
            {
                // Grounded movement
                if (cachedRigidbody.useGravity)
                {
                    // The camera's forward is flattened onto the ground plane and normalised, so
                    // looking up or down does not slow the marble. A camera looking straight down
                    // flattens to zero, which Unity's normalized leaves as zero, and no push
                    // results.
                    forward = _user_camera.transform.TransformDirection(Vector3.forward);
                    forward.y = 0;
                    forward = forward.normalized;
                    // (z, 0, -x) turns forward 90 degrees around the vertical axis; a camera
                    // facing (0, 0, 1) gives a right vector of (1, 0, 0).
                    right = new Vector3(forward.z, 0, -forward.x);
                    moveHorizontal = Input.GetAxis("Horizontal");
                    moveVertical = Input.GetAxis("Vertical");
                    move = (moveHorizontal * right) + (moveVertical * forward);
                }
                // Flight movement
                else
                {
                    // In flight the push always follows the camera's full forward direction,
                    // vertical part included, whichever movement key is held.
                    move = _user_camera.transform.TransformDirection(Vector3.forward);
                }

                // In FixedUpdate deltaTime is the fixed step; at 10 pickups the force is (225 +
                // 120) × deltaTime, about 6.9 per step with a 0.02 s step.
                cachedRigidbody.AddForce(move * (movementForce + (getMovementForceBuff() * 12)) * Time.deltaTime);
            }
        
            // Cleared before the call so the dodge runs once per detection.
            if (bDodgeForwardPressed)
            {
                bDodgeForwardPressed = false;
                dodgeForward ();
            }
        
            // A pending jump takes priority; the landing check only runs on steps without a jump
            // press.
            if (bSpacebarPressed)
            {
                bSpacebarPressed = false;
                jump ();
            }
            else if (currentJump > 0)
            {
                // A near-zero vertical velocity after at least one jump counts as touching down,
                // which resets the jump count through land.
                if (cachedRigidbody.velocity.y < 0.0001f && cachedRigidbody.velocity.y > -0.0001f && currentJump > 0) land ();
            }

            // Recorded every physics step so the peak height is kept until land or death resets
            // it.
            if (cachedTransform.position.y > maxPlayerHeight) maxPlayerHeight = cachedTransform.position.y;
            // Falling more than 10 units below the last platform ends the run with the leaderboard
            // shown.
            if (cachedTransform.position.y < fLastPlatformY - 10) handlePlayerDeath ();
        
            if (bDodgeForwardPressed) bDodgeForwardPressed = false;
        }
    }

    /// <summary>
    /// Empty in this class; FixedUpdate calls it when a forward double tap is detected.
    /// </summary>
    public override void dodgeForward()
    {
    }

    public override void OnCollisionEnter (Collision collision)
    {
    }

    public override void OnTriggerEnter (Collider collider)
    {
    }

    /// <summary>
    /// Shares the effects source, so a pickup cuts off a jump or land sound that is still playing;
    /// nothing plays while muted.
    /// </summary>
    public override void playSoundPickup ()
    {
        if (!_config.bMuteAudio)
        {
            audioSource.clip = soundPickup;
            audioSource.Play ();
        }
    }

    public override void playBackgroundMusic ()
    {
        backgroundAudioSource.Play ();
    }

    public override void stopBackgroundMusic ()
    {
        backgroundAudioSource.Stop ();
    }

    /// <summary>
    /// The volume applies immediately but is only saved when logged in; updateEffectsVolume reads
    /// audioSource.volume at send time.
    /// </summary>
    public override void setEffectsVolume (float volume) {
        audioSource.volume = volume;
        if (bPlayerNameSet) StartCoroutine (updateEffectsVolume ());
    }

    public override bool isMusicPlaying () {
        return backgroundAudioSource.isPlaying;
    }

    public override float getEffectsVolume () {
        return audioSource.volume;
    }

    /// <summary>
    /// A volume of 0 stops the music and any other value restarts it if stopped; the value is saved
    /// to the server only when logged in.
    /// </summary>
    public override void setMusicVolume (float volume) {
        backgroundAudioSource.volume = volume;
        if (volume == 0)
        {
            stopBackgroundMusic ();
        }
        else
        {
            if (!isMusicPlaying ()) playBackgroundMusic ();
        }
        if (bPlayerNameSet) StartCoroutine (updateMusicVolume ());
    }

    public override float getMusicVolume () {
        return backgroundAudioSource.volume;
    }

    /// <summary>
    /// Refreshes both skin lists and waits for them before checking. An empty name does nothing,
    /// and green needs no ownership.
    /// </summary>
    public override IEnumerator setMarbleSkin (string skin, bool bUpdateAPI) {
        // An unknown name first falls back to green and still goes through the ownership check
        // below.
        if (skin != string.Empty)
        {
            // If a catalogue request is already running, querySkins returns at once and the check
            // uses the previous dictionary contents; the same holds for queryMySkins.
            yield return StartCoroutine (querySkins ());
            yield return StartCoroutine (queryMySkins ());
            if (!marbleSkinsData.ContainsKey (skin))
            {
                _user.addConsoleMessage ("Invalid skin.");
                GetComponent<Renderer> ().material = Resources.Load ("Materials/skin_green") as Material;
                marbleSkin = "green";
            }
            // Owned skins come from marbleMySkinsData, which queryMySkins leaves unchanged when
            // the player is logged out.
            if (skin != "green" && !marbleMySkinsData.ContainsKey (skin))
            {
                _user.addConsoleMessage ("You must buy skins before using them (/buy skin " + skin + ").");
            }
            else
            {
                // Materials are looked up by the name skin_ plus the skin name; bUpdateAPI decides
                // whether the choice is also saved on the server.
                GetComponent<Renderer> ().material = Resources.Load ("Materials/skin_" + skin) as Material;
                marbleSkin = skin;
                if (bUpdateAPI) StartCoroutine (updateMarbleSkin ());
            }
        }
    }

    /// <summary>
    /// Checks the catalogue only, not ownership, so unbought skins can be tried; Update restores
    /// the saved skin after the preview length.
    /// </summary>
    public override IEnumerator previewMarbleSkin (string skin) {
        if (bPlayerNameSet)
        {
            yield return StartCoroutine (querySkins ());
            if (!marbleSkinsData.ContainsKey (skin))
            {
                _user.addConsoleMessage ("Invalid skin.");
            }
            else
            {
                // Startup a preview; a timer will reset skin after configuration time
                bIsPreviewingSkin = true;
                // Sets the material directly without touching marbleSkin, which is what lets the
                // timer in Update restore the real skin.
                GetComponent<Renderer> ().material = Resources.Load ("Materials/skin_" + skin) as Material;
            }
        }
        else
        {
            _user.addConsoleMessage ("You must be logged in to preview skins.");
        }
    }

    public override string getMarbleSkin () {
        return marbleSkin;
    }

    /// <summary>
    /// A death from falling shows the leaderboard.
    /// </summary>
    public override void handlePlayerDeath() {
        handlePlayerDeath (true);
    }

    /// <summary>
    /// Resets the run: land plays the landing sound and clears the jump count, then the height,
    /// trial, score, pickups, position and velocities are reset.
    /// </summary>
    public override void handlePlayerDeath(bool show_leaderboard) {
        // land sets maxPlayerHeight from the old position; the next line overwrites it with 0.
        land ();
        maxPlayerHeight = 0;
        // Destroys and recreates the environment's trial through _environment.
        _environment.destroyMarbleTrial();
        _environment.createMarbleTrial(true);
        // LateUpdate sees the change and sends 0 to the server unless a score send is still
        // pending.
        gameScore = 0;
        pickupCount = 0;
        // Zeroing both velocities stops the marble from keeping its fall speed after the teleport
        // to the origin.
        cachedTransform.position = new Vector3 (0, 0f, 0);
        cachedRigidbody.velocity = Vector3.zero;
        cachedRigidbody.angularVelocity = Vector3.zero;
        // Opening the leaderboard freezes movement until the player closes it; queryLeaderboard
        // does nothing for a logged-out player.
        if (show_leaderboard)
        {
            bAllowedToMove = false;
            StartCoroutine (queryLeaderboard ());
        }
        // Calls _config.showGUI() after every reset, whichever branch ran.
        _config.showGUI();
    }

    /// <summary>
    /// Needs a logged-in player below their hi score and enough server gold; pickups not yet
    /// deposited are not counted.
    /// </summary>
    public override IEnumerator buyLastHiScore(int cost) {
        if (bPlayerNameSet && gameScore < gameHiScore)
        {
            // Example: serverGold 40 with cost 25 passes, and depositGold(-25) then asks the
            // server to subtract the cost.
            if (serverGold >= cost)
            {
                _user.addConsoleMessage ("Buying last Hi Score..");
                // Waits for the deposit, but the reset below runs whatever the outcome; a skipped
                // or failed deposit leaves -cost in limboGold for the heartbeat to retry.
                yield return StartCoroutine (depositGold (-cost));
                handlePlayerDeath(false);
                // Simulate reset floor (hopefully this holds since the game doesn't handlePlayerDeath until the player falls below a certain point)
                gameScore = gameHiScore;
                // Pickup count is restored with the score so the movement and jump buffs match the
                // restored run.
                pickupCount = gameHiScore;
                _user.addConsoleMessage ("Successfully purchased last Hi Score!");
            }
            else
            {
                _user.addConsoleMessage ("Not enough gold to purchase last Hi Score!");
            }
        }
        else if (gameScore == gameHiScore)
        {
            // Reached also when logged out, e.g. both scores are 0 before login; any other case
            // prints nothing.
            _user.addConsoleMessage ("You are already at your highest score!");
        }
    }

    /// <summary>
    /// Needs a logged-in player; the catalogue is refreshed first so the price check uses current
    /// data.
    /// </summary>
    public override IEnumerator buySkin(string skin) {
        if (bPlayerNameSet)
        {
            yield return StartCoroutine (querySkins ());
            if (!marbleSkinsData.ContainsKey (skin))
            {
                _user.addConsoleMessage ("Invalid skin.");
            }
            else if (serverGold >= int.Parse (marbleSkinsData[skin][1]))
            {
                // The price is field 1 of the catalogue entry parsed with int.Parse, and the check
                // uses serverGold only.
                _user.addConsoleMessage ("Buying skin " + skin + "..");
                // The busy check comes after the message, so a second call during a purchase
                // prints it but sends nothing.
                if (!bIsBuyingSkin)
                {
                    bIsBuyingSkin = true;

                    WWWForm WWWForm = new WWWForm();
                    WWWForm.AddField ("api_key", _config.marbleAPIKey);
                    WWWForm.AddField ("player_name", sPlayerName);
                    WWWForm.AddField ("password", sPassword);
                    WWWForm.AddField ("skin", skin);
                    Dictionary<string, string> WWWHeaders = WWWForm.headers;
                    byte[] WWWData = WWWForm.data;

                    // Sends the player's name, password and the skin name; the server decides
                    // whether the purchase succeeds.
                    WWW WWWVerify = new WWW("https://game-api.example/APIMarble/buy_marble_skin/", WWWData, WWWHeaders);

                    yield return WWWVerify;

                    string sVerifyOutput = WWWVerify.text;
                    // Replies are parsed by splitting: the text before the first comma, split on
                    // colons, must have "1" as its second piece to count as success; an empty
                    // first piece skips parsing altogether.
                    string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
                    if (sParsedOutputVerify[0].Length > 0)
                    {
                        string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                        // e.g. a first piece whose text after the first colon is exactly "1"
                        // passes, while "0" or a missing colon fails.
                        if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                        {
                            _user.addConsoleMessage ("Skin '" + skin + "' purchased successfully!  Do '/skin " + skin + "' to use.");
                            StartCoroutine (queryGold ());
                        }
                        else
                        {
                            _user.addConsoleMessage ("Purchase failed.");
                        }

                        // Splitting on double quotes puts the text between the fifth and sixth
                        // quote at index 5; when present it is shown as a server message, on
                        // success or failure.
                        string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                        if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                    }
                    // Cleared after parsing on every path that sent a request.
                    bIsBuyingSkin = false;
                }
            }
            else
            {
                _user.addConsoleMessage ("Not enough gold to purchase skin '" + skin + "'!");
            }
        }
        else
        {
            _user.addConsoleMessage ("You must be logged in before purchasing skins.");
        }
    }

    /// <summary>
    /// Needs a logged-in player and checks the amount against serverGold; gifting to yourself is
    /// refused by an exact, case-sensitive comparison with sPlayerName.
    /// </summary>
    public override void giftGold(int amount, string recipient) {
        if (bPlayerNameSet)
        {
            if (serverGold >= amount)
            {
                if (recipient != sPlayerName)
                {
                    StartCoroutine (depositGoldAsGift (amount, recipient));
                }
                else
                {
                    _user.addConsoleMessage ("Cannot gift gold to yourself!");
                }
            }
            else
            {
                _user.addConsoleMessage ("Not enough gold to give " + amount + "!");
            }
        }
    }

    /// <summary>
    /// object.Equals uses string equality when both sides are strings, so only a string with the
    /// same characters matches; a null or a non-string argument never matches a stored empty
    /// string.
    /// </summary>
    public override bool verifyUserPasword(object sProvidedPassword) {
        return object.Equals (sProvidedPassword, sPassword);
    }

    /// <summary>
    /// Posts the typed name and password; on success it logs the player in, starts the profile
    /// queries and unmutes, otherwise it reports the failure.
    /// </summary>
    public override IEnumerator authenticate()
    {
        // Also guarded in OnGUI, so a second click during a pending login cannot start another
        // request.
        if (!bIsLoggingIn)
        {
            bIsLoggingIn = true;

            WWWForm WWWForm = new WWWForm ();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW ("https://game-api.example/APIMarble/auth/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            // Same success test as the other requests: the second colon-separated piece of the
            // first comma-separated field must equal "1".
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[] { ","[0] });
            if (sParsedOutputVerify [0].Length > 0) 
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify [0].Split (new char[] { ":" [0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess [1].Length > 0 && sParsedOutputSuccess [1] == "1")
                {
                    // playerName is copied only here, and bPlayerNameSet from this point unlocks
                    // movement, the scoreboard and every account request.
                    playerName = sPlayerName;
                    bPlayerNameSet = true;
                    bAllowedToMove = true;

                    _user.addConsoleMessage ("Welcome back, " + playerName + ".  Game data loading..");
                    // The six queries start without being waited on, so their replies arrive in
                    // any order after the welcome messages.
                    StartCoroutine (queryGold ());
                    StartCoroutine (queryHiScore ());
                    StartCoroutine (queryMarbleSkin ());
                    StartCoroutine (queryCurrentScore ());
                    StartCoroutine (queryEffectsVolume ());
                    StartCoroutine (queryMusicVolume ());
                
                    // User preferences
                    _user_camera.queryCameraDistance ();
                    StartCoroutine (_user_camera.queryMouseSpeed ());
                    _config.unMute ();

                    // Printed straight away, before any of the queries above has replied.
                    _user.addConsoleMessage ("..game data loaded.  Enjoy dying :)");
                }
                else
                {
                    _user.addConsoleMessage ("Authentication failure.");
                    // The server's message is taken from the text between the fifth and sixth
                    // double quote when it is present.
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            // Cleared on every path, including an empty reply, so the login button comes back.
            bIsLoggingIn = false;
        }
    }

    /// <summary>
    /// Each point above the hi score sends updateHiScore. A send made while one is in flight is
    /// skipped, though the local hi score still rises, and the earlier request's reply then sets
    /// gameHiScore to the value the server returns.
    /// </summary>
    public override void incrementGameScore()
    {
        gameScore ++;
        if (gameScore > gameHiScore)
        {
            gameHiScore = gameScore;
            StartCoroutine (updateHiScore ());
        }
    }

    public override int getHiScore() {
        return gameHiScore;
    }

    /// <summary>
    /// Each pickup awards twice the current score and deposits at once; at a score of 7 that is 14
    /// gold.
    /// </summary>
    public override void incrementPickupCount()
    {
        pickupCount ++;
        playerGold += 2 * gameScore;
        // depositGold() zeroes playerGold, so the reward goes either to the server or into
        // limboGold.
        depositGold ();
    }

    /// <summary>
    /// The catalogue needs no login; each entry prints as name, a dash and the price with a "g"
    /// suffix.
    /// </summary>
    public override IEnumerator listSkins() {
        yield return StartCoroutine (querySkins ());
        _user.addConsoleMessage ("Skins:");
        _user.addConsoleMessage ("-------------------------------");
        foreach (string curSkin in marbleSkinsData.Keys)
        {
            // Uses fields 0 and 1 of each entry, so every catalogue entry needs at least two
            // fields.
            _user.addConsoleMessage (marbleSkinsData[curSkin][0] + " - " + marbleSkinsData[curSkin][1] + "g");
        }
    }

    /// <summary>
    /// Prints each owned skin's name with field 1 of its entry in brackets.
    /// </summary>
    public override IEnumerator listMySkins() {
        if (bPlayerNameSet)
        {
            yield return StartCoroutine (queryMySkins ());
            _user.addConsoleMessage ("My Skins:");
            _user.addConsoleMessage ("-------------------------------");
            foreach (string curSkin in marbleMySkinsData.Keys)
            {
                _user.addConsoleMessage (marbleMySkinsData[curSkin][0] + " (" + marbleMySkinsData[curSkin][1] + ")");
            }
        }
        else
        {
            _user.addConsoleMessage ("You must be logged in to list your skins.");
        }
    }

    /// <summary>
    /// Fills marbleSkinsData from the catalogue; no login needed.
    /// </summary>
    public override IEnumerator querySkins()
    {
        if (!bIsQueryingSkins)
        {
            bIsQueryingSkins = true;

            WWWForm WWWForm = new WWWForm ();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW ("https://game-api.example/APIMarble/query_marble_skins/", WWWData, WWWHeaders);
        
            yield return WWWVerify;
        
            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    // Splitting on double quotes puts the payload between the ninth and tenth
                    // quote at index 9.
                    string[] sParsedOutputPayload = sVerifyOutput.Split (new char[]{"\""[0]});
                    string payload = sParsedOutputPayload[9];

                    // An empty payload leaves the previous dictionary untouched, so an empty
                    // catalogue reply does not clear known skins.
                    if (payload != string.Empty)
                    {
                        string[] parsedPayload = payload.Split (new char[]{"|"[0]});
                        
                        // A new dictionary replaces the old one before filling, so skins dropped
                        // by the server disappear.
                        marbleSkinsData = new Dictionary<string, string[]>();

                        for (int i = 0; i < parsedPayload.Length; i++)
                        {
                            // Name;Price;Unique_ID
                            string[] parsedData = parsedPayload[i].Split(new char[]{";"[0]});
                            // Keyed by field 0; Dictionary.Add throws on a repeated skin name.
                            marbleSkinsData.Add (parsedData[0], parsedData);
                        }
                    }
                }
            }
            bIsQueryingSkins = false;
        }
    }

    /// <summary>
    /// Fills marbleMySkinsData with the logged-in player's owned skins.
    /// </summary>
    public override IEnumerator queryMySkins()
    {
        // Logged-out callers only get a console message and the old dictionary stays as it was.
        if (bPlayerNameSet)
        {
            if (!bIsQueryingMySkins)
            {
                bIsQueryingMySkins = true;

                WWWForm WWWForm = new WWWForm ();
                WWWForm.AddField ("api_key", _config.marbleAPIKey);
                WWWForm.AddField ("player_name", sPlayerName);
                WWWForm.AddField ("password", sPassword);
                Dictionary<string, string> WWWHeaders = WWWForm.headers;
                byte[] WWWData = WWWForm.data;

                WWW WWWVerify = new WWW ("https://game-api.example/APIMarble/query_my_marble_skins/", WWWData, WWWHeaders);
            
                yield return WWWVerify;
            
                string sVerifyOutput = WWWVerify.text;
                string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
                if (sParsedOutputVerify[0].Length > 0)
                {
                    string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                    if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                    {
                        string[] sParsedOutputPayload = sVerifyOutput.Split (new char[]{"\"" [0]});
                        string payload = sParsedOutputPayload [9];

                        if (payload != string.Empty) 
                        {
                            string[] parsedPayload = payload.Split (new char[]{"|" [0]});

                            // Replaced as a whole, as in querySkins; an empty payload keeps the
                            // previous list.
                            marbleMySkinsData = new Dictionary<string, string[]>();

                            for (int i = 0; i < parsedPayload.Length; i++) 
                            {
                                // Name;Unique_ID
                                string[] parsedData = parsedPayload [i].Split (new char[]{";" [0]});
                                // Keyed by field 0, so setMarbleSkin can check ownership by skin
                                // name.
                                marbleMySkinsData.Add (parsedData [0], parsedData);
                            }
                        }
                    }
                }
                bIsQueryingMySkins = false;
            }
        }
        else
        {
            _user.addConsoleMessage ("You must be logged in first.");
        }
    }

    // Leaderboard
    public override IEnumerator queryLeaderboard()
    {
        // Opens the board and freezes movement even when a request is already pending; only a
        // logged-in player gets here.
        if (bPlayerNameSet)
        {
            bShowLeaderboard = true;
            bAllowedToMove = false;
            // With a request pending, the board stays open and the old rows or the loading label
            // stay on screen.
            if (!bIsQueryingLeaderboard)
            {
                bIsQueryingLeaderboard = true;

                WWWForm WWWForm = new WWWForm ();
                WWWForm.AddField ("api_key", _config.marbleAPIKey);
                Dictionary<string, string> WWWHeaders = WWWForm.headers;
                byte[] WWWData = WWWForm.data;

                WWW WWWVerify = new WWW ("https://game-api.example/APIMarble/query_leaderboard/", WWWData, WWWHeaders);

                yield return WWWVerify;

                string sVerifyOutput = WWWVerify.text;
                string[] sParsedOutputVerify = sVerifyOutput.Split (new char[] { ","[0] });
                if (sParsedOutputVerify [0].Length > 0)
                {
                    string[] sParsedOutputSuccess = sParsedOutputVerify [0].Split (new char[]{":"[0]});
                    if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                    {
                        // The payload sits between the ninth and tenth double quote, with entries
                        // separated by "|" and name and score by ";".
                        string[] sParsedOutputPayload = sVerifyOutput.Split (new char[]{"\"" [0]});
                        sLeaderboardPayload = sParsedOutputPayload [9];

                        // Padded for fewer than ten players: each place left has an empty name and score
                        string[] sLeaderboardPayloadParsed = (sLeaderboardPayload + ";|;|;|;|;|;|;|;|;|;").Split (new char[]{"|" [0]});
                        // Example: a payload "a;5|b;3" plus the padding splits into "a;5", "b;3;"
                        // and eight ";" pieces, so rows 1 and 2 get a, 5 and b, 3 while rows 3 to
                        // 10 get empty strings; an empty payload gives ten empty rows.
                        string[] sLeaderboardPayloadParsed1 = sLeaderboardPayloadParsed [0].Split (new char[]{";" [0]});
                        sLeaderboardName1 = sLeaderboardPayloadParsed1 [0];
                        sLeaderboardScore1 = sLeaderboardPayloadParsed1 [1];
                        string[] sLeaderboardPayloadParsed2 = sLeaderboardPayloadParsed [1].Split (new char[]{";" [0]});
                        sLeaderboardName2 = sLeaderboardPayloadParsed2 [0];
                        sLeaderboardScore2 = sLeaderboardPayloadParsed2 [1];
                        string[] sLeaderboardPayloadParsed3 = sLeaderboardPayloadParsed [2].Split (new char[]{";" [0]});
                        sLeaderboardName3 = sLeaderboardPayloadParsed3 [0];
                        sLeaderboardScore3 = sLeaderboardPayloadParsed3 [1];
                        string[] sLeaderboardPayloadParsed4 = sLeaderboardPayloadParsed [3].Split (new char[]{";" [0]});
                        sLeaderboardName4 = sLeaderboardPayloadParsed4 [0];
                        sLeaderboardScore4 = sLeaderboardPayloadParsed4 [1];
                        string[] sLeaderboardPayloadParsed5 = sLeaderboardPayloadParsed [4].Split (new char[]{";" [0]});
                        sLeaderboardName5 = sLeaderboardPayloadParsed5 [0];
                        sLeaderboardScore5 = sLeaderboardPayloadParsed5 [1];
                    
                        string[] sLeaderboardPayloadParsed6 = sLeaderboardPayloadParsed [5].Split (new char[]{";" [0]});
                        sLeaderboardName6 = sLeaderboardPayloadParsed6 [0];
                        sLeaderboardScore6 = sLeaderboardPayloadParsed6 [1];
                        string[] sLeaderboardPayloadParsed7 = sLeaderboardPayloadParsed [6].Split (new char[]{";" [0]});
                        sLeaderboardName7 = sLeaderboardPayloadParsed7 [0];
                        sLeaderboardScore7 = sLeaderboardPayloadParsed7 [1];
                        string[] sLeaderboardPayloadParsed8 = sLeaderboardPayloadParsed [7].Split (new char[]{";" [0]});
                        sLeaderboardName8 = sLeaderboardPayloadParsed8 [0];
                        sLeaderboardScore8 = sLeaderboardPayloadParsed8 [1];
                        string[] sLeaderboardPayloadParsed9 = sLeaderboardPayloadParsed [8].Split (new char[]{";" [0]});
                        sLeaderboardName9 = sLeaderboardPayloadParsed9 [0];
                        sLeaderboardScore9 = sLeaderboardPayloadParsed9 [1];
                        string[] sLeaderboardPayloadParsed10 = sLeaderboardPayloadParsed [9].Split (new char[]{";" [0]});
                        sLeaderboardName10 = sLeaderboardPayloadParsed10 [0];
                        sLeaderboardScore10 = sLeaderboardPayloadParsed10 [1];
                    
                        string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                        // Set before the server message is shown, ending the loading label for
                        // good.
                        bLeaderboardDataLoaded = true;
                        if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                    }
                }
                // Cleared after parsing, so the next 5-second refresh from Update can send again.
                bIsQueryingLeaderboard = false;
            }
        }
    }

    // Effects volume
    public override IEnumerator queryEffectsVolume() {
        // Loads the saved effects volume once logged in; failure only prints the server's message.
        if (bPlayerNameSet && !bIsQueryingEffectsVolume)
        {
            bIsQueryingEffectsVolume = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/query_effects_volume/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {	
                    string[] sParsedOutputVolume = sVerifyOutput.Split (new char[]{"\""[0]});
                    // Parsed with the invariant culture, so a value such as "0.5" reads the same
                    // on any locale; the value is set directly, so no save request is sent back.
                    audioSource.volume = float.Parse (sParsedOutputVolume[9], System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsQueryingEffectsVolume = false;
        }
    }

    public override IEnumerator updateEffectsVolume() {
        // Sends the current effects volume to be saved, skipped while a save is pending.
        if (bPlayerNameSet && !bIsUpdatingEffectsVolume)
        {
            bIsUpdatingEffectsVolume = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            // Formatted with the invariant culture so the server always gets a dot as the decimal
            // separator, e.g. "0.75".
            WWWForm.AddField ("volume", audioSource.volume.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/update_effects_volume/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {	
                    // A successful reply needs no further handling; only failures print the
                    // server's message.
                    string[] sParsedOutputVolume = sVerifyOutput.Split (new char[]{"\"" [0]});
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsUpdatingEffectsVolume = false;
        }
    }

    // Music volume
    public override IEnumerator queryMusicVolume() {
        // Loads the saved music volume the same way as the effects volume.
        if (bPlayerNameSet && !bIsQueryingMusicVolume)
        {
            bIsQueryingMusicVolume = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/query_music_volume/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {	
                    string[] sParsedOutputVolume = sVerifyOutput.Split (new char[]{"\""[0]});
                    // Sets the volume without starting or stopping playback; the music has played
                    // silently since start, so a nonzero value becomes audible at once.
                    backgroundAudioSource.volume = float.Parse (sParsedOutputVolume[9], System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsQueryingMusicVolume = false;
        }
    }

    public override IEnumerator updateMusicVolume() {
        // Sends the current music volume to be saved, skipped while a save is pending.
        if (bPlayerNameSet && !bIsUpdatingMusicVolume)
        {
            bIsUpdatingMusicVolume = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            WWWForm.AddField ("volume", backgroundAudioSource.volume.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/update_music_volume/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {	
                    string[] sParsedOutputVolume = sVerifyOutput.Split (new char[]{"\"" [0]});
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsUpdatingMusicVolume = false;
        }
    }

    // Current score
    public override IEnumerator queryCurrentScore()
    {
        // Resumes a run saved on the server: a positive saved score resets the world and restores
        // that score.
        if (bPlayerNameSet && !bIsQueryingCurrentScore)
        {
            bIsQueryingCurrentScore = true;
            WWWForm WWWForm = new WWWForm ();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW ("https://game-api.example/APIMarble/query_current_score/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split (new char[]{":"[0]});
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputData = sVerifyOutput.Split (new char[]{"\""[0]});
                    // The score sits between the ninth and tenth double quote; int.Parse throws if
                    // that text is not a whole number.
                    int queriedCurrentScore = int.Parse (sParsedOutputData[9]);
                    // A saved score of 0 leaves the current run as it is.
                    if (queriedCurrentScore > 0)
                    {
                        // false keeps the leaderboard closed; the reset's temporary 0 score is
                        // replaced below within the same frame, so LateUpdate only sees the
                        // restored value.
                        handlePlayerDeath (false);
                        maxPlayerHeight = 0;
                        // Pickups are restored to the score so the buffs match, e.g. a saved score
                        // of 12 gives 12 pickups.
                        gameScore = queriedCurrentScore;
                        pickupCount = queriedCurrentScore;
                    }
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsQueryingCurrentScore = false;
        }
    }

    /// <summary>
    /// Snapshots gameScore when called and hands it to the coroutine.
    /// </summary>
    public override void updateCurrentScore () {
        StartCoroutine (updateCurrentScore (gameScore));
    }

    public override IEnumerator updateCurrentScore(int score)
    {
        // Fire and forget: the reply is not read, and a call made while a send is pending is
        // dropped.
        if (bPlayerNameSet && !bIsUpdatingCurrentScore)
        {
            bIsUpdatingCurrentScore = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            // WWWForm.AddField has an int overload, so the score goes as its decimal text.
            WWWForm.AddField ("current_score", score);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/update_current_score/", WWWData, WWWHeaders);

            yield return WWWVerify;
            bIsUpdatingCurrentScore = false;
        }
    }

    // Hi score
    public override IEnumerator queryHiScore()
    {
        // Loads the saved hi score after login; until it arrives gameHiScore is 0 and every point
        // raises it locally.
        if (bPlayerNameSet && !bIsQueryingHiScore)
        {
            bIsQueryingHiScore = true;
            WWWForm WWWForm = new WWWForm ();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW ("https://game-api.example/APIMarble/query_hi_score/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});

            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split (new char[]{":"[0]});

                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputHiScore = sVerifyOutput.Split (new char[]{"\""[0]});
                    // int.Parse throws if the text between the ninth and tenth double quote is not
                    // a whole number.
                    gameHiScore = int.Parse (sParsedOutputHiScore[9]);
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsQueryingHiScore = false;
        }
    }

    public override IEnumerator updateHiScore()
    {
        // Sends the local hi score and then adopts whatever value the server returns, which can
        // move gameHiScore up or down.
        if (bPlayerNameSet && !bIsUpdatingHiScore)
        {
            bIsUpdatingHiScore = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            WWWForm.AddField ("hi_score", gameHiScore);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/update_hi_score/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputHiScore = sVerifyOutput.Split (new char[]{"\"" [0]});
                    // The server's value replaces the local one, so its reply decides the shown hi
                    // score.
                    gameHiScore = int.Parse (sParsedOutputHiScore[9]);
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsUpdatingHiScore = false;
        }
    }

    // Marble skin
    public override IEnumerator queryMarbleSkin()
    {
        // Applies the skin saved on the server once logged in.
        if (bPlayerNameSet && !bIsQueryingMarbleSkin)
        {
            bIsQueryingMarbleSkin = true;
            WWWForm WWWForm = new WWWForm ();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW ("https://game-api.example/APIMarble/query_marble_skin/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});

            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split (new char[]{":"[0]});

                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputMarbleSkin = sVerifyOutput.Split (new char[]{"\""[0]});
                    // false avoids sending the same skin straight back; setMarbleSkin still checks
                    // the catalogue and ownership first.
                    StartCoroutine (setMarbleSkin (sParsedOutputMarbleSkin[9], false));
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsQueryingMarbleSkin = false;
        }
    }

    public override IEnumerator updateMarbleSkin()
    {
        // Saves the skin currently in marbleSkin, read when the form is built.
        if (bPlayerNameSet && !bIsUpdatingMarbleSkin)
        {
            bIsUpdatingMarbleSkin = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            // setMarbleSkin sets marbleSkin before starting this, so the new skin is the one sent.
            WWWForm.AddField ("skin", marbleSkin);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/update_marble_skin/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split(new char[] { ","[0] });
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputMarbleSkin = sVerifyOutput.Split(new char[] { "\"" [0] });
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsUpdatingMarbleSkin = false;
        } 
    }

    // Gold
    public override IEnumerator queryGold()
    {
        // Replaces serverGold with the server's balance; failures only print the server's message.
        if (bPlayerNameSet && !bIsQueryingGold)
        {
            bIsQueryingGold = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/query_gold/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split (new char[]{":"[0]});
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputGold = sVerifyOutput.Split (new char[]{"\""[0]});
                    // int.Parse throws if the text between the ninth and tenth double quote is not
                    // a whole number.
                    serverGold = int.Parse (sParsedOutputGold[9]);
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsQueryingGold = false;
        }
    }

    /// <summary>
    /// The amount is passed by value, so zeroing playerGold right after does not change what is
    /// sent.
    /// </summary>
    public override void depositGold() {
        StartCoroutine (depositGold (playerGold));
        // From here the gold lives on the server or in limboGold, never in both.
        playerGold = 0;
    }

    public override IEnumerator depositGold(int amount)
    {
        // Skipped when logged out or while another deposit is pending; the amount then goes to
        // limboGold, so gold won before login or during a pending deposit waits for the heartbeat.
        if (bPlayerNameSet && !bIsDepositingGold)
        {
            bIsDepositingGold = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            WWWForm.AddField ("gold_amount", amount);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/deposit_gold/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputGold = sVerifyOutput.Split (new char[]{"\"" [0]});
                    // On success the reply carries the new balance, which replaces serverGold.
                    serverGold = int.Parse (sParsedOutputGold[9]);
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                    // A refused deposit is kept in limbo and retried every 5 seconds, so it is
                    // retried until the server accepts it.
                    limboGold += amount;
                }
            }
            else
            {
                // An empty reply counts as a failure and the amount is kept for retry.
                limboGold += amount;
            }
            bIsDepositingGold = false;
        } 
        else
        {
            // The limbo heartbeat in Update later sends it in one combined deposit, e.g. 10 + 14
            // queued gold goes as 24.
            limboGold += amount;
        }
    }

    public override IEnumerator depositGoldAsGift(int amount, string recipient)
    {
        // Gifts are not queued: a failed or overlapping gift is dropped instead of moved into
        // limboGold.
        if (bPlayerNameSet && !bIsGiftingGold)
        {
            bIsGiftingGold = true;
            WWWForm WWWForm = new WWWForm();
            WWWForm.AddField ("api_key", _config.marbleAPIKey);
            WWWForm.AddField ("player_name", sPlayerName);
            WWWForm.AddField ("password", sPassword);
            WWWForm.AddField ("gold_amount", amount);
            // The recipient name is the extra field that separates a gift from an ordinary deposit
            // on the same endpoint.
            WWWForm.AddField ("recipient_name", recipient);
            Dictionary<string, string> WWWHeaders = WWWForm.headers;
            byte[] WWWData = WWWForm.data;

            WWW WWWVerify = new WWW("https://game-api.example/APIMarble/deposit_gold/", WWWData, WWWHeaders);

            yield return WWWVerify;

            string sVerifyOutput = WWWVerify.text;
            string[] sParsedOutputVerify = sVerifyOutput.Split (new char[]{","[0]});
            if (sParsedOutputVerify[0].Length > 0)
            {
                string[] sParsedOutputSuccess = sParsedOutputVerify[0].Split(new char[] { ":"[0] });
                if (sParsedOutputSuccess.Length > 1 && sParsedOutputSuccess[1].Length > 0 && sParsedOutputSuccess[1] == "1")
                {
                    string[] sParsedOutputGold = sVerifyOutput.Split (new char[]{"\"" [0]});
                    // A value of "no" at index 9 means the server refused; the reason between the
                    // fifth and sixth quote is shown without the SERVER prefix.
                    if (sParsedOutputGold[9] == "no")
                    {
                        if (sParsedOutputGold[5] != string.Empty) _user.addConsoleMessage (sParsedOutputGold[5]);
                    }
                    else
                    {
                        // Otherwise index 9 is the sender's new balance.
                        serverGold = int.Parse (sParsedOutputGold[9]);
                        _user.addConsoleMessage ("Successfully gifted " + amount + " gold to " + recipient + "!");
                    }
                }
                else
                {
                    string[] sParsedOutputError = sVerifyOutput.Split(new char[] { "\"" [0] });
                    if (sParsedOutputError.Length > 5 && sParsedOutputError[5] != string.Empty) _user.addConsoleMessage ("SERVER: " + sParsedOutputError[5]);
                }
            }
            bIsGiftingGold = false;
        }
    }

    /// <summary>
    /// One point per pickup, clamped to 0 to 75; movement force gains 12 per point.
    /// </summary>
    public override int getMovementForceBuff()
    {
        // e.g. 30 pickups gives 30 and 200 pickups gives 75.
        return Mathf.Clamp(pickupCount, 0, movementForceMaxBuff);
    }

    public override int getJumpForceBuff()
    {
        return Mathf.Clamp (pickupCount, 0, jumpForceMaxBuff);
    }

    /// <summary>
    /// The cap is (int)(75 + 75 × 0.45) = (int)108.75 = 108.
    /// </summary>
    public override int getPlatformDistanceBuff()
    {
        return Mathf.Clamp(pickupCount, 0, (int)(movementForceMaxBuff + movementForceMaxBuff * .45f));
    }

    public override int getPickupCount() {
        return pickupCount;
    }

    public override void setPickupCount(int count) {
        pickupCount = count;
    }

    /// <summary>
    /// Called from FixedUpdate on a space press; does nothing while flying, since jumping needs
    /// gravity.
    /// </summary>
    public override void jump()
    {
        // bIsJumping is set and cleared within this one call.
        if (!bIsJumping && cachedRigidbody.useGravity)
        {
            bIsJumping = true;
            if (bAllowedToJump == true)
            {
                // Zeroing vertical velocity first makes each jump the same height whether the
                // marble was falling or rising.
                cachedRigidbody.velocity = new Vector3 (cachedRigidbody.velocity.x, 0, cachedRigidbody.velocity.z);
                // A single force call: at 10 pickups the force is 225 + 120 = 345 upward.
                cachedRigidbody.AddForce(Vector3.up * (jumpForce + (getJumpForceBuff() * 12)));
                if (!_config.bMuteAudio)
                {
                    audioSource.clip = soundJump;
                    audioSource.Play ();
                }
            }
            else
            {
                // A refused press plays the lose sound only while jumps remain, and still counts
                // as a jump.
                if (!_config.bMuteAudio)
                {
                    if (currentJump < jumpsAllowed)
                    {
                        // Unsustainable jump sound
                        audioSource.clip = soundLoseJump;
                        audioSource.Play ();
                    }
                }
            }
            // The count stops at jumpsAllowed, so four presses without landing leave 0 jumps on
            // the scoreboard.
            if (currentJump < jumpsAllowed) currentJump ++;
            bIsJumping = false;
        }
    }

    public override void land()
    {
        // Shares the effects source, so the landing sound replaces any effect still playing.
        if (!_config.bMuteAudio)
        {
            audioSource.clip = soundLand;
            audioSource.Play ();
        }
        // Resetting the count is what gives back all four jumps after touching down or dying.
        currentJump = 0;
        // Records the landing height; handlePlayerDeath overrides it with 0 right after.
        maxPlayerHeight = cachedTransform.position.y;
    }

    /// <summary>
    /// Each call flips the flight permission for a logged-in player; F presses only toggle gravity
    /// while it is granted.
    /// </summary>
    public override void toggleAllowedToFly(object sEnableCheatCode)
    {
        // Logged-out players only get a console message and the permission stays unchanged.
        if (bPlayerNameSet)
        {
            if (bAllowedToFly == false)
            {
                _user.addConsoleMessage ("You have been granted flight privileges.  Hit F to toggle flight on/off.");
                bAllowedToFly = true;
            }
            else
            {
                _user.addConsoleMessage ("Your flight privileges have been revoked.");
                bAllowedToFly = false;
            }
        
        }
        else
        {
            _user.addConsoleMessage ("You must be logged in to enable flight privileges.");
        }
    }
}
