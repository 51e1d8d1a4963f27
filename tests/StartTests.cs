/*
 * Covers what the scene offers without an account: the start screen and lights, the GUI canvas and
 * panel, console commands and sizes, hiding GUI and marble parts, the camera, screenshots, logout
 * and quit, and the away status. Each test begins with Game.Run and checks the screen text,
 * objects or component fields.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class StartTests {
	[Fact]
	public void StartShowsTheConsoleTheLoginBoxAndTheEnvironment () {
		string screen = Game.Run("", "screen");
		Assert.Contains("System loaded (v1.0.0).  See /help for more information.", screen);
		Assert.Contains("Welcome to Marble Challenge.  Login to play!", screen);
		Assert.Contains("Label (394, 324, 100, 24) Name", screen);
		Assert.Contains("PasswordField (462, 364, 150, 20)", screen);
		Assert.Contains("Button (462, 424, 150, 20) Login / Register", screen);
		Assert.Equal(4, Game.Count("Light"));
		Assert.Equal(new[] { "Shield", "Shell", "Bubble" }, Game.Find("Marble").children.Select(c => c.name));
		Assert.Equal("grid_green", Game.Find("Marble Platform").GetComponent<Renderer>().material.name);
	}

	[Fact]
	public void GUIBaseFindsTheCanvasAndThePanelShowsItsRect () {
		string screen = Game.Run("", "screen");
		Assert.Same(Game.Find("GUI Canvas"), Game.Find("GUI Canvas").GetComponent<GUIBase>()._GUI_Canvas);
		Assert.Contains("Label (20, 20, 250, 80) Rect : (x:-50.00, y:-50.00, width:100.00, height:100.00)", screen);
	}

	[Fact]
	public void ConsoleEchoesRunsCommandsAndResizes () {
		// '/console 7' and a bare '/console' are the two bad modes counted. A line without a slash
		// is echoed, and a URL is opened.
		string screen = Game.Run(Game.Commands("/console 3", "hello", "/help", "/version", "/console 7", "/console", "https://example.org/page"));
		Assert.Contains(": hello", screen);
		Assert.Contains("/version - Get current game version", screen);
		Assert.Contains("Current game version: 1.0.0", screen);
		Assert.Equal(2, Regex.Matches(screen, "ERROR : Bad console mode").Count);
		Assert.Contains("Trying to load website: https://example.org/page", screen);
		Assert.Contains("Opening URL: https://example.org/page", screen);

		// After /clear the log is empty and the console box covers the whole 1024 × 768 screen.
		screen = Game.Then(Game.Commands("/clear"));
		Assert.DoesNotContain("hello", screen);
		Assert.Contains("Box (0, 0, 1024, 768)", screen);

		// The click at 970 30 shrinks the console to a 90-pixel strip at the bottom, since 678 +
		// 90 = 768.
		screen = Game.Then("click 970 30", "", "screen");
		Assert.Contains("Box (0, 678, 1024, 90)", screen);

		// The small console shows only the newest lines, so 'one' is out of view until the click
		// at 1005 685 scrolls back, which hides 'four' instead.
		screen = Game.Then(Game.Commands("one", "two", "three", "four"));
		Assert.DoesNotContain(": one", screen);
		screen = Game.Then("click 1005 685", "", "screen");
		Assert.Contains(": one", screen);
		Assert.DoesNotContain(": four", screen);

		// Escape closes the console opened with the backquote, so the typed text is never entered.
		screen = Game.Then("key `", "key escape", "type lost", "key return", "screen");
		Assert.DoesNotContain("lost", screen);
	}

	[Fact]
	public void GuiHidesAndShowsTheLoginBoxAndMuteToggles () {
		// The config is taken only when the run prints nothing. The first /mute leaves bMuteAudio
		// false and the second true.
		Config config = Game.Run("").Length == 0 ? Game.Find("Environment").GetComponent<Config>() : null;
		Assert.DoesNotContain("Button (462, 424, 150, 20) Login / Register", Game.Then(Game.Commands("/gui")));
		Assert.Contains("Button (462, 424, 150, 20) Login / Register", Game.Then(Game.Commands("/gui")));
		Game.Then(Game.Commands("/mute"));
		Assert.False(config.bMuteAudio);
		Game.Then(Game.Commands("/mute"));
		Assert.True(config.bMuteAudio);
	}

	[Fact]
	public void ShieldShellAndBubbleToggle () {
		Game.Run("");
		foreach (string part in new[] { "Shield", "Shell", "Bubble" }) {
			// Each part's command hides it, and the same command shows it again.
			Game.Then(Game.Commands("/" + part.ToLower()));
			Assert.False(Game.Find(part).activeSelf);
			Game.Then(Game.Commands("/" + part.ToLower()));
			Assert.True(Game.Find(part).activeSelf);
		}
	}

	[Fact]
	public void CameraOrbitsZoomsWithinLimitsAndShowsDebug () {
		Game.Run("");
		Transform camera = Game.Find("Main Camera").transform;
		UserCamera userCamera = camera.gameObject.GetComponent<UserCamera>();
		Vector3 before = camera.position;
		// A drag orbits the camera and keeps it 5.5 from the marble. Holding minus for 10 s stops
		// the zoom at 15, and holding equals stops it at 0.15.
		Game.Then("drag 5 0");
		Assert.NotEqual(before, camera.position);
		Assert.Equal(5.5f, System.Numerics.Vector3.Distance(Vector3.To(camera.position), Vector3.To(Game.Find("Marble").transform.position)), 3);
		Game.Then("hold - 10");
		Assert.Equal(15f, userCamera.distance);
		Game.Then("hold = 10");
		Assert.Equal(0.15f, userCamera.distance);
		Assert.Contains("-- UserCamera debug --", Game.Then(Game.Commands("/debug camera")));
		Assert.Contains("ERROR : Bad debug parameter", Game.Then(Game.Commands("/debug x")));
	}

	[Fact]
	public void ScreenshotIsWritten () {
		// The name given is saved as a .png under Screenshots, relative to the working directory,
		// and removed afterwards.
		Game.Run(Game.Commands("/screenshot test_shot"));
		Assert.True(File.Exists("Screenshots/test_shot.png"));
		File.Delete("Screenshots/test_shot.png");
	}

	[Fact]
	public void LogoutRebuildsTheEnvironmentAndQuitEndsTheRun () {
		Game.Run("");
		GameObject marble = Game.Find("Marble");
		// Logout destroys the old marble and builds a new one.
		string screen = Game.Then(Game.Commands("/logout"));
		Assert.Contains("Logging out..", screen);
		Assert.Contains("Button (462, 424, 150, 20) Login / Register", screen);
		Assert.True(marble == null);
		Assert.NotNull(Game.Find("Marble"));

		StringWriter output = new StringWriter();
		Player.output = output;
		// /quit stops the run before the screen line that Commands appends is read, so nothing is
		// printed.
		Player.Run(new StringReader(string.Join("\n", Game.Commands("/quit"))));
		Assert.Equal("", output.ToString());
	}

	[Fact]
	public void StatusTurnsAwayAfterHalfAnHourAndActiveOnMouseMove () {
		// 1801 s is just past half an hour; a drag afterwards sets the status back to active.
		Assert.Contains("Your status is now AFK.", Game.Run("wait 1801", "screen"));
		Assert.Contains("Your status is now active.", Game.Then("drag 5 0", "wait 1", "screen"));
	}
}
