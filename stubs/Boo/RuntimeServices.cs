// Stand-in for the Boo runtime's RuntimeServices and Builtins, written from the callers in this repository:
// the dynamic truth, equality, conversion and string joining that compiled UnityScript calls.
using System;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		// Null, false, "", a zero number and a destroyed engine object are false; anything else is true.
		public static bool ToBool(object value)
		{
			switch (value)
			{
				case null: return false;
				case bool b: return b;
				case string s: return s.Length != 0;
				case UnityEngine.Object o: return o;
				case IConvertible c when IsNumber(value): return c.ToDouble(null) != 0;
				default: return true;
			}
		}

		// Numbers compare by value whatever their type; engine objects by the engine's rule (destroyed equals null).
		public static bool EqualityOperator(object lhs, object rhs)
		{
			UnityEngine.Object a = lhs as UnityEngine.Object, b = rhs as UnityEngine.Object;
			if (a is not null || b is not null)
				return (a is not null || lhs == null) && (b is not null || rhs == null) && a == b;
			if (lhs == null || rhs == null) return lhs == rhs;
			if (IsNumber(lhs) && IsNumber(rhs))
				return Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
			return lhs.Equals(rhs);
		}

		// A value of another type is converted when it can be, as for numbers and strings; otherwise
		// it is returned unchanged.
		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType.IsInstanceOfType(value)) return value;
			if (value is IConvertible && (toType.IsPrimitive || toType == typeof(string)))
				return Convert.ChangeType(value, toType);
			return value;
		}

		public static string op_Addition(string lhs, string rhs) => string.Concat(lhs, rhs);
		public static string op_Addition(string lhs, object rhs) => string.Concat(lhs, rhs);
		public static string op_Addition(object lhs, string rhs) => string.Concat(lhs, rhs);

		static bool IsNumber(object o) => o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint
			|| o is long || o is ulong || o is float || o is double || o is decimal;
	}
}

namespace Boo.Lang
{
	public static class Builtins
	{
		public static void print(object value) => Console.WriteLine(value);
	}
}
