// Stand-in for the Unity player: the scene's objects and a frame loop at a fixed 0.02 s, fed by input lines
// (see README.md) in place of a keyboard, a mouse and the physics engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn {
	public static class Player {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pendingDestroy = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static bool running, quit;
		public static TextWriter output = Console.Out;
		static List<string> screen = new List<string>();
		static (string kind, GameObject a, GameObject b)? contact;
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		public static void Reset () {
			objects.Clear(); pendingDestroy.Clear(); coroutines.Clear(); invokes.Clear(); screen.Clear();
			running = quit = false;
			Time.frameCount = 0;
			Input.held.Clear();
			Input.mousePosition = Vector3.zero;
			GUI.keyboard = null;
			Resources.loaded.Clear();
		}

		public static void Run (TextReader input) {
			for (string line; !quit && (line = input.ReadLine()) != null; ) Step(line);
		}

		public static void Step (string line) {
			if (!running) {
				running = true;
				foreach (MonoBehaviour behaviour in Behaviours()) Awake(behaviour);
			}
			string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
			switch (words.Length == 0 ? "" : words[0]) {
				case "": Frame(); break;
				case "screen": foreach (string element in screen) output.WriteLine(element); break;
				case "wait": for (int n = Frames(words[1]); n > 0; n--) Frame(); break;
				case "key":
					Input.down.Add(words[1]); Input.held.Add(words[1]); Input.up.Add(words[1]);
					Frame();
					Input.held.Remove(words[1]);
					break;
				case "hold":
					Input.down.Add(words[1]); Input.held.Add(words[1]);
					for (int n = Math.Max(1, Frames(words[2])); n > 0; n--) Frame();
					Input.held.Remove(words[1]); Input.up.Add(words[1]);
					Frame();
					break;
				case "click":
					Input.click = (Number(words[1]), Number(words[2]));
					Input.mousePosition = new Vector3(Number(words[1]), UnityEngine.Screen.height - Number(words[2]), 0);
					Input.mouseDown = Input.mouseUp = true;
					Frame();
					break;
				case "drag":
					Input.mouseX = Number(words[1]); Input.mouseY = Number(words[2]);
					Input.mousePosition = Input.mousePosition + new Vector3(Input.mouseX, Input.mouseY, 0);
					Input.mouseDown = true;
					Frame();
					Input.mouseUp = true;
					Frame();
					break;
				case "scroll": Input.scroll = Number(words[1]); Frame(); break;
				case "type": Input.typed = line.TrimStart().Length > 5 ? line.TrimStart().Substring(5) : ""; Frame(); break;
				case "collide":
				case "trigger":
					GameObject a = Newest(words[1]), b = Newest(words[2]);
					if (a != null && b != null) contact = (words[0], a, b);
					Frame();
					break;
				case "move":
					GameObject moved = Newest(words[1]);
					if (moved != null) {
						moved.transform.position = new Vector3(Number(words[2]), Number(words[3]), Number(words[4]));
						Rigidbody body = moved.GetComponent<Rigidbody>();
						if (body != null) body.velocity = body.angularVelocity = Vector3.zero;
					}
					Frame();
					break;
				default: Console.Error.WriteLine("Unknown input line: " + line); break;
			}
		}

		static float Number (string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
		static int Frames (string seconds) { return (int) Math.Round(Number(seconds) / Time.fixedDeltaTime); }

		static GameObject Newest (string name) {
			GameObject found = objects.LastOrDefault(o => o.name == name && o.activeInHierarchy);
			if (found == null) Console.Error.WriteLine("No active object named " + name);
			return found;
		}

		static List<MonoBehaviour> Behaviours () {
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
		}

		internal static void Awake (MonoBehaviour behaviour) { Send(behaviour, "Awake"); }

		static void Send (MonoBehaviour behaviour, string message, params object[] args) {
			(Type, string) key = (behaviour.GetType(), message);
			if (!messages.TryGetValue(key, out MethodInfo method)) {
				method = messages[key] = behaviour.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
			}
			try { method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Console.Error.WriteLine(e); }
		}

		static void Broadcast (string message, GameObject on = null, params object[] args) {
			foreach (MonoBehaviour behaviour in Behaviours()) {
				if (behaviour.started && (on == null || behaviour.gameObject == on)) Send(behaviour, message, args);
			}
		}

		internal static void Advance (Coroutine coroutine) {
			try {
				if (coroutine.routine.MoveNext()) coroutine.waitingOn = coroutine.routine.Current;
				else coroutine.done = true;
			}
			catch (Exception e) {
				Console.Error.WriteLine(e);
				coroutine.done = true;
			}
		}

		/// <summary>
		/// Each frame sends FixedUpdate once and simulates no physics; contacts arise only from
		/// collide and trigger lines.
		/// </summary>
		static void Frame () {
			Time.frameCount++;
			Event.current.keyCode = Enum.GetValues<KeyCode>().FirstOrDefault(k => Input.GetKeyDown(k));

			for (List<MonoBehaviour> due; (due = Behaviours().FindAll(b => !b.started)).Count > 0; ) {
				foreach (MonoBehaviour behaviour in due) { behaviour.started = true; Send(behaviour, "Start"); }
			}
			Broadcast("FixedUpdate");
			// Messages go out even when the objects lack the colliders or rigidbodies Unity would
			// need, and a trigger on an object without a Collider passes null.
			if (contact is var (kind, a, b)) {
				contact = null;
				if (kind == "collide") {
					Broadcast("OnCollisionEnter", a, new Collision { gameObject = b });
					Broadcast("OnCollisionEnter", b, new Collision { gameObject = a });
				}
				else {
					Broadcast("OnTriggerEnter", a, b.GetComponent<Collider>());
					Broadcast("OnTriggerEnter", b, a.GetComponent<Collider>());
				}
			}
			Broadcast("Update");
			// Any yielded value other than an unfinished Coroutine or WWW resumes on the next
			// frame, so timed waits that Unity would hold are not honoured; a coroutine ends only
			// when its owner is destroyed, not when its object is deactivated as in Unity.
			foreach (Coroutine coroutine in coroutines.ToArray()) {
				if (coroutine.done || coroutine.owner.destroyed) coroutine.done = true;
				else if (!(coroutine.waitingOn is Coroutine inner && !inner.done) && !(coroutine.waitingOn is WWW www && !www.isDone)) Advance(coroutine);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (var due in invokes.FindAll(i => i.time <= Time.time)) {
				invokes.Remove(due);
				if (!due.owner.destroyed) Send(due.owner, due.method);
			}
			Broadcast("LateUpdate");
			GUI.pass = new List<string>();
			Broadcast("OnGUI");
			screen = GUI.pass;

			foreach (Object destroyed in pendingDestroy.ToArray()) Kill((GameObject) destroyed);
			pendingDestroy.Clear();
			Input.down.Clear(); Input.up.Clear();
			Input.mouseDown = Input.mouseUp = false;
			Input.mouseX = Input.mouseY = Input.scroll = 0;
			Input.click = null;
			Input.typed = null;
		}

		static void Kill (GameObject o) {
			o.destroyed = true;
			objects.Remove(o);
			foreach (Component c in o.components) c.destroyed = true;
			foreach (GameObject child in o.children.ToArray()) Kill(child);
		}
	}
}
