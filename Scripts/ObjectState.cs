/*
 * Names four object states: the steady ENABLED and DISABLED, plus ENABLING and DISABLING.
 */
using System;

[Serializable]
public enum ObjectState
{
	ENABLED,
	DISABLED,
	ENABLING,
	DISABLING
}
