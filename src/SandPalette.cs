/*
 * Holds the sprite clips for every sand flow shape and advances one shared frame index that all
 * sand tiles read. GetClip maps a tile's start and main directions and its start/end flags to one
 * clip. CreateGrid builds a TileGrid filled with copies of the tile prefab. FillPaletteWithTexture
 * copies a sliced sprite sheet into the clip arrays in a fixed order. The frame index wraps at
 * up.Length, so every clip a tile uses must hold at least that many frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class SandPalette : MonoBehaviour
{
    [Header("Grid Creation")]
    public int width;
    public int height;
    public GameObject tile;
    /// <summary>
    /// Size in pixels; CreateGrid divides it by Globals.PPU for world placement, while TileGrid
    /// receives the pixel value.
    /// </summary>
    public int tileSize = 1 * 19;

    [Header("Downs")]
    public Sprite[] down = new Sprite[4];
    public Sprite[] downRight = new Sprite[4];
    public Sprite[] downLeft = new Sprite[4];
    public Sprite[] downStart = new Sprite[4];
    public Sprite[] downEnd = new Sprite[4];
    [Header("Ups")]
    public Sprite[] up = new Sprite[4];
    public Sprite[] upRight = new Sprite[4];
    public Sprite[] upLeft = new Sprite[4];
    public Sprite[] upStart = new Sprite[4];
    public Sprite[] upEnd = new Sprite[4];
    [Header("Lefts")]
    public Sprite[] left = new Sprite[4];
    public Sprite[] leftUp = new Sprite[4];
    public Sprite[] leftDown = new Sprite[4];
    public Sprite[] leftStart = new Sprite[4];
    public Sprite[] leftEnd = new Sprite[4];
    [Header("Rights")]
    public Sprite[] right = new Sprite[4];
    public Sprite[] rightUp = new Sprite[4];
    public Sprite[] rightDown = new Sprite[4];
    public Sprite[] rightStart = new Sprite[4];
    public Sprite[] rightEnd = new Sprite[4];
    [Header("Specials")]
    public Sprite[] whirpool = new Sprite[4];
    public Sprite[] upRightStart = new Sprite[4];
    public Sprite[] downRightStart = new Sprite[4];
    public Sprite[] leftDownStart = new Sprite[4];
    public Sprite[] rightDownEnd = new Sprite[4];
    public Sprite[] upStartEnd = new Sprite[4];
    public Sprite[] downStartEnd = new Sprite[4];
    public Sprite[] rightStartEnd = new Sprite[4];
    public Sprite[] leftStartEnd = new Sprite[4];
    public Sprite[] upRightEnd = new Sprite[4];

    [Header("Base Texture")]
    public Texture2D texture;

    [HideInInspector]
    public int currentSpriteIndex;
    /// <summary>
    /// Frames per second of the shared animation.
    /// </summary>
    public float speed = 1;
    public float playerSpeed = 10;
    private float toNextStep;
    public bool drawGizmo;

    public void CreateGrid()
    {
        float tileSize = this.tileSize / Globals.PPU;

        GameObject grid = new GameObject("Grid");
        TileGrid tileGrid = grid.AddComponent<TileGrid>();
        tileGrid.width = width;
        tileGrid.height = height;
        tileGrid.tileSize = this.tileSize;
        // Shifts the grid by half a tile; with a world tile size of 1, tiles sit at (i, j) and the
        // offset is (-0.5, -0.5).
        tileGrid.offset = -new Vector2(tileSize, tileSize) / 2;

        grid.transform.parent = this.transform;

        Transform parent = grid.transform;
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                GameObject g = Instantiate(tile);
                g.transform.parent = parent;
                g.transform.position = new Vector2(i * tileSize, j * tileSize);
            }
        }

    }

    #region MONO
    /// <summary>
    /// When the countdown reaches zero, advance one frame and wait 1/speed seconds; speed 4 gives
    /// 0.25 s per frame, cycling 0,1,2,3,0 with four-frame clips.
    /// </summary>
    private void Update()
    {
        if (toNextStep <= 0)
        {
            currentSpriteIndex = (currentSpriteIndex + 1) % up.Length;
            toNextStep = (1 / speed);
        }
        toNextStep -= Time.deltaTime;
    }
    #endregion


    /// <summary>
    /// A None start means a straight flow, and a None main direction means the whirlpool. Turns
    /// ignore some flags, and combinations with no branch, such as Up into Down, return null.
    /// Example: start Right, main Down, endsToNil gives rightDownEnd.
    /// </summary>
    internal Sprite[] GetClip(Direction startDirection, Direction mainDirection, bool startFromNil, bool endsToNil)
    {
        if (startDirection == Direction.None)
            startDirection = mainDirection;
        if (mainDirection == Direction.None)
            return whirpool;


        if (mainDirection == Direction.Down)
        {
            if (startDirection == mainDirection)
            {//Down
                if (startFromNil && endsToNil)
                {
                    return downStartEnd;
                }
                else if (startFromNil)
                {
                    return downStart;
                }
                else if (endsToNil)
                {
                    return downEnd;
                }
                else
                    return down;
            }
            else if (startDirection == Direction.Right)
            {
                if (endsToNil)
                {
                    return rightDownEnd;
                }
                else
                    return rightDown;
            }
            else if (startDirection == Direction.Left)
            {
                if (startFromNil)
                {
                    return leftDownStart;
                }
                else
                    return leftDown;
            }
        }
        else if (mainDirection == Direction.Up)
        {
            if (startDirection == mainDirection)
            {//Up
                if (startFromNil && endsToNil)
                {
                    return upStartEnd;
                }
                else if (startFromNil)
                {
                    return upStart;
                }
                else if (endsToNil)
                {
                    return upEnd;
                }
                else
                    return up;
            }
            else if (startDirection == Direction.Right)
            {
                return rightUp;
            }
            else if (startDirection == Direction.Left)
            {
                return leftUp;
            }
        }
        else if (mainDirection == Direction.Left)
        {
            if (startDirection == mainDirection)
            {//Left
                if (startFromNil && endsToNil)
                {
                    return leftStartEnd;
                }
                else if (startFromNil)
                {
                    return leftStart;
                }
                else if (endsToNil)
                {
                    return leftEnd;
                }
                else
                    return left;
            }
            else if (startDirection == Direction.Up)
            {
                return upLeft;
            }
            else if (startDirection == Direction.Down)
            {
                return downLeft;
            }
        }
        else if (mainDirection == Direction.Right)
        {
            if (startDirection == mainDirection)
            {//Right
                if (startFromNil && endsToNil)
                {
                    return rightStartEnd;
                }
                else if (startFromNil)
                {
                    return rightStart;
                }
                else if (endsToNil)
                {
                    return rightEnd;
                }
                else
                    return right;
            }
            else if (startDirection == Direction.Up)
            {
                if (startFromNil)
                {
                    return upRightStart;
                }
                else if (endsToNil)
                {
                    return upRightEnd;
                }
                return upRight;

            }
            else if (startDirection == Direction.Down)
            {
                if (startFromNil)
                {
                    return downRightStart;
                }
                return downRight;
            }
        }

        return null;
    }

    /// <summary>
    /// Consumes cycle sprites per clip from sprites, in list order, over 30 clips, so sprites needs
    /// 30 × cycle entries. The sprites are written into the existing arrays, so each must be at
    /// least cycle long. With cycle 4, whirpool is the 22nd clip and takes sprites 84 to 87.
    /// </summary>
    public void FillPaletteWithTexture(Sprite[] sprites, int cycle)
    {
        List<Sprite[]> spriteList = new List<Sprite[]>();
        spriteList.Add(down);
        spriteList.Add(left);
        spriteList.Add(right);
        spriteList.Add(up);

        spriteList.Add(downRight);
        spriteList.Add(downLeft);
        spriteList.Add(leftDown);
        spriteList.Add(rightDown);

        spriteList.Add(upRight);
        spriteList.Add(upLeft);
        spriteList.Add(rightUp);
        spriteList.Add(leftUp);

        spriteList.Add(downStart);
        spriteList.Add(downEnd);
        spriteList.Add(upEnd);
        spriteList.Add(upStart);
        spriteList.Add(rightStart);
        spriteList.Add(rightEnd);
        spriteList.Add(leftStart);
        spriteList.Add(leftEnd);

        spriteList.Add(upRightStart);
        spriteList.Add(whirpool);
        spriteList.Add(downRightStart);
        spriteList.Add(leftDownStart);
        spriteList.Add(rightDownEnd);
        spriteList.Add(downStartEnd);
        spriteList.Add(upStartEnd);
        spriteList.Add(rightStartEnd);
        spriteList.Add(leftStartEnd);
        spriteList.Add(upRightEnd);

        int index = 0;
        foreach (Sprite[] sprs in spriteList)
        {
            for (int i = 0; i < cycle; i++)
            {
                Debug.Log(i + index + " " + sprites[i + index].name);
                sprs[i] = sprites[i + index];
            }
            index += cycle;
        }
    }
}
