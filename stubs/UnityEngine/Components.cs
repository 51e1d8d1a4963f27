// Stand-in for Unity: the built-in components and assets that the scripts use, holding the state they set.
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// velocity and useGravity are only stored; unlike in Unity, nothing here moves the body or
	/// applies gravity.
	/// </summary>
	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool useGravity = true;
		// Mass 1, one fixed step of 0.02 s.
		public void AddForce (Vector3 force) { velocity = velocity + force * Time.fixedDeltaTime; }
	}

	public class Collider : Component { }

	public class Collision {
		public GameObject gameObject;
	}

	public class Renderer : Component {
		public Material material;
	}

	public class Material : Object { }
	public class Texture : Object { }
	public class RenderTexture : Texture { }
	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool playOnAwake = true;
		public bool loop;
		public float volume = 1;
		public bool isPlaying { get; private set; }
		public void Play () { isPlaying = clip != null; }
		public void Stop () { isPlaying = false; }
	}

	public class AudioListener : Behaviour { }

	public enum LightType { Point }

	public class Light : Behaviour {
		public LightType type;
		public float range;
		public float intensity;
	}

	public static class RenderSettings {
		public static Material skybox;
	}

	// Blank placeholders by folder, one per path, named after it.
	public static class Resources {
		internal static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>
		/// Invents a placeholder for any name under these folders, where Unity gives null for a
		/// missing asset.
		/// </summary>
		public static Object Load (string path) {
			if (loaded.TryGetValue(path, out Object asset)) return asset;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (path.StartsWith("Prefabs/")) {
				GameObject prefab = new GameObject(name, false);
				prefab.AddComponent<Renderer>();
				prefab.AddComponent<Collider>();
				prefab.AddComponent<Rigidbody>();
				asset = prefab;
			}
			else if (path.StartsWith("Materials/")) asset = new Material { name = name };
			else if (path.StartsWith("Audio/")) asset = new AudioClip { name = name };
			else if (path.StartsWith("Images/")) asset = new Texture { name = name };
			return loaded[path] = asset;
		}
	}
}
