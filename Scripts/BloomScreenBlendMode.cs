/*
 * Two bloom blend choices with fixed values, Screen as 0 and Add as 1.
 */
using UnityEngine;

public enum BloomScreenBlendMode {
    Screen = 0,
    Add = 1,
}
