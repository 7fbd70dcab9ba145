/*
 * Enumerates three falloff shapes by name: Gauss, Linear and Needle, as a serializable option.
 */
using System;

[Serializable]
public enum FallOff
{
	Gauss,
	Linear,
	Needle
}
