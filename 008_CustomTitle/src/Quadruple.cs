/*
 * Immutable four-value holder with value equality, the four-component counterpart of Pair. Two
 * instances are equal only when all four components match in order under the default equality
 * comparers. The hash folds the component hashes in sequence, each step multiplying the running
 * value before adding the next component's hash. ToString formats all four components through a
 * format string obtained from StringDecoder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Quadruple<T0, T1, T2, T3> {
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 third;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 fourth;

	public T0 First => first;
	public T1 Second => second;
	public T2 Third => third;
	public T3 Fourth => fourth;

	[DebuggerHidden]
	public Quadruple(T0 first, T1 second, T2 third, T3 fourth) {
		this.first = first;
		this.second = second;
		this.third = third;
		this.fourth = fourth;
	}

	[DebuggerHidden]
	public override bool Equals(object obj) {
		Quadruple<T0, T1, T2, T3> other = obj as Quadruple<T0, T1, T2, T3>;
		// Covers the same-instance case cheaply; a null or differently typed argument yields a
		// null other, which makes the result false.
		if (ReferenceEquals(this, other)) {
			return true;
		}

		return other != null
			&& EqualityComparer<T0>.Default.Equals(first, other.first)
			&& EqualityComparer<T1>.Default.Equals(second, other.second)
			&& EqualityComparer<T2>.Default.Equals(third, other.third)
			&& EqualityComparer<T3>.Default.Equals(fourth, other.fourth);
	}

	[DebuggerHidden]
	public override int GetHashCode() {
		// Repeated multiply-then-add weights earlier components more heavily, so the same values
		// in a different order usually produce a different hash.
		return (((ResourceReader.GetInt(5) * ResourceReader.GetInt(3) + EqualityComparer<T0>.Default.GetHashCode(first)) * ResourceReader.GetInt(3) + EqualityComparer<T1>.Default.GetHashCode(second)) * ResourceReader.GetInt(3) + EqualityComparer<T2>.Default.GetHashCode(third)) * ResourceReader.GetInt(3) + EqualityComparer<T3>.Default.GetHashCode(fourth);
	}

	[DebuggerHidden]
	public override string ToString() {
		string text = StringDecoder.GetString(28955);
		object[] array = new object[4];
		// Each null component is passed as null and is formatted as empty text rather than
		// throwing.
		array[0] = (first != null) ? first.ToString() : null;
		array[1] = (second != null) ? second.ToString() : null;
		array[2] = (third != null) ? third.ToString() : null;
		array[3] = (fourth != null) ? fourth.ToString() : null;
		return string.Format(null, text, array);
	}
}
