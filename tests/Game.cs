using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the start's scene on the stand-in player, fed input lines as a user gives them, against the game
// server stand-in on a free loopback port.
static class Game {
	static readonly HttpClient client = new HttpClient();
	public static readonly string origin;

	/// <summary>
	/// Starts one stub server for the whole test run, on a port picked by FreePort. Its blocking
	/// Serve loop gets its own background thread so it neither holds up the tests nor keeps the
	/// process alive. Every test shares its accounts, so each test logs in under its own player
	/// names.
	/// </summary>
	static Game () {
		int port = FreePort();
		HttpListener listener = GameApi.Start(port);
		new Thread(() => GameApi.Serve(listener)) { IsBackground = true }.Start();
		origin = "http://127.0.0.1:" + port;
		Origin(origin);
	}

	/// <summary>
	/// Port 0 lets the system pick a free loopback port, which is released again at once. Besides
	/// starting the server, this also gives an origin where nothing listens.
	/// </summary>
	public static int FreePort () {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint) probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	// Where the game's calls go from now on: another origin stands for a wrong setting or a lost network.
	public static void Origin (string value) { System.Environment.SetEnvironmentVariable("WWW_ORIGIN", value); }

	/// <summary>
	/// Run starts a fresh scene, and Then goes on in the current one. Either returns only the
	/// output of its own lines.
	/// </summary>
	public static string Run (params string[] lines) {
		Player.Reset();
		Program.BuildScene();
		return Then(lines);
	}

	public static string Then (params string[] lines) {
		StringWriter output = new StringWriter();
		Player.output = output;
		foreach (string line in lines) Player.Step(line);
		return output.ToString();
	}

	// The console lines that type each command and wait for its answer, then a screen.
	public static string[] Commands (params string[] commands) {
		// For "/help" this gives "key `", "type /help", "key return" and "wait 0.2". There is a
		// single "screen" after the last command.
		return commands.SelectMany(c => new[] { "key `", "type " + c, "key return", "wait 0.2" }).Append("screen").ToArray();
	}

	public static string[] Login (string name, string password) {
		return new[] { "click 500 330", "type " + name, "click 500 370", "type " + password, "click 500 430", "wait 1" };
	}

	// A call to the game server, as the game makes it: the answer's data.
	public static string Server (string call, string fields) {
		string answer = client.PostAsync(origin + "/APIMarble/" + call + "/", new StringContent(fields, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
		// The answer {"success":1,"message":"m","data":"d"} split at quotes puts the data at index
		// 9. A quote inside the message would shift it.
		return answer.Split('"')[9];
	}

	/// <summary>
	/// Last, so that after new platforms are made this finds the newest one.
	/// </summary>
	public static GameObject Find (string name) { return Player.objects.LastOrDefault(o => o.name == name); }
	public static int Count (string name) { return Player.objects.Count(o => o.name == name); }
	public static UserMarble Marble { get { return Find("Marble").GetComponent<UserMarble>(); } }
}
