// Stand-in for Unity's immediate-mode GUI: each call of an OnGUI pass is recorded for the player's
// screen line; buttons answer the frame's click and text fields take typed text when they have the keyboard.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine {
	public enum KeyCode { None, Return, BackQuote, Escape }
	public enum ScaleMode { StretchToFill }
	public enum TextAnchor { MiddleCenter, MiddleRight }

	public static class Screen {
		/// <summary>
		/// Fixed at 1024 by 768, whereas Unity reports the real window size.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public class Event {
		public static Event current = new Event();
		public KeyCode keyCode;
	}

	public class GUIContent {
		public string text;
		public GUIContent (string text) { this.text = text; }
	}

	public class GUIStyle {
		public TextAnchor alignment;
		public GUIStyle () { }
		public GUIStyle (GUIStyle other) { alignment = other.alignment; }
	}

	public class GUISkin {
		/// <summary>
		/// Ignores the name and returns a fresh style on each call, unlike Unity, which returns the
		/// style stored in the skin.
		/// </summary>
		public GUIStyle GetStyle (string styleName) { return new GUIStyle(); }
	}

	public static class GUI {
		public static GUISkin skin = new GUISkin();
		internal static List<string> pass = new List<string>();
		internal static string keyboard;
		static string nextControlName;

		static void Record (string kind, Rect r, string text) {
			pass.Add(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.##}, {2:0.##}, {3:0.##}, {4:0.##}) {5}", kind, r.x, r.y, r.width, r.height, text));
		}

		static bool Clicked (Rect r) { return Input.click.HasValue && r.Contains(Input.click.Value.x, Input.click.Value.y); }

		public static void Label (Rect position, string text) { Record("Label", position, text); }
		public static void Label (Rect position, string text, GUIStyle style) { Record("Label", position, text); }
		public static void Label (Rect position, GUIContent content) { Record("Label", position, content.text); }
		public static void Box (Rect position, string text) { Record("Box", position, text); }

		public static bool Button (Rect position, string text) {
			Record("Button", position, text);
			return Clicked(position);
		}

		public static void DrawTexture (Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { Record("DrawTexture", position, image == null ? "" : image.name); }
		public static void DrawTexture (Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { DrawTexture(position, image, scaleMode, alphaBlend); }

		public static string TextField (Rect position, string text) { return Field("TextField", position, text, int.MaxValue, null); }
		public static string TextField (Rect position, string text, int maxLength) { return Field("TextField", position, text, maxLength, null); }
		public static string PasswordField (Rect position, string password, char maskChar, int maxLength) { return Field("PasswordField", position, password, maxLength, maskChar); }

		/// <summary>
		/// Typed text is only appended and cut to maxLength; unlike Unity's field, there is no
		/// cursor, deletion or selection.
		/// </summary>
		static string Field (string kind, Rect position, string text, int maxLength, char? mask) {
			string control = nextControlName ?? kind + position;
			nextControlName = null;
			if (Clicked(position)) keyboard = control;
			if (keyboard == control && Input.typed != null) {
				text += Input.typed;
				if (text.Length > maxLength) text = text.Substring(0, maxLength);
				Input.typed = null;
			}
			Record(keyboard == control ? kind + " [keyboard]" : kind, position, mask.HasValue ? new string(mask.Value, text.Length) : text);
			return text;
		}

		public static void SetNextControlName (string name) { nextControlName = name; }
		public static void FocusControl (string name) { keyboard = name; }
	}
}
