/*
 * Checks checkpoints, the game over and what a restart resets. Room registers and opens a room
 * that holds the cameras, a GameOverController with a two-choice dialogue, two checkpoints, lava,
 * a flying bullet and a hole already filled. DieAndChoose holds the player's move down so that the
 * player passes checkpoint 3 and dies in the lava, then answers the game over with the first or
 * second choice. The tests read where and how the player comes back, or that the title scene
 * loads. A separate test drives a Resetter through an NPC line tagged for it.
 */
using System.Collections.Generic;
using Cinemachine;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Checkpoints, the game over and what it resets.</summary>
public class CheckpointTests : GameTest
{
    /// <summary>
    /// A room with the cameras, the game over asking get up / back to title, a checkpoint below the
    /// entrance and one aside, lava further down, a bullet in flight and a hole already filled.
    /// </summary>
    static void Room()
    {
        // Both registrations happen first, then Rooms.Open builds the room with the callback given
        // here.
        Scenes.Register();
        Rooms.Register("Checkpoint Room", () =>
        {
            // The cameras are found by their tags, so the main and game-over virtual cameras and
            // the game-over camera carry the tags the code uses.
            new GameObject("Main Virtual Camera", typeof(CinemachineVirtualCamera)) { tag = "MainVirtualCamera" };
            new GameObject("GameOver Virtual Camera", typeof(CinemachineVirtualCamera), typeof(CinemachineFramingTransposer)) { tag = CameraManager.GAME_OVER_VIRTUAL_CAMERA_TAG };
            new GameObject("GameOver Camera") { tag = GameOverController.GAME_OVER_CAMERA_TAG };
            // This needs a Canvas to already exist in the scene when the room is built.
            var canvas = GameObject.Find("Canvas").transform;
            var gameOver = Scenes.Object("Game Over", canvas).AddComponent<GameOverController>();
            gameOver.blackScreen = Scenes.Object("Black Screen", canvas, typeof(Image)).GetComponent<Image>();
            gameOver.initialScene = Scenes.Data(Scenes.Title);
            // A single game-over block asks a question with two choices, "Get up" first and "Back
            // to title" second; the same file serves both languages.
            var file = new TextAsset("{ GAME_OVER [*]\n(DAD) Get up?[CHOOSE Get up *** Back to title]\n}");
            gameOver.gameOverDiaogues = new AreaDialoguesCollection
            {
                dialogueFile_eng = file, dialogueFile_ita = file,
                trigger = Scenes.Object("Game Over Dialogue").AddComponent<DialogueTrigger>(),
            };

            // Checkpoint 1 lies off to the side; checkpoint 3 lies just below the entrance at the
            // origin, so walking down reaches it before the lava at y = -5.
            Checkpoint(1, new Vector2(6, 0), new Vector2(6, 1));
            Checkpoint(3, new Vector2(0, -2), new Vector2(1, -2));

            // The lava deals 5 damage; after getting up, life must be back at 5.
            Rooms.Area("Lava", new Vector2(0, -5)).AddComponent<DamageOnTrigger>().damage = 5;

            // The bullet sitting at (8, 8) must be gone after the restart.
            var bullet = new GameObject("Bullet", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(DamageOnTrigger));
            bullet.transform.position = new Vector2(8, 8);
            bullet.AddComponent<Bullet>();
            var hole = Scenes.Object("Hole", new GameObject("Holes").transform, typeof(BoxCollider2D)).AddComponent<Hole>();
            hole.transform.position = new Vector2(-8, 8);
        });
        Rooms.Open("Checkpoint Room");
        // Filling the hole turns off its colliders; the restart must leave it filled.
        GameObject.Find("Hole").GetComponent<Hole>().DeactivateColliders();
    }

    /// <summary>A checkpoint area whose spawn point, beside it, faces right.</summary>
    static void Checkpoint(int index, Vector2 at, Vector2 spawnAt)
    {
        // The spawn faces right, which becomes the player's facing after a respawn. Index and
        // spawn point go into the area's private fields by name.
        var spawn = Scenes.Object("Checkpoint Spawn " + index).AddComponent<SpawnPoint>();
        spawn.transform.position = spawnAt;
        spawn.facing = SpawnPoint.FACING.RIGHT;
        var area = Rooms.Area("Checkpoint " + index, at).AddComponent<CheckpointArea>();
        Scenes.Set(area, "_index", index);
        Scenes.Set(area, "_spawnPoint", spawn);
    }

    /// <summary>Walks down through the checkpoint into the lava, and answers the game over.</summary>
    static void DieAndChoose(int choice)
    {
        var player = Globals.Player;
        // The down input stays pressed until the player is dead, then it is released.
        Rooms.Action("Move").Press(Vector2.down);
        Assert.True(EngineLoop.RunUntil(() => player.isDead, 5f));
        Rooms.Action("Move").Release();
        Assert.True(EngineLoop.RunUntil(() => Globals.TextBoxController.isShown, 4f));
        // The choices can't be skipped: they are typed out in full first.
        EngineLoop.Run(3f);
        // Choice 1 moves the selection one step right onto "Back to title"; choice 0 keeps the
        // first option.
        if (choice == 1)
        {
            Rooms.Action("Move").Press(Vector2.right);
            EngineLoop.Step();
            Rooms.Action("Move").Release();
        }
        Rooms.Click();
        Rooms.Click();
    }

    [Fact]
    public void DyingAfterACheckpointAndGettingUpPutsThePlayerThereWithFullLifeAndResetsTheRoom()
    {
        Room();
        var player = Globals.Player;
        DieAndChoose(0);

        // (1, -2) is checkpoint 3's spawn, so the checkpoint last walked through is the one used.
        Assert.Equal(new Vector3(1, -2, 0), player.transform.position);
        Assert.Equal(Vector2.right, player.move.lastMeaningfulDirection);
        Assert.Equal(5f, player.life.current);
        Assert.True(Globals.PlayerCollider.enabled);
        Assert.Null(GameObject.Find("Bullet"));
        // The hole's collider stays off: a filled hole is kept filled by the reset.
        Assert.False(GameObject.Find("Hole").GetComponent<BoxCollider2D>().enabled);
        // 2.5 s later control is back, the player is alive and still in the same room.
        EngineLoop.Run(2.5f);
        Assert.False(player.isCutsceneMode);
        Assert.False(player.isDead);
        Assert.Equal("Checkpoint Room", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BackToTitleReloadsTheFirstScene()
    {
        Room();
        DieAndChoose(1);
        // The title scene must load within 3 s and contain its InitialScreenController; a second
        // later the player must no longer count as dead.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Title, 3f));
        Assert.NotNull(Object.FindObjectOfType<InitialScreenController>());
        EngineLoop.Run(1f);
        Assert.False(Globals.Player.isDead);
    }

    [Fact]
    public void TheResetTagOfAnNpcsLinePutsItsRoomBack()
    {
        GameObject rock = null;
        Resetter resetter = null;
        DialogueScene.Build("reset.txt", g =>
        {
            rock = new GameObject("Rock");
            rock.transform.position = new Vector2(3, 0);
            // The NPC's RESET_ROCKS line triggers the Resetter, which holds the rock at its build
            // position (3, 0).
            resetter = DialogueScene.Npc("Old Man", new Vector2(0, -1), DialogueScene.When("RESET_ROCKS")).gameObject.AddComponent<Resetter>();
            resetter.objects = new List<GameObject> { rock };
        });
        // Moving the rock and setting the changed flag stand for a room that was altered before
        // the talk.
        rock.transform.position = new Vector2(4, 2);
        resetter.SetDidResettablesChangeVar(true);

        DialogueScene.Click();
        Assert.True(DialogueScene.LineDone("Back they go."));
        EngineLoop.Step();
        // After the line the rock is back in place, the any-resetter-used variable is set and this
        // resetter's changed flag is cleared.
        Assert.Equal(new Vector3(3, 0, 0), rock.transform.position);
        Assert.True(Globals.Variables.GetBool(Resetter.AnyResetterUsedDesertVarName));
        Assert.False(Globals.Variables.GetBool(resetter.DidResettablesChangeVarName()));
    }
}
