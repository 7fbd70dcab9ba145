/*
 * Names one of the three spatial axes, X, Y or Z, as a serializable choice.
 */
using System;

[Serializable]
public enum DesiredAxis
{
	X,
	Y,
	Z
}
