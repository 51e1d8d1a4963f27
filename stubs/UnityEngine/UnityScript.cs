// Stand-in for the UnityScript and Boo runtimes: the duck-typed calls of decompiled scripts, by reflection.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Boo.Lang {
	[AttributeUsage(AttributeTargets.All)]
	public class DuckTypedAttribute : Attribute { }
}

namespace Boo.Lang.Runtime {
	public class RuntimeServices {
		const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance;

		public static object GetProperty (object target, string name) {
			Type type = target.GetType();
			FieldInfo field = type.GetField(name, Members);
			if (field != null) return field.GetValue(target);
			PropertyInfo property = type.GetProperty(name, Members);
			if (property == null) throw new MissingMemberException(type.Name, name);
			return property.GetValue(target);
		}

		public static void SetProperty (object target, string name, object value) {
			Type type = target.GetType();
			FieldInfo field = type.GetField(name, Members);
			if (field != null) { field.SetValue(target, value); return; }
			PropertyInfo property = type.GetProperty(name, Members);
			if (property == null) throw new MissingMemberException(type.Name, name);
			property.SetValue(target, value);
		}

		public static object GetSlice (object target, string name, object[] args) { return ((IList) target)[Convert.ToInt32(args[0])]; }

		public static object Coerce (object value, Type toType) {
			return value == null || toType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
		}

		public static bool ToBool (object value) { return value is bool b ? b : value != null; }
		public static int UnboxInt32 (object value) { return Convert.ToInt32(value); }
		public static float UnboxSingle (object value) { return Convert.ToSingle(value); }
		public static string op_Addition (string lhs, string rhs) { return lhs + rhs; }

		public static bool EqualityOperator (object lhs, object rhs) {
			if (lhs is UnityEngine.Object || rhs is UnityEngine.Object) return (lhs as UnityEngine.Object) == (rhs as UnityEngine.Object);
			return Equals(lhs, rhs);
		}

		public static object InvokeBinaryOperator (string operatorName, object lhs, object rhs) {
			bool integers = lhs is int && rhs is int;
			switch (operatorName) {
				case "op_Addition":
					if (lhs is string || rhs is string) return Convert.ToString(lhs, CultureInfo.InvariantCulture) + Convert.ToString(rhs, CultureInfo.InvariantCulture);
					return integers ? (object) ((int) lhs + (int) rhs) : Convert.ToSingle(lhs) + Convert.ToSingle(rhs);
				case "op_Multiply":
					return integers ? (object) ((int) lhs * (int) rhs) : Convert.ToSingle(lhs) * Convert.ToSingle(rhs);
				case "op_GreaterThan":
					return Convert.ToDouble(lhs) > Convert.ToDouble(rhs);
				// Only addition, multiplication and greater-than are handled, and any other
				// operator throws, while Boo's runtime also dispatches operators such as
				// subtraction and division.
				default:
					throw new NotSupportedException(operatorName);
			}
		}
	}
}

namespace UnityScript.Lang {
	public class UnityRuntimeServices : Boo.Lang.Runtime.RuntimeServices {
		// Calls the method that fits the arguments' runtime types (static where the target is a Type), and
		// starts an IEnumerator that it returns as a coroutine on a target of scriptBaseType.
		public static object Invoke (object target, string name, object[] args, Type scriptBaseType) {
			Type type = target as Type ?? target.GetType();
			BindingFlags flags = BindingFlags.Public | (target is Type ? BindingFlags.Static : BindingFlags.Instance);
			foreach (MethodInfo method in type.GetMethods(flags)) {
				// An argument fits only if it is already an instance of the parameter type, so no
				// numeric conversion takes place: an int does not match a float parameter, as it
				// would under Boo's runtime dispatch.
				if (method.Name != name || !Fits(method.GetParameters(), args)) continue;
				object result = method.Invoke(target is Type ? null : target, BindingFlags.DoNotWrapExceptions, null, args, null);
				if (result is IEnumerator routine && scriptBaseType.IsInstanceOfType(target)) return ((UnityEngine.MonoBehaviour) target).StartCoroutine(routine);
				return result;
			}
			throw new MissingMethodException(type.Name, name);
		}

		static bool Fits (ParameterInfo[] parameters, object[] args) {
			if (parameters.Length != args.Length) return false;
			for (int i = 0; i < args.Length; i++) {
				Type type = parameters[i].ParameterType;
				if (args[i] == null ? type.IsValueType : !type.IsInstanceOfType(args[i])) return false;
			}
			return true;
		}
	}

	public static class UnityBuiltins {
		public static int parseInt (string value) { return int.Parse(value, CultureInfo.InvariantCulture); }
		public static float parseFloat (string value) { return float.Parse(value, CultureInfo.InvariantCulture); }
	}

	public static class Extensions {
		public static int get_length (string value) { return value.Length; }
	}

	public class Array {
		readonly ArrayList items = new ArrayList();
		public int length { get { return items.Count; } }
		public object this[int index] {
			get { return items[index]; }
			set { if (index == items.Count) items.Add(value); else items[index] = value; }
		}
	}
}
