/*
 * Names three mouse-axis choices: both X and Y, X alone, or Y alone.
 */
using System;

[Serializable]
public enum Axes
{
	MouseXandY, MouseX, MouseY
}
