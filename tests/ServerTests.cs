/*
 * Checks the game's dealings with the game server: login and registration, the scoreboard,
 * leaderboard, skins, gold gifts, buying back the last hi score, volumes, mouse speed, saved
 * progress, and gold deposited after a late login. Accounts are often prepared by posting straight
 * to GameApi with Game.Server, and outcomes are read back the same way. This works because GameApi
 * keeps every account in memory for the whole run. Screen text is matched as the player prints it:
 * a control kind, its rectangle, then its label.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ServerTests {
	[Fact]
	public void LoginRegistersThenWelcomesBackAndRefusesBadCredentials () {
		// Right after the click only the contacting message shows. The welcome and loaded messages
		// appear once a second has passed, and the login button is gone.
		string screen = Game.Run("click 500 330", "type dave", "click 500 370", "type pw", "click 500 430", "", "screen");
		Assert.Contains("Contacting Game Server ..", screen);
		screen = Game.Then("wait 1", "screen");
		Assert.Contains("Welcome back, dave.  Game data loading..", screen);
		Assert.Contains("..game data loaded.  Enjoy dying :)", screen);
		Assert.DoesNotContain("Button (462, 424, 150, 20) Login / Register", screen);

		// The first login registered this account, so 'wrong' now fails the password check, and
		// the server's message reaches the console with a SERVER prefix while the login button
		// stays.
		screen = Game.Run(Game.Login("dave", "wrong").Concat(Game.Commands("/console 3")).ToArray());
		Assert.Contains("Authentication failure.", screen);
		Assert.Contains("SERVER: Wrong player name or password.", screen);
		Assert.Contains("Button (462, 424, 150, 20) Login / Register", screen);

		// An empty name is refused by the server before any account is made.
		screen = Game.Run(Game.Login("", "pw").Concat(Game.Commands("/console 3")).ToArray());
		Assert.Contains("SERVER: A player name and a password are needed.", screen);
		Assert.Contains("Button (462, 424, 150, 20) Login / Register", screen);

		// An error page instead of an answer (the host name that the stand-in does not serve)
		Game.Origin(Game.origin.Replace("127.0.0.1", "localhost"));
		// The origin is set back before the assertions, so a failing assertion cannot leave later
		// tests sending calls to the wrong host.
		screen = Game.Run(Game.Login("dave", "pw").Concat(Game.Commands("/console 3")).ToArray());
		Game.Origin(Game.origin);
		Assert.Contains("Authentication failure.", screen);
		Assert.Contains("Button (462, 424, 150, 20) Login / Register", screen);
	}

	[Fact]
	public void ScoreboardShowsThePlayer () {
		// A fresh account shows zeros and four jumps. Each line is matched with the closing
		// parenthesis and newline around it, so for example ') Score: 0' cannot match inside 'Hi
		// Score: 0'.
		string screen = Game.Run(Game.Login("sam", "pw").Append("screen").ToArray());
		foreach (string line in new[] { "sam", "Score: 0", "Hi Score: 0", "Gold: 0", "Jumps Remaining: 4", "Allowed To Jump: yes" }) {
			Assert.Contains(") " + line + "\n", screen);
		}
	}

	[Fact]
	public void LeaderboardShowsTheBestRefreshesAndCloses () {
		((System.Collections.IDictionary) typeof(GameApi).GetField("accounts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Game.Server("auth", "player_name=leader&password=pw");
		Game.Server("update_hi_score", "player_name=leader&password=pw&hi_score=900");
		string screen = Game.Run(Game.Login("leo", "pw").Concat(Game.Commands("/leaderboard")).ToArray());
		Assert.Contains("Label (413, 260, 198, 20) Leaderboard", screen);
		Assert.Contains("Label (413, 283, 99, 20) #1 - leader", screen);
		Assert.Contains("Label (512, 283, 99, 20) 900", screen);
		// Ten rows are drawn even with two accounts. Rows are 23 pixels apart, so the tenth sits
		// at 283 + 9 × 23 = 490 and has an empty name.
		Assert.Contains("Label (413, 490, 99, 20) #10 - \n", screen);

		Game.Server("update_hi_score", "player_name=leader&password=pw&hi_score=901");
		// The board refreshes by itself: 5 s later the score raised on the server shows as 901,
		// and a click at 600 268 closes it.
		Assert.Contains("Label (512, 283, 99, 20) 901", Game.Then("wait 5", "screen"));
		Assert.DoesNotContain("Leaderboard", Game.Then("click 600 268", "", "screen"));
	}

	[Fact]
	public void SkinsAreListedBoughtWornAndPreviewed () {
		Game.Server("auth", "player_name=erin&password=pw");
		// 60 gold against the catalogue prices in GameApi, blue at 50 and red at 100.
		Game.Server("deposit_gold", "player_name=erin&password=pw&gold_amount=60");
		string screen = Game.Run(Game.Login("erin", "pw").Concat(Game.Commands("/console 3", "/listskins", "/skin red")).ToArray());
		Assert.Contains("blue - 50g", screen);
		Assert.Contains("You must buy skins before using them (/buy skin red).", screen);

		// Buying blue leaves 60 − 50 = 10 gold, too little for red. Pink is not in the catalogue,
		// and the owned list shows blue with its id, 2.
		screen = Game.Then(Game.Commands("/buy skin blue", "/buy skin red", "/skin pink", "/listmyskins"));
		Assert.Contains("Skin 'blue' purchased successfully!  Do '/skin blue' to use.", screen);
		Assert.Contains("Not enough gold to purchase skin 'red'!", screen);
		Assert.Contains("Invalid skin.", screen);
		Assert.Contains("blue (2)", screen);
		Assert.Equal("10", Game.Server("query_gold", "player_name=erin&password=pw"));

		// Wearing blue is stored on the server. A preview of red ends within 3.1 s, after which
		// the worn blue skin is back.
		Game.Then(Game.Commands("/skin blue"));
		Assert.Equal("blue", Game.Server("query_marble_skin", "player_name=erin&password=pw"));
		Game.Then(Game.Commands("/previewskin red"));
		Assert.Equal("skin_red", Game.Find("Marble").GetComponent<Renderer>().material.name);
		Game.Then("wait 3.1");
		Assert.Equal("skin_blue", Game.Find("Marble").GetComponent<Renderer>().material.name);
	}

	[Fact]
	public void GiftGoldMovesGoldAndIsRefusedToOneselfBeyondTheBalanceAndToNobody () {
		Game.Server("auth", "player_name=fred&password=pw");
		Game.Server("auth", "player_name=gina&password=pw");
		Game.Server("deposit_gold", "player_name=fred&password=pw&gold_amount=30");
		// The sender starts with 30. Gifting 10 leaves 20, a gift to oneself is refused, 100 is
		// more than the 20 left, and the last name has no account, so the server's message is
		// shown.
		string screen = Game.Run(Game.Login("fred", "pw").Concat(Game.Commands("/console 3", "/gift gold 10 gina", "/gift gold 5 fred", "/gift gold 100 gina", "/gift gold 5 nobody")).ToArray());
		Assert.Contains("Successfully gifted 10 gold to gina!", screen);
		Assert.Contains("Cannot gift gold to yourself!", screen);
		Assert.Contains("Not enough gold to give 100!", screen);
		Assert.Contains("There is no player named nobody.", screen);
		Assert.Equal("20", Game.Server("query_gold", "player_name=fred&password=pw"));
		Assert.Equal("10", Game.Server("query_gold", "player_name=gina&password=pw"));
	}

	[Fact]
	public void LastHiScoreIsBoughtBackOnlyBelowItAndWithTheGold () {
		Game.Server("auth", "player_name=hank&password=pw");
		Game.Server("deposit_gold", "player_name=hank&password=pw&gold_amount=23");
		string[] pickup = { "collide Marble \"Marble Platform\"", "trigger Pickup Marble", "wait 0.1" };
		// The account starts with 23 gold and gains 2 from the pickup, exactly the 25 that the
		// buy-back costs. At the hi score the buy is refused; after /suicide the buy restores
		// score 1 and spends all 25 gold.
		string screen = Game.Run(Game.Login("hank", "pw").Concat(pickup).Concat(Game.Commands("/console 3", "/listitems", "/buy lasthiscore", "/suicide", "/buy lasthiscore")).ToArray());
		Assert.Contains("lasthiscore - Brings you back to your last Hi Score - 25g", screen);
		Assert.Contains("You are already at your highest score!", screen);
		Assert.Contains("Successfully purchased last Hi Score!", screen);
		Assert.Equal(1, Game.Marble.gameScore);
		Assert.Equal("0", Game.Server("query_gold", "player_name=hank&password=pw"));

		// With the gold spent, the same purchase after another suicide is refused.
		Assert.Contains("Not enough gold to purchase last Hi Score!", Game.Then(Game.Commands("/suicide", "/buy lasthiscore")));
	}

	[Fact]
	public void VolumesAreSetKeptAndReadBack () {
		// Music volume 0 leaves the marble's last audio source not playing, and the value is
		// stored on the server.
		string screen = Game.Run(Game.Login("ivy", "pw").Concat(Game.Commands("/console 3", "/effectsvolume 0.3", "/musicvolume 0")).ToArray());
		Assert.Contains("Setting effects volume (1) to : 0.3", screen);
		Assert.False(Game.Find("Marble").components.OfType<AudioSource>().Last().isPlaying);
		Assert.Equal("0", Game.Server("query_music_volume", "player_name=ivy&password=pw"));

		// The second login starts from the 0.3 and 0 that the first one stored, as the old values
		// in the 'Setting' lines show.
		screen = Game.Run(Game.Login("ivy", "pw").Concat(Game.Commands("/console 3", "/effectsvolume 1", "/musicvolume 1")).ToArray());
		Assert.Contains("Setting effects volume (0.3) to : 1", screen);
		Assert.Contains("Setting music volume (0) to : 1", screen);
	}

	[Fact]
	public void MouseSpeedIsShownSetClampedKeptAndReadBack () {
		// 50 is above the limit and is stored as 10, which the next login reads back.
		string screen = Game.Run(Game.Login("mia", "pw").Concat(Game.Commands("/console 3", "/mousespeed", "/mousespeed 2", "/mousespeed 50")).ToArray());
		Assert.Contains("Mouse speed is set to: 1", screen);
		Assert.Contains("Setting mouse speed (1) to : 2", screen);
		Assert.Contains("Setting mouse speed (2) to : 10", screen);
		Assert.Equal("10", Game.Server("query_mouse_speed", "player_name=mia&password=pw"));

		Assert.Contains("Mouse speed is set to: 10", Game.Run(Game.Login("mia", "pw").Concat(Game.Commands("/mousespeed")).ToArray()));
	}

	[Fact]
	public void ProgressComesBackAtTheNextLogin () {
		// 100 gold buys red exactly, and red is worn. The pickup adds score 1 and 2 gold, and the
		// next login loads all of it.
		Game.Server("auth", "player_name=jack&password=pw");
		Game.Server("deposit_gold", "player_name=jack&password=pw&gold_amount=100");
		Game.Server("buy_marble_skin", "player_name=jack&password=pw&skin=red");
		Game.Server("update_marble_skin", "player_name=jack&password=pw&skin=red");
		Game.Run(Game.Login("jack", "pw").Concat(new[] { "collide Marble \"Marble Platform\"", "trigger Pickup Marble", "wait 1" }).ToArray());

		string screen = Game.Run(Game.Login("jack", "pw").Append("screen").ToArray());
		Assert.Contains(") Score: 1\n", screen);
		Assert.Contains(") Hi Score: 1\n", screen);
		Assert.Contains(") Gold: 2\n", screen);
		Assert.Equal("skin_red", Game.Find("Marble").GetComponent<Renderer>().material.name);
	}

	[Fact]
	public void GoldPickedUpOfflineIsDepositedAfterLogin () {
		// Gold picked up before the login is not deposited at login: the balance is still 0
		// straight after it and reaches 2 only after 5 s.
		Game.Run("", "collide Marble \"Marble Platform\"", "trigger Pickup Marble", "wait 0.1");
		Game.Then(Game.Login("kim", "pw"));
		Assert.Equal("0", Game.Server("query_gold", "player_name=kim&password=pw"));
		Game.Then("wait 5");
		Assert.Equal("2", Game.Server("query_gold", "player_name=kim&password=pw"));

		// Gold picked up while the network is lost waits for the next deposit
		Game.Origin("http://127.0.0.1:" + Game.FreePort());
		Game.Then("collide Marble \"Marble Platform\"", "trigger Pickup Marble", "wait 0.1");
		Game.Origin(Game.origin);
		// Once the origin is restored, the balance goes from 2 to 6 within 5.1 s.
		Game.Then("wait 5.1");
		Assert.Equal("6", Game.Server("query_gold", "player_name=kim&password=pw"));
	}
}
