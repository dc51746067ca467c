/*
 * Serializable value type pairing a SandTileController and a Direction with three boolean flags.
 */
using System;
using UnityEngine;

[Serializable]
public struct SandTileInfo
{
    public SandTileController tile;
    public Direction to;
    public bool startsFromNil;
    public bool endsToNil;
    public bool holeToNonHole;
}
