// Stand-in for Unity: vectors, rotations, rectangles and the maths the scripts call.
using System.Globalization;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		/// <summary>
		/// Only an exactly zero vector gives zero here; Unity also returns zero for very short
		/// vectors.
		/// </summary>
		public Vector3 normalized { get { return this == zero ? zero : From(N.Vector3.Normalize(To(this))); } }

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator * (Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator * (float d, Vector3 a) { return a * d; }
		/// <summary>
		/// Exact comparison, unlike Unity's, which treats vectors within a tiny distance of each
		/// other as equal.
		/// </summary>
		public static bool operator == (Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator != (Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals (object o) { return o is Vector3 v && v == this; }
		public override int GetHashCode () { return To(this).GetHashCode(); }
		public override string ToString () { return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z); }

		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp(t, 0, 1); }

		internal static N.Vector3 To (Vector3 v) { return new N.Vector3(v.x, v.y, v.z); }
		internal static Vector3 From (N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
	}

	public struct Quaternion {
		public float x, y, z, w;

		public static Quaternion identity { get { return From(N.Quaternion.Identity); } }

		// Unity turns about z, then x, then y: the order of yaw, pitch and roll.
		public static Quaternion Euler (float x, float y, float z) {
			const float rad = (float) System.Math.PI / 180f;
			return From(N.Quaternion.CreateFromYawPitchRoll(y * rad, x * rad, z * rad));
		}

		public static Quaternion LookRotation (Vector3 forward, Vector3 upwards) {
			// A zero forward vector gives NaN here, while Unity returns the identity rotation.
			N.Vector3 f = N.Vector3.Normalize(Vector3.To(forward));
			N.Vector3 r = N.Vector3.Normalize(N.Vector3.Cross(Vector3.To(upwards), f));
			N.Vector3 u = N.Vector3.Cross(f, r);
			N.Matrix4x4 m = new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1);
			return From(N.Quaternion.CreateFromRotationMatrix(m));
		}

		public static Quaternion operator * (Quaternion a, Quaternion b) { return From(N.Quaternion.Concatenate(To(b), To(a))); }
		public static Vector3 operator * (Quaternion q, Vector3 v) { return Vector3.From(N.Vector3.Transform(Vector3.To(v), To(q))); }

		static N.Quaternion To (Quaternion q) { return new N.Quaternion(q.x, q.y, q.z, q.w); }
		static Quaternion From (N.Quaternion q) { return new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W }; }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect (float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		internal bool Contains (float px, float py) { return px >= x && px < x + width && py >= y && py < y + height; }
		public override string ToString () {
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:0.00}, y:{1:0.00}, width:{2:0.00}, height:{3:0.00})", x, y, width, height);
		}
	}

	public static class Mathf {
		public static float Clamp (float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static int Clamp (int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Round (float f) { return (float) System.Math.Round(f); }
		public static float Floor (float f) { return (float) System.Math.Floor(f); }
		public static int RoundToInt (float f) { return (int) System.Math.Round(f); }
		public static float Abs (float f) { return System.Math.Abs(f); }
	}

	public static class Random {
		static readonly System.Random random = new System.Random();
		public static float Range (float min, float max) { return min + (float) random.NextDouble() * (max - min); }
	}
}
