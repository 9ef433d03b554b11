/*
 * Bit flags marking a tile as flipped horizontally, flipped vertically or rotated, which can be
 * combined with bitwise OR.
 */
using System;
using UnityEngine;

[Flags]
public enum tk2dTileFlags
{
    /// <summary>
    /// Each flag is a single distinct bit (bits 24, 25 and 26), so combined flags never overlap.
    /// </summary>
    None = 0, FlipX = 0x1000000, FlipY = 0x2000000, Rot90 = 0x4000000,
}
