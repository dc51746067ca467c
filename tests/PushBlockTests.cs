/*
 * Checks objects that fall into holes: a rock pushed on the tile grid, and a block dragged by the
 * player. Room builds the hole room and is registered as the builder for Hole Room, so loading a
 * save rebuilds the same room before the rock's Fallable state is restored. After a fall, both
 * tests expect the object at the hole's position with its collider off.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Push blocks and holes.</summary>
public class PushBlockTests : GameTest
{
    /// <summary>A hole one tile wide at x 3.4 and, a push short of it, a rock that saves its fall.</summary>
    static void Room(Globals g)
    {
        Scenes.Awaker(Scenes.Data("Hole Room"), new Vector2(1, 0));
        var hole = Scenes.Object("Hole", new GameObject("Holes").transform, typeof(BoxCollider2D)).AddComponent<Hole>();
        hole.transform.position = new Vector2(3.4f, 0);
        hole.GetComponent<BoxCollider2D>().isTrigger = true;
        // The rock at x 2.5 sits 0.9 short of the hole at 3.4.
        var movable = PuzzleScene.Rock(new Vector2(2.5f, 0));
        // The rock may be moved more than once.
        movable.disableAfterOneMove = false;
        var rock = movable.gameObject;
        // A fall sets rock_fell, which is checked again after the load.
        rock.AddComponent<Fallable>().turnVariableToTrue = "rock_fell";
        var saved = rock.AddComponent<SaveLoadComponents>();
        // A fixed unique id lets the saved entry match the rebuilt rock.
        Scenes.Set(saved, "_uniqueId", "rock");
        // Only the Fallable state is saved.
        saved.saveablesSelection = new List<SaveableSelection> { new SaveableSelection { saveThis = true, typeName = typeof(Fallable).FullName } };
    }

    [Fact]
    public void PushedRockFallsIntoTheHoleFillsItAndIsRestoredThereFromTheSave()
    {
        // Registering the builder lets a load rebuild Hole Room with the same content.
        EngineLoop.SceneBuilders["Hole Room"] = () => PuzzleScene.Contents(Room);
        SceneManager.SetActive("Hole Room");
        PuzzleScene.Build(Room);
        var rock = GameObject.Find("Rock");
        // first keeps the original rock so the test can prove the load replaced it.
        var first = rock;

        PuzzleScene.Action("Move").Press(Vector2.right);
        Assert.True(EngineLoop.RunUntil(() => rock.transform.position.x > 2.55f, 3f));
        PuzzleScene.Action("Move").Release();
        // The action key stays held against the rock while it falls.
        PuzzleScene.Action("Click").Press();
        EngineLoop.Run(3f, 0.02f);
        PuzzleScene.Action("Click").Release();

        // Rock is looked up again on each call, because after the load it is a new object.
        void AssertFallen()
        {
            rock = GameObject.Find("Rock");
            Assert.Equal(new Vector2(3.4f, 0), (Vector2)rock.transform.position);
            Assert.False(rock.GetComponent<BoxCollider2D>().enabled);
            Assert.False(rock.GetComponent<TileMovable>().enabled);
            Assert.False(GameObject.Find("Hole").GetComponent<BoxCollider2D>().enabled);
            Assert.True(Globals.Variables.GetBool("rock_fell"));
        }
        AssertFallen();

        SaveSystem.instance.Save();
        // Loading rebuilds the room; first then compares equal to null, because its object was
        // destroyed.
        SaveSystem.instance.Load();
        EngineLoop.Run(3f, 0.02f);
        Assert.True(first == null);
        AssertFallen();
        Assert.Empty(PuzzleScene.errors);
    }

    [Fact]
    public void DraggedBlockFollowsThePlayerUntilItFallsIntoAHole()
    {
        GameObject block = null;
        // The hole is at x 5, and the block at x 2 moves by PixelMovable at speed 2.
        var player = PuzzleScene.Build(g =>
        {
            var hole = Scenes.Object("Hole", new GameObject("Holes").transform, typeof(BoxCollider2D)).AddComponent<Hole>();
            hole.transform.position = new Vector2(5f, 0);
            hole.GetComponent<BoxCollider2D>().isTrigger = true;
            block = new GameObject("Block", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
            block.transform.position = new Vector2(2f, 0);
            block.AddComponent<PixelMovable>().speed = 2;
            block.AddComponent<Fallable>();
        });
        PuzzleScene.Action("Move").Press(Vector2.right);
        // A grabbed block becomes a child of the player, so it keeps a fixed offset while the
        // player moves.
        Assert.True(EngineLoop.RunUntil(() => block.transform.parent == player.transform, 2f));
        float offset = block.transform.position.x - player.transform.position.x;
        EngineLoop.Run(0.3f, 0.02f);
        Assert.Equal(offset, block.transform.position.x - player.transform.position.x, 3);

        // The block is unparented when it reaches the hole.
        Assert.True(EngineLoop.RunUntil(() => block.transform.parent == null, 3f));
        PuzzleScene.Action("Move").Release();
        EngineLoop.Run(2f, 0.02f);
        Assert.Equal(new Vector2(5f, 0), (Vector2)block.transform.position);
        Assert.False(block.GetComponent<BoxCollider2D>().enabled);
        // Once fallen, the block's body is dynamic.
        Assert.Equal(RigidbodyType2D.Dynamic, block.GetComponent<Rigidbody2D>().bodyType);
        Assert.Empty(PuzzleScene.errors);
    }
}
