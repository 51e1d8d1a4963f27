// Stand-in for Unity: input, time, the application, logging, screenshots and web requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using UnityStandIn;

namespace UnityEngine {
	public static class Input {
		internal static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		internal static bool mouseDown, mouseUp;
		internal static float mouseX, mouseY, scroll;
		internal static (float x, float y)? click;
		internal static string typed;
		public static Vector3 mousePosition { get; internal set; }

		internal static string Name (KeyCode key) {
			switch (key) {
				case KeyCode.Return: return "return";
				case KeyCode.BackQuote: return "`";
				case KeyCode.Escape: return "escape";
				default: return "";
			}
		}

		public static bool GetKey (KeyCode key) { return held.Contains(Name(key)); }
		public static bool GetKeyDown (KeyCode key) { return down.Contains(Name(key)); }
		public static bool GetKeyDown (string name) { return down.Contains(name); }
		public static bool GetKeyUp (string name) { return up.Contains(name); }
		/// <summary>
		/// Only button 0 is ever reported as pressed or released in this stub, while Unity also
		/// reports the right and middle buttons (1 and 2).
		/// </summary>
		public static bool GetMouseButtonDown (int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp (int button) { return button == 0 && mouseUp; }

		static float Key (string name) { return held.Contains(name) ? 1 : 0; }

		public static float GetAxis (string axisName) {
			switch (axisName) {
				case "Horizontal": return Key("d") - Key("a");
				case "Vertical": return Key("w") - Key("s");
				case "Mouse X": return mouseX;
				case "Mouse Y": return mouseY;
				case "Mouse ScrollWheel": return scroll;
				default: return 0;
			}
		}

		/// <summary>
		/// Returns exactly what GetAxis does, unlike Unity, where GetAxis smooths keyboard axes and
		/// GetAxisRaw gives the unsmoothed value.
		/// </summary>
		public static float GetAxisRaw (string axisName) { return GetAxis(axisName); }
	}

	public static class Time {
		internal const float fixedDeltaTime = 0.02f;
		internal static long frameCount;
		public static float time { get { return (float) (frameCount * (double) fixedDeltaTime); } }
		/// <summary>
		/// The step is always 0.02 in this stub, while Unity's deltaTime is the measured time of
		/// the last frame.
		/// </summary>
		public static float deltaTime { get { return fixedDeltaTime; } }
	}

	public static class Application {
		/// <summary>
		/// Only writes a line, where Unity opens the URL in a browser.
		/// </summary>
		public static void OpenURL (string url) { Player.output.WriteLine("Opening URL: " + url); }
		public static void Quit () { Player.quit = true; }
	}

	public static class Debug {
		public static void Log (object message) { Player.output.WriteLine(message); }
		public static void LogException (Exception exception, Object context) { Console.Error.WriteLine(exception); }
	}

	public static class ScreenCapture {
		public static void CaptureScreenshot (string filename) {
			File.WriteAllBytes(filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="));
		}
	}

	public class WWWForm {
		readonly List<string> fields = new List<string>();
		public void AddField (string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
		public void AddField (string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" }; } }
	}

	// A real HTTP POST, sent at once and answered after one whole frame in flight, as over a network;
	// WWW_ORIGIN, where set, replaces the URL's scheme, host and port.
	public class WWW {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly long sentFrame = Time.frameCount;
		public string text = string.Empty;
		internal bool isDone { get { return Time.frameCount > sentFrame + 1; } }

		public WWW (string url, byte[] postData, Dictionary<string, string> headers) {
			string origin = System.Environment.GetEnvironmentVariable("WWW_ORIGIN");
			if (!string.IsNullOrEmpty(origin)) url = origin.TrimEnd('/') + new Uri(url).PathAndQuery;
			try {
				ByteArrayContent content = new ByteArrayContent(postData);
				foreach (KeyValuePair<string, string> header in headers) content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				using HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
				text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
			}
			catch (Exception) { }
		}
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem {
		public static EventSystem current = new EventSystem();
		/// <summary>
		/// Always false here, unlike Unity, which reports whether the pointer is over an object
		/// that the event system handles.
		/// </summary>
		public bool IsPointerOverGameObject () { return false; }
	}
}

namespace UnityEngine.UI {
	// Only so that `using UnityEngine.UI;` compiles: the scripts use none of its types.
	internal class Graphic { }
}
