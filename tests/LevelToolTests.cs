/*
 * Level tools are run directly on their components and the objects they build or change are read
 * back. PositionSpriteSlices turns the slices of one texture into placed objects whose layers,
 * colliders and colours follow their names. PositionMultiplier rescales every position, collider
 * shape and sort order by the ratio of its currentPPU to the PPU of 10, hidden objects included.
 * SandPalette builds a TileGrid of tile copies and fills its animation clips from a strip of
 * sprites.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>The level-building tools called on a component: positions rescaled, sand grids and palettes filled.</summary>
public class LevelToolTests : GameTest
{
    [Fact]
    public void SpriteSlicesBecomeObjectsPlacedByTheirRectsWithLayersAndCollidersFromTheirNames()
    {
        PositionSpriteSlices builder = null;
        EngineLoop.BuildScene(() =>
        {
            // The Common scene object is activated before the tool components are built.
            Scenes.Common().gameObject.SetActive(true);
            builder = new GameObject("Slicer").AddComponent<PositionSpriteSlices>();
        });
        EngineLoop.Step();
        var sheet = new Texture2D(64, 32) { name = "walls" };
        // Every slice comes from the same 64 by 32 sheet, sits at y 10, is 16 pixels square and
        // uses PPU 10. The first slice is placed at (0, 10 / 10) = (0, 1).
        Sprite Slice(string name, float x) { var s = Sprite.Create(sheet, new Rect(x, 10, 16, 16), Vector2.zero, 10); s.name = name; return s; }
        // Only the first slice is handed to the builder, yet all three are found. BuildObject
        // therefore reads every slice of the sheet, not just this sprite.
        builder.sprite = Slice("wall_over_box", 0);
        Slice("wall_below_nocollider", 20);
        Slice("floor rev", 40);

        builder.BuildObject();

        var over = GameObject.Find("wall_over_box");
        Assert.Equal(new Vector3(0, 1, 0), over.transform.position);
        // The over part of the name gives the Units layer plus OrderByY, box gives a
        // BoxCollider2D, below gives the Wall Below layer and nocollider leaves no collider.
        Assert.Equal("Units", over.GetComponent<SpriteRenderer>().sortingLayerName);
        Assert.NotNull(over.GetComponent<OrderByY>());
        Assert.NotNull(over.GetComponent<BoxCollider2D>());
        var below = GameObject.Find("wall_below_nocollider");
        Assert.Equal("Wall Below", below.GetComponent<SpriteRenderer>().sortingLayerName);
        Assert.Null(below.GetComponent<Collider2D>());
        // The parent is named after the last slice.
        var floor = over.transform.parent.Find("floor rev");
        Assert.Equal("floor rev", over.transform.parent.name);
        // The rev name is expected to give a red tint and a PolygonCollider2D.
        Assert.Equal(Color.red, floor.GetComponent<SpriteRenderer>().color);
        Assert.NotNull(floor.GetComponent<PolygonCollider2D>());
    }

    [Fact]
    public void PositionMultiplierRescalesPositionsCollidersAndSortOrdersOfEveryObjectHiddenOnesToo()
    {
        GameObject wall = null, torch = null;
        OrderByY statue = null;
        PositionMultiplier multiplier = null;
        EngineLoop.BuildScene(() =>
        {
            // PPU 10: a level drawn at 20 pixels a unit is doubled.
            Scenes.Common().gameObject.SetActive(true);
            wall = new GameObject("Wall", typeof(SpriteRenderer), typeof(BoxCollider2D));
            wall.transform.position = new Vector2(1.26f, 0.5f);
            var box = wall.GetComponent<BoxCollider2D>();
            (box.size, box.offset) = (new Vector2(1, 2), new Vector2(0.5f, 0));
            wall.GetComponent<SpriteRenderer>().sortingOrder = 3;
            torch = Scenes.Object("Torch", wall.transform, typeof(PolygonCollider2D));
            torch.transform.localPosition = new Vector2(0.5f, 0.25f);
            torch.GetComponent<PolygonCollider2D>().points = new[] { Vector2.zero, Vector2.right, Vector2.up };
            // The torch is hidden before rescaling, to show that inactive children are rescaled as
            // well.
            torch.SetActive(false);
            statue = new GameObject("Statue", typeof(SpriteRenderer)).AddComponent<OrderByY>();
            statue.transform.position = new Vector2(2, -1);
            // Before rescaling, the statue's order is -(-1 * 10 + 5) = 5, as the assertion after
            // the first step shows.
            statue.offset = 5;
            multiplier = new GameObject("Level Tools").AddComponent<PositionMultiplier>();
            multiplier.currentPPU = 20;
        });
        EngineLoop.Step();
        Assert.Equal(5, statue.GetComponent<SpriteRenderer>().sortingOrder);

        multiplier.Multiply(true, true, true, true);
        // 1.26 doubled is 2.52, snapped to the 0.1 pixel grid.
        Assert.Equal(new Vector3(2.5f, 1f, 0), wall.transform.position);
        // The torch's local (0.5, 0.25) is doubled to (1, 0.5).
        Assert.Equal(new Vector3(1f, 0.5f, 0), torch.transform.localPosition);
        // The box size (1, 2) becomes (2, 4), the offset (0.5, 0) becomes (1, 0), and each polygon
        // point is doubled.
        Assert.Equal(new Vector2(2, 4), wall.GetComponent<BoxCollider2D>().size);
        Assert.Equal(new Vector2(1, 0), wall.GetComponent<BoxCollider2D>().offset);
        Assert.Equal(new[] { Vector2.zero, new Vector2(2, 0), new Vector2(0, 2) }, torch.GetComponent<PolygonCollider2D>().points);
        // A plain sort order of 3 is doubled to 6.
        Assert.Equal(6, wall.GetComponent<SpriteRenderer>().sortingOrder);
        // The order from the new height replaces the doubled one (10): -(-2 * 10 + 5).
        Assert.Equal(new Vector3(4, -2, 0), statue.transform.position);
        Assert.Equal(15, statue.GetComponent<SpriteRenderer>().sortingOrder);
    }

    [Fact]
    public void SandPaletteBuildsAGridWhoseCellsCentreOnItsTilesAndFillsItsClipsFromAStrip()
    {
        SandPalette palette = null;
        EngineLoop.BuildScene(() =>
        {
            Scenes.Common().gameObject.SetActive(true);
            palette = new GameObject("Sand Palette").AddComponent<SandPalette>();
            // The palette sits at (5, 5), while its tiles are laid out from the world origin.
            palette.transform.position = new Vector2(5, 5);
            (palette.width, palette.height, palette.tileSize) = (3, 2, 20);
            palette.tile = new GameObject("Sand Tile", typeof(SpriteRenderer));
        });
        palette.CreateGrid();
        var grid = palette.transform.Find("Grid").GetComponent<TileGrid>();
        // The grid copies its width, height and tile size from the palette.
        Assert.Equal((3, 2, 20), (grid.width, grid.height, grid.tileSize));
        var tiles = grid.transform.Cast<Transform>().Select(t => (Vector2)t.position).ToArray();
        // Column by column from the world origin, two units (20 pixels) apart.
        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 2), new Vector2(2, 0), new Vector2(2, 2), new Vector2(4, 0), new Vector2(4, 2) }, tiles);
        for (int i = 0; i < tiles.Length; i++)
        {
            // Tiles are listed column by column, so index i is cell (i / 2, i % 2). Index 3, for
            // example, is cell (1, 1) at (2, 2). realWorld and inGrid must be exact inverses of
            // each other.
            var cell = new Vector2Int(i / 2, i % 2);
            Assert.Equal(tiles[i], grid.realWorld(cell));
            Assert.Equal(cell, grid.inGrid(tiles[i]));
        }

        var strip = Enumerable.Range(0, 120).Select(i => Scenes.Blank("sand_" + i)).ToArray();
        // 120 frames in clips of 4 make 30 clips. Down/Down takes frames 0 to 3, Left/None takes
        // 84 to 87, and Up/Right with the last flag set takes the final four, 116 to 119.
        palette.FillPaletteWithTexture(strip, 4);
        Assert.Equal(strip.Take(4), palette.GetClip(Direction.Down, Direction.Down, false, false));
        Assert.Equal(strip.Skip(84).Take(4), palette.GetClip(Direction.Left, Direction.None, false, false));
        Assert.Equal(strip.Skip(116), palette.GetClip(Direction.Up, Direction.Right, false, true));
    }
}
