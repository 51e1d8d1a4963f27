// Stand-in for the game's web server, the APIMarble API: every call that the game makes, served on
// 127.0.0.1 with the player accounts kept in memory. Usage: dotnet run --project stubs/GameApi -- PORT
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public static class GameApi {
	class Account {
		public string password;
		public int gold, hiScore, currentScore;
		public string skin = "green";
		public float effectsVolume = 1, musicVolume = 1, mouseSpeed = 1;
		public List<string> skins = new List<string>();
	}

	static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
	static readonly (string name, int price, int id)[] catalogue = { ("green", 0, 1), ("blue", 50, 2), ("red", 100, 3), ("gold", 500, 4) };

	public static void Main (string[] args) {
		HttpListener listener = Start(int.Parse(args[0]));
		Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + args[0] + "/");
		Serve(listener);
	}

	public static HttpListener Start (int port) {
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		return listener;
	}

	public static void Serve (HttpListener listener) {
		while (listener.IsListening) {
			HttpListenerContext context = listener.GetContext();
			Dictionary<string, string> form = new StreamReader(context.Request.InputStream).ReadToEnd()
				.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split('=', 2))
				.ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "");
			string path = context.Request.Url.AbsolutePath.Trim('/');
			string answer;
			try { answer = Answer(path.Substring(path.LastIndexOf('/') + 1), form); }
			catch (Exception e) when (e is FormatException || e is KeyNotFoundException) { answer = Reply(false, "Bad request.", ""); }
			byte[] body = Encoding.UTF8.GetBytes(answer);
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(body);
			context.Response.Close();
		}
	}

	// The game reads the figure after the first colon, the message as the 6th and the data as the 10th piece
	// split at quotes, so messages hold no quote.
	static string Reply (bool success, string message, object data) {
		return "{\"success\":" + (success ? 1 : 0) + ",\"message\":\"" + message + "\",\"data\":\"" + Convert.ToString(data, CultureInfo.InvariantCulture) + "\"}";
	}

	static int Int (string text) { return int.Parse(text, CultureInfo.InvariantCulture); }
	static float Float (string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

	static string Answer (string call, Dictionary<string, string> form) {
		form.TryGetValue("player_name", out string name);
		form.TryGetValue("password", out string password);
		switch (call) {
			case "query_marble_skins":
				return Reply(true, "", string.Join("|", catalogue.Select(s => s.name + ";" + s.price + ";" + s.id)));
			case "query_leaderboard":
				return Reply(true, "", string.Join("|", accounts.OrderByDescending(a => a.Value.hiScore).ThenBy(a => a.Key).Take(10).Select(a => a.Key + ";" + a.Value.hiScore)));
			case "auth":
				if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) return Reply(false, "A player name and a password are needed.", "");
				if (!accounts.ContainsKey(name)) {
					accounts[name] = new Account { password = password };
					return Reply(true, "Registered " + name + ".", "");
				}
				break;
		}
		if (name == null || !accounts.TryGetValue(name, out Account account) || account.password != password) return Reply(false, "Wrong player name or password.", "");
		switch (call) {
			case "auth": return Reply(true, "Welcome back, " + name + ".", "");
			case "query_gold": return Reply(true, "", account.gold);
			case "query_hi_score": return Reply(true, "", account.hiScore);
			case "query_current_score": return Reply(true, "", account.currentScore);
			case "query_marble_skin": return Reply(true, "", account.skin);
			case "query_effects_volume": return Reply(true, "", account.effectsVolume);
			case "query_music_volume": return Reply(true, "", account.musicVolume);
			case "query_mouse_speed": return Reply(true, "", account.mouseSpeed);
			case "update_hi_score": return Reply(true, "", account.hiScore = Int(form["hi_score"]));
			case "update_current_score": return Reply(true, "", account.currentScore = Int(form["current_score"]));
			case "update_effects_volume": return Reply(true, "", account.effectsVolume = Float(form["volume"]));
			case "update_music_volume": return Reply(true, "", account.musicVolume = Float(form["volume"]));
			case "update_mouse_speed": return Reply(true, "", account.mouseSpeed = Float(form["speed"]));
			case "update_marble_skin":
				if (form["skin"] != "green" && !account.skins.Contains(form["skin"])) return Reply(false, "You do not own the skin " + form["skin"] + ".", "");
				return Reply(true, "", account.skin = form["skin"]);
			case "deposit_gold":
				int amount = Int(form["gold_amount"]);
				if (!form.TryGetValue("recipient_name", out string recipientName)) return Reply(true, "", account.gold = Math.Max(0, account.gold + amount));
				if (!accounts.TryGetValue(recipientName, out Account recipient)) return Reply(true, "There is no player named " + recipientName + ".", "no");
				if (amount < 0 || account.gold < amount) return Reply(false, "Not enough gold.", account.gold);
				account.gold -= amount;
				recipient.gold += amount;
				return Reply(true, "", account.gold);
			case "query_my_marble_skins":
				return Reply(true, "", string.Join("|", account.skins.Select(s => s + ";" + catalogue.First(c => c.name == s).id)));
			case "buy_marble_skin":
				(string name, int price, int id) skin = catalogue.FirstOrDefault(c => c.name == form["skin"]);
				if (skin.name == null) return Reply(false, "There is no skin named " + form["skin"] + ".", "");
				if (account.skins.Contains(skin.name)) return Reply(false, "You already own the skin " + skin.name + ".", "");
				if (account.gold < skin.price) return Reply(false, "Not enough gold.", account.gold);
				account.gold -= skin.price;
				account.skins.Add(skin.name);
				return Reply(true, "", account.gold);
			default: return Reply(false, "Unknown call " + call + ".", "");
		}
	}
}
