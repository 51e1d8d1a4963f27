// Stand-in for Unity: objects, components, behaviours and the scene they live in.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine {
	public class Object {
		string objectName = string.Empty;
		public string name {
			get { return this is Component c ? c.gameObject.name : objectName; }
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}
		internal bool destroyed;

		public static bool operator == (Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator != (Object a, Object b) { return !(a == b); }
		public static implicit operator bool (Object o) { return o != null; }
		public override bool Equals (object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode () { return base.GetHashCode(); }

		/// <summary>
		/// Copies only the component list, shallowly, and sends no Awake to the copies; tag and
		/// child objects are not copied, while Unity clones the whole hierarchy and wakes its
		/// scripts.
		/// </summary>
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			GameObject source = (GameObject) original, copy = new GameObject(source.name + "(Clone)");
			foreach (Component c in source.components) {
				Component clone = (Component) c.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		public static void Destroy (Object obj) { if (obj != null) Player.pendingDestroy.Add(obj); }
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal List<GameObject> children = new List<GameObject>();
		internal GameObject parentObject;
		public string tag = "Untagged";
		public Transform transform;
		public bool activeSelf { get; private set; } = true;

		public GameObject () : this("New Game Object") { }
		public GameObject (string name) : this(name, true) { }
		internal GameObject (string name, bool inScene) {
			this.name = name;
			transform = new Transform { gameObject = this };
			if (inScene) Player.objects.Add(this);
		}

		internal bool activeInHierarchy { get { return activeSelf && (parentObject == null || parentObject.activeInHierarchy); } }

		public void SetActive (bool value) { activeSelf = value; }

		public T AddComponent<T> () where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			if (component is MonoBehaviour behaviour && Player.running) Player.Awake(behaviour);
			return component;
		}

		public T GetComponent<T> () where T : Component {
			foreach (Component c in components) if (c is T t) return t;
			return null;
		}

		public Component GetComponent (string type) {
			foreach (Component c in components) if (c.GetType().Name == type) return c;
			return null;
		}

		/// <summary>
		/// A tag that no active object carries gives null here; Unity instead throws when the tag
		/// is not defined at all.
		/// </summary>
		public static GameObject FindGameObjectWithTag (string tag) {
			foreach (GameObject o in Player.objects) if (o.tag == tag && o.activeInHierarchy) return o;
			return null;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T> () where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component { }

	public class Coroutine {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waitingOn;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public Coroutine StartCoroutine (IEnumerator routine) {
			Coroutine coroutine = new Coroutine { routine = routine, owner = this };
			Player.coroutines.Add(coroutine);
			Player.Advance(coroutine);
			return coroutine;
		}

		public void Invoke (string methodName, float time) {
			Player.invokes.Add((this, methodName, Time.time + time));
		}
	}

	/// <summary>
	/// Not kept in the component list, so GetComponent&lt;Transform&gt;() gives null and
	/// AddComponent&lt;RectTransform&gt;() adds a second transform beside this one; in Unity every
	/// object's Transform is a component, and a RectTransform replaces it.
	/// </summary>
	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent {
			get { return gameObject.parentObject == null ? null : gameObject.parentObject.transform; }
			set {
				if (gameObject.parentObject != null) gameObject.parentObject.children.Remove(gameObject);
				gameObject.parentObject = value == null ? null : value.gameObject;
				if (value != null) value.gameObject.children.Add(gameObject);
			}
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 TransformDirection (Vector3 direction) { return rotation * direction; }
		public void Rotate (Vector3 eulers) { rotation = rotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z); }

		public void LookAt (Transform target, Vector3 worldUp) {
			Vector3 direction = target.position - position;
			if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction, worldUp);
		}
	}

	public class RectTransform : Transform {
		public Rect rect = new Rect(-50, -50, 100, 100);
	}
}
