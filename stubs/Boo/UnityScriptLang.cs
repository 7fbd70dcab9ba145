// Stand-in for UnityScript's runtime (UnityScript.Lang.Array and UnityRuntimeServices), written from the
// callers in this repository.
using System;
using System.Collections;

namespace UnityScript.Lang
{
	// UnityScript's growable list of any values.
	public class Array : CollectionBase
	{
		public Array() { }
		public Array(params object[] items) => InnerList.AddRange(items);

		public int length => InnerList.Count;

		public object this[int index] { get => InnerList[index]; set => InnerList[index] = value; }

		public void push(object value) => InnerList.Add(value);
		public void Push(object value) => InnerList.Add(value);

		// A plain .NET array of the given element type holding the values.
		public System.Array ToBuiltin(Type type) => InnerList.ToArray(type);
	}

	// What compiled for-in loops call: walk any collection, and write a loop value back into a list.
	public static class UnityRuntimeServices
	{
		public static IEnumerator GetEnumerator(object obj)
		{
			if (obj is IList list) return new ListEnumerator(list);
			return obj as IEnumerator ?? ((IEnumerable)obj).GetEnumerator();
		}

		public static void Update(IEnumerator e, object newValue)
		{
			if (e is ListEnumerator l) l.list[l.index] = newValue;
		}

		class ListEnumerator : IEnumerator
		{
			internal IList list;
			internal int index = -1;

			public ListEnumerator(IList list) => this.list = list;
			public object Current => list[index];
			public bool MoveNext() => ++index < list.Count;
			public void Reset() => index = -1;
		}
	}
}
