/*
 * Drives the marble with scripted input lines, mostly after a login, and checks movement, dodges,
 * jumps, the flight cheat, platform creation, pickups, deaths and rainbow platforms. It reads
 * results from the player's objects and from direct calls to the game server. Each test starts a
 * fresh scene with Game.Run and continues that same scene with Game.Then, so later assertions
 * depend on the state earlier lines left behind. GameApi keeps accounts for the whole test run, so
 * each test that logs in uses a name no other test uses, which keeps gold and scores from leaking
 * between tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameplayTests {
	/// <summary>
	/// Landing on a platform, given as an input line; the quotes wrap the two-word object name.
	/// </summary>
	const string Land = "collide Marble \"Marble Platform\"";

	/// <summary>
	/// Read again on each use rather than cached, so it always follows the newest object named
	/// Marble.
	/// </summary>
	static Rigidbody Body { get { return Game.Find("Marble").GetComponent<Rigidbody>(); } }

	[Fact]
	public void HoldingWPushesAlongTheCameraAndDoubleTapsDodgeWithinTheirWindow () {
		// One second of holding w after the login should leave the marble moving along z faster
		// than 4, with no sideways speed (x is zero to three decimals).
		Game.Run(Game.Login("nina", "pw").Append("hold w 1").ToArray());
		Assert.True(Body.velocity.z > 4);
		Assert.Equal(0, Body.velocity.x, 3);

		// The w pair, 0.12 s apart, counts as a forward dodge. The d pair comes straight after it
		// and must not count, while the a pair, after a 1.5 s pause, does. The s pair, 0.3 s
		// apart, is too slow to count.
		string screen = Game.Then(new[] { "key w", "wait 0.12", "key w", "key d", "wait 0.12", "key d", "wait 1.5", "key a", "wait 0.12", "key a", "wait 1.5", "key s", "wait 0.3", "key s" }.Concat(Game.Commands("/console 3")).ToArray());
		Assert.Contains("Forward dodge detected", screen);
		Assert.Contains("Left dodge detected", screen);
		Assert.DoesNotContain("Back dodge detected", screen);
		Assert.DoesNotContain("Right dodge detected", screen);
	}

	[Fact]
	public void JumpsCountDownUntilRefusedAndLandingRestoresThem () {
		// The empty line gives the player a step with no input after the key, and the jump shows
		// as an upward speed of 4.5.
		Game.Run(Game.Login("olga", "pw").Concat(new[] { "key space", "" }).ToArray());
		Assert.Equal(4.5f, Body.velocity.y, 3);

		// Jumps start at 4, as the scoreboard shows at login. The first jump leaves 3, and these
		// four presses bring it to 0 with the last press refused, so vertical speed still reads
		// 4.5.
		string screen = Game.Then("key space", "key space", "key space", "key space", "", "screen");
		Assert.Contains(") Jumps Remaining: 0\n", screen);
		Assert.Contains(") Allowed To Jump: no\n", screen);
		Assert.Equal(4.5f, Body.velocity.y, 3);

		// Moving the marble back to the origin restores all four jumps without any collision.
		Assert.Contains(") Jumps Remaining: 4\n", Game.Then("move Marble 0 0 0", "", "screen"));
		// After a landing and one pickup, a jump from the origin gives 4.74 instead of 4.5.
		Game.Then(Land, "trigger Pickup Marble", "move Marble 0 0 0", "key space", "");
		Assert.Equal(4.74f, Body.velocity.y, 3);
	}

	[Fact]
	public void FlightNeedsTheCodeAndALoginAndTogglesWithF () {
		// '/fly wrong' is refused and '/fly pw' is accepted. Two presses of f then switch flying
		// on and off again, which leaves gravity on.
		string screen = Game.Run(Game.Login("pia", "pw").Concat(Game.Commands("/console 3", "/fly wrong", "/fly pw")).Concat(new[] { "key f", "", "key f", "", "screen" }).ToArray());
		Assert.Contains("Cheat code incorrect.", screen);
		Assert.Contains("You have been granted flight privileges.  Hit F to toggle flight on/off.", screen);
		Assert.Contains("Flying.", screen);
		Assert.Contains("Falling.", screen);
		Assert.True(Body.useGravity);

		// The password field is filled but Login is never clicked, so no account is signed in and
		// the same code is refused with the login message.
		screen = Game.Run(new[] { "", "click 500 370", "type pw" }.Concat(Game.Commands("/fly pw")).ToArray());
		Assert.Contains("You must be logged in to enable flight privileges.", screen);
	}

	[Fact]
	public void LandingSetsThePlatformHeightsAndTheFirstPlatformMakesOneNewPlatform () {
		// Without a login, the first landing makes one more platform, which carries the pickup. It
		// sets the current platform height to -3.5 and the last to 0.
		Game.Run("", Land);
		Assert.Equal(2, Game.Count("Marble Platform"));
		Assert.Equal("Marble Platform", Game.Find("Pickup").transform.parent.gameObject.name);
		Assert.Equal(-3.5f, Game.Marble.fCurrentPlatformY);
		Assert.Equal(0f, Game.Marble.fLastPlatformY);

		// Find returns the newest platform. Landing again makes its height the current one, moves
		// -3.5 to last and creates no further platform.
		float newPlatformY = Game.Find("Marble Platform").transform.position.y;
		Game.Then(Land);
		Assert.Equal(2, Game.Count("Marble Platform"));
		Assert.Equal(newPlatformY, Game.Marble.fCurrentPlatformY);
		Assert.Equal(-3.5f, Game.Marble.fLastPlatformY);
	}

	[Fact]
	public void PickupScoresDepositsGoldMakesTheNextPlatformOnceAndGoesAway () {
		Game.Run(Game.Login("rob", "pw").Append(Land).ToArray());
		GameObject pickup = Game.Find("Pickup");
		// One pickup gives score 1, hi score 1, a third platform and 2 gold; the server values are
		// read after the 0.2 s wait.
		Game.Then("trigger Pickup Marble", "wait 0.2");
		Assert.Equal(1, Game.Marble.gameScore);
		Assert.Equal(1, Game.Marble.getHiScore());
		Assert.Equal(3, Game.Count("Marble Platform"));
		Assert.Equal("2", Game.Server("query_gold", "player_name=rob&password=pw"));
		Assert.Equal("1", Game.Server("query_hi_score", "player_name=rob&password=pw"));
		Assert.Equal("1", Game.Server("query_current_score", "player_name=rob&password=pw"));

		// Calling the trigger handler again on the same pickup changes neither the score nor the
		// platform count, and after 3 s the pickup is gone.
		pickup.GetComponent<PickupGold>().OnTriggerEnter(Game.Find("Marble").GetComponent<Collider>());
		Assert.Equal(1, Game.Marble.gameScore);
		Assert.Equal(3, Game.Count("Marble Platform"));
		Game.Then("wait 3");
		Assert.True(pickup == null);
	}

	[Fact]
	public void FallingTenBelowTheLastPlatformKillsAndSuicideAndRestartReset () {
		// Moving the marble to -9 is not yet deep enough to end the run, so the score of 1
		// survives.
		Game.Run(Game.Login("sue", "pw").Concat(new[] { Land, "trigger Pickup Marble", "move Marble 0 -9 0", "" }).ToArray());
		Assert.Equal(1, Game.Marble.gameScore);

		// At -20 the run ends: score 0, one platform left, the marble back at height 0, and the
		// leaderboard rows ('#1 - ') on screen.
		string screen = Game.Then("move Marble 0 -20 0", "wait 0.2", "screen");
		Assert.Equal(0, Game.Marble.gameScore);
		Assert.Equal(1, Game.Count("Marble Platform"));
		Assert.Equal(0f, Game.Find("Marble").transform.position.y);
		Assert.Contains("#1 - ", screen);

		// The click at 600 268 is the one that closes the leaderboard. Both commands then reset
		// score and platforms the way a death does, but without showing the leaderboard.
		foreach (string command in new[] { "/suicide", "/restart" }) {
			Game.Then("click 600 268", Land, "trigger Pickup Marble", "");
			Assert.Equal(1, Game.Marble.gameScore);
			screen = Game.Then(Game.Commands(command));
			Assert.Equal(0, Game.Marble.gameScore);
			Assert.Equal(1, Game.Count("Marble Platform"));
			Assert.DoesNotContain("Leaderboard", screen);
		}
	}

	[Fact]
	public void AHundredPickupsMakeRainbowPlatforms () {
		// The server account gets a current score of 100 before the login, so the first platform
		// after landing already uses the rainbow material, and it still does after /restart.
		Game.Server("auth", "player_name=tia&password=pw");
		Game.Server("update_current_score", "player_name=tia&password=pw&current_score=100");
		Game.Run(Game.Login("tia", "pw").Append(Land).ToArray());
		Assert.Equal("grid_rainbow", Game.Find("Marble Platform").GetComponent<Renderer>().material.name);
		Game.Then(Game.Commands("/restart"));
		Assert.Equal("grid_rainbow", Game.Find("Marble Platform").GetComponent<Renderer>().material.name);
	}
}
