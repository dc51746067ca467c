/*
 * Rounds the local position to the pixel grid after each frame's updates.
 */
using UnityEngine;

public class SnapToGrid : MonoBehaviour
{
    void LateUpdate()
    {
        var pos = transform.localPosition;
        // With a PPU of 16, an x of 0.37 becomes round(5.92) / 16 = 6 / 16 = 0.375.
        pos.x = Mathf.Round(pos.x * Globals.PPU) / Globals.PPU;
        pos.y = Mathf.Round(pos.y * Globals.PPU) / Globals.PPU;
        transform.localPosition = pos;
    }
}
