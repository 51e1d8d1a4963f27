using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the start's scene on the stand-in player, fed input lines as a user gives them.
static class Game {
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

	// The console lines that type each command, then a frame that shows the last one's answer and a screen.
	public static string[] Commands (params string[] commands) {
		return commands.SelectMany(c => new[] { "key `", "type " + c, "key return" }).Append("").Append("screen").ToArray();
	}

	public static GameObject Find (string name) { return Player.objects.LastOrDefault(o => o.name == name); }
	public static UserMarble Marble { get { return Find("Marble").GetComponent<UserMarble>(); } }
}
