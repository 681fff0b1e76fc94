/*
 * Immutable two-value holder with value semantics. Two pairs are equal when both components match
 * under the default equality comparers, and the hash mixes both component hashes, so pairs can
 * serve as dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1> {
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 first;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 second;

	public T0 First => first;
	public T1 Second => second;

	[DebuggerHidden]
	public Pair(T0 first, T1 second) {
		this.first = first;
		this.second = second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj) {
		Pair<T0, T1> other = obj as Pair<T0, T1>;
		// Same instance short-circuits; a null or differently typed argument leaves other null and
		// fails below.
		if (ReferenceEquals(this, other)) {
			return true;
		}

		return other != null
			&& EqualityComparer<T0>.Default.Equals(first, other.first)
			&& EqualityComparer<T1>.Default.Equals(second, other.second);
	}

	[DebuggerHidden]
	public override int GetHashCode() {
		// Order-sensitive combination: the first hash is multiplied again before the second is
		// added, so pairs with swapped components usually hash differently.
		return (ResourceReader.GetInt(2) * ResourceReader.GetInt(3) + EqualityComparer<T0>.Default.GetHashCode(first)) * ResourceReader.GetInt(3) + EqualityComparer<T1>.Default.GetHashCode(second);
	}

	[DebuggerHidden]
	public override string ToString() {
		string text = StringDecoder.GetString(29145);
		object[] array = new object[2];
		// Null components stay null in the array, and string.Format renders them as empty text.
		array[0] = (first != null) ? first.ToString() : null;
		array[1] = (second != null) ? second.ToString() : null;
		return string.Format(null, text, array);
	}
}
