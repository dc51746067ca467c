/*
 * Builds small scenes around puzzle pieces and drives them by moving the player and pressing
 * actions, then asserts on global variables, sprites and transforms. Scene sets up a new game and
 * the common objects, adds the test's objects, and only then activates the globals object, so the
 * game controller starts after every piece exists. PlayerAt teleports the player and waits 0.4 s
 * for triggers to respond; Spin holds the spin key for a given time. Door, Pile and the local
 * Entrance helper build configured components whose numbers the tests read back.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>The weight-plate door, gates, water piles, wading and the shell teleporters.</summary>
public class PuzzleTests : GameTest
{
    /// <summary>The common scene with the given objects; the game controller starts last.</summary>
    internal static Globals Scene(System.Action build = null)
    {
        Globals globals = null;
        EngineLoop.BuildScene(() =>
        {
            Globals.SetupNewGame();
            globals = Scenes.Common();
            build?.Invoke();
            // The globals object is activated last inside the build so its start code sees every
            // added object; the step after the build runs the first frame.
            globals.gameObject.SetActive(true);
        });
        EngineLoop.Step();
        return globals;
    }

    /// <summary>
    /// Looks up a named action on the player's PlayerInput, so the player must already exist.
    /// </summary>
    internal static UnityEngine.InputSystem.InputAction Key(string action) =>
        Globals.Player.GetComponent<UnityEngine.InputSystem.PlayerInput>().actions.FindAction(action);

    /// <summary>Holds the spin key for the given time.</summary>
    internal static void Spin(float seconds)
    {
        Key("KeyPress").Press();
        EngineLoop.Run(seconds);
        Key("KeyPress").Release();
        // A step after the release lets it register before the caller asserts.
        EngineLoop.Step();
    }

    internal static void PlayerAt(Vector2 position)
    {
        Globals.Player.transform.position = position;
        // 0.4 s lets trigger contacts at the new place register and short timed responses run.
        EngineLoop.Run(0.4f);
    }

    static WeightPuzzleDoor Door(string solution)
    {
        var door = Scenes.Object("Door", null, typeof(AudioSource), typeof(BoxCollider2D)).AddComponent<WeightPuzzleDoor>();
        // The solution lists plate values in the order they must be pressed, and its length sets
        // the number of leaves and plates.
        door.desiredOutput = solution;
        door.turnVarToTrueIfCorrect = "door_open";
        door.turnVarToTrueIfWrong = "door_wrong";
        door.symbolList = Enumerable.Range(0, 4).Select(_ => new Sprite()).ToArray();
        door.doors = Enumerable.Range(0, solution.Length).Select(i =>
        {
            var leaf = Scenes.Object("Leaf " + i, door.transform, typeof(SpriteRenderer));
            Scenes.Object("Symbol", leaf.transform, typeof(SpriteRenderer));
            return leaf;
        }).ToArray();
        door.buttonsContainer = Scenes.Object("Plates");
        // Plates are numbered from 1 and placed at x 3, 6, 9, and so on; each plate's value is its
        // number as text, so "231" means plate 2, then 3, then 1.
        for (int i = 1; i <= solution.Length; i++)
        {
            var plate = Scenes.Object("Plate " + i, door.buttonsContainer.transform, typeof(BoxCollider2D), typeof(SpriteRenderer));
            plate.transform.position = new Vector2(3 * i, 0);
            plate.GetComponent<BoxCollider2D>().isTrigger = true;
            var mechanism = plate.AddComponent<WeightMechanism>();
            mechanism.value = i.ToString();
            // A wait of 0.2 s fits inside PlayerAt's 0.4 s wait.
            mechanism.waitTime = 0.2f;
            mechanism.downSprite = new Sprite();
            mechanism.weightPuzzleDoor = door;
        }
        return door;
    }

    [Fact]
    public void PlatesInTheRightOrderOpenTheDoorAndAWrongOrderResetsThem()
    {
        WeightPuzzleDoor door = null;
        Scene(() => door = Door("231"));
        var plates = door.buttonsContainer.GetComponentsInChildren<WeightMechanism>();
        var upSprite = plates[0].GetComponent<SpriteRenderer>().sprite;

        // Stepping 1, 2, 3 against "231" presses each plate down in turn; after the third, the
        // door flags wrong and every plate returns to its up sprite.
        foreach (var i in new[] { 1, 2, 3 })
        {
            PlayerAt(plates[i - 1].transform.position);
            Assert.Same(plates[i - 1].downSprite, plates[i - 1].GetComponent<SpriteRenderer>().sprite);
            // Moving away between plates ends each contact before the next one starts.
            PlayerAt(new Vector2(0, -5));
        }
        Assert.True(Globals.Variables.GetBool("door_wrong"));
        Assert.False(Globals.Variables.GetBool("door_open"));
        Assert.All(plates, p => Assert.Same(upSprite, p.GetComponent<SpriteRenderer>().sprite));

        // The right order does not flag a wrong one.
        Globals.Variables.SetBool("door_wrong", false);
        foreach (var i in new[] { 2, 3, 1 })
        {
            PlayerAt(plates[i - 1].transform.position);
            // door_open stays false until the last plate of the right order.
            Assert.False(Globals.Variables.GetBool("door_open"));
            PlayerAt(new Vector2(0, -5));
        }
        Assert.True(Globals.Variables.GetBool("door_open"));
        Assert.False(Globals.Variables.GetBool("door_wrong"));
        EngineLoop.Run(2f);
        // After 2 s each leaf has risen to y 1.5, the door collider is off, and the plates can no
        // longer be pressed.
        Assert.All(door.doors, d => Assert.Equal(1.5f, d.transform.position.y, 3));
        Assert.False(door.GetComponent<Collider2D>().enabled);
        Assert.False(plates[0].isPressable);
    }

    [Fact]
    public void ClickingTheGateOpensItOnlyWhenItsConditionHolds()
    {
        OpenGateActor gate = null;
        Scene(() =>
        {
            gate = Scenes.Object("Gate", null, typeof(BoxCollider2D)).AddComponent<OpenGateActor>();
            // At y 1.2 the gate is near enough to the player at the origin for the click to reach
            // it.
            gate.transform.position = new Vector2(0, 1.2f);
            gate.Type = ActionType.Click;
            gate.condition = "has_key";
            gate.turnFlag = "gate_open";
            gate.openingDuration = 1f;
            gate.gateDoor = Scenes.Object("Door", null, typeof(BoxCollider2D));
            gate.gateDoorShadow = Scenes.Object("Shadow");
        });

        Key("Click").Press();
        Key("Click").Release();
        EngineLoop.Run(1.2f);
        // Without has_key the click does nothing, and the door stays at y 0.
        Assert.Equal(0f, gate.gateDoor.transform.position.y);
        Assert.False(Globals.Variables.GetBool("gate_open"));

        Globals.Variables.SetBool("has_key", true);
        Key("Click").Press();
        Key("Click").Release();
        // With the condition met, the collider turns off at once, before the opening motion.
        Assert.False(gate.gateDoor.GetComponent<Collider2D>().enabled);
        EngineLoop.Run(1.2f);
        // Over the 1 s opening, the door rises 5 and its shadow sinks 5.
        Assert.Equal(5f, gate.gateDoor.transform.position.y, 3);
        Assert.Equal(-5f, gate.gateDoorShadow.transform.position.y, 3);
        Assert.True(Globals.Variables.GetBool("gate_open"));
    }

    static WaterPileActor Pile(Transform parent = null)
    {
        var pile = Scenes.Object("Pile", parent, typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(TileMovable)).AddComponent<WaterPileActor>();
        // Movement starts disabled; the pile becomes movable only once it is wet.
        pile.GetComponent<TileMovable>().enabled = false;
        // Local x 1.2 puts the pile within reach of a spin at the origin.
        pile.transform.localPosition = new Vector2(1.2f, 0);
        // One sprite for each of states 0 to 3, where state 3 is wet.
        pile.spritesPerState = Enumerable.Range(0, 4).Select(_ => new Sprite()).ToArray();
        var save = pile.gameObject.AddComponent<SaveLoadComponents>();
        // A fixed id lets saved data restore onto the same pile.
        Scenes.Set(save, "_uniqueId", "pile");
        return pile;
    }

    [Fact]
    public void SpinWaterSoaksThePileStepByStepUntilItMovesAndTheSaveKeepsIt()
    {
        WaterPileActor pile = null;
        var data = Scenes.Data("Pile Scene");
        EngineLoop.BuildScene(() =>
        {
            Globals.SetupNewGame();
            Scenes.BuildGameScene(data, Vector2.zero);
            pile = Pile();
        });
        int wetDone = 0;
        pile.onWetComplete.AddListener(() => wetDone++);
        EngineLoop.Step();
        // Waits until the mana controller allows spinning before the first spin.
        EngineLoop.RunUntil(() => Globals.Player.mana.AllowSpin);
        // 0.4 s of spin moves the pile one state; a further second reaches state 3, which enables
        // TileMovable and fires onWetComplete once.
        Spin(0.4f);
        Assert.Equal(1, pile.state);
        Assert.Same(pile.spritesPerState[1], pile.GetComponent<SpriteRenderer>().sprite);
        Assert.False(pile.GetComponent<TileMovable>().enabled);
        Spin(1f);
        Assert.True(pile.isWet());
        Assert.Same(pile.spritesPerState[3], pile.GetComponent<SpriteRenderer>().sprite);
        Assert.True(pile.GetComponent<TileMovable>().enabled);
        Assert.Equal(1, wetDone);
        Spin(0.5f);
        // Spinning a wet pile does not fire the event again.
        Assert.Equal(1, wetDone);

        var component = pile.GetComponent<SaveLoadComponents>();
        // Selections are refreshed and all marked for saving, then the save struct is serialised
        // to JSON with Newtonsoft.
        component.UpdateActualSaveableSelections();
        component.saveablesSelection.ForEach(s => s.saveThis = true);
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(component.GenerateSaveStructObject());

        // Rebuilds without SetupNewGame; the fresh pile in state 0 then receives the saved state.
        EngineLoop.Reset();
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(data, Vector2.zero);
            pile = Pile();
        });
        EngineLoop.Step();
        EngineLoop.RunUntil(() => !Globals.Player.isCutsceneMode);
        component = pile.GetComponent<SaveLoadComponents>();
        component.saveablesSelection.ForEach(s => s.saveThis = true);
        // Restoring the JSON brings back state 3, its sprite and movement.
        component.RestoreFromSaveStruct(Newtonsoft.Json.JsonConvert.DeserializeObject<SaveableSystem.SaveLoadComponentsSaveStruct>(json), "");
        Assert.Equal(3, pile.state);
        Assert.Same(pile.spritesPerState[3], pile.GetComponent<SpriteRenderer>().sprite);
        Assert.True(pile.GetComponent<TileMovable>().enabled);
    }

    [Fact]
    public void ASinkingPileCannotBeSoakedAndAWetOneStopsMoving()
    {
        WaterPileActor pile = null;
        UpDownContinuous upDown = null;
        Scene(() =>
        {
            pile = Pile();
            // ActDistance 10 keeps the pile in spin reach even while it is sunk.
            pile.ActDistance = 10;
            upDown = pile.gameObject.AddComponent<UpDownContinuous>();
            upDown.activeOnStart = true;
            upDown.DeactivateWaterPileAccordingly = true;
            upDown.StopIfWet = true;
            upDown.downCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            // Soaked within a single frame.
            pile.totSecondsToWet = 0.01f;
        });
        EngineLoop.Run(1.2f);
        // After 1.2 s the pile has sunk to y -4, and a spin there leaves its state at 0.
        Assert.Equal(-4f, pile.transform.localPosition.y, 3);
        Spin(0.5f);
        Assert.Equal(0, pile.state);

        // Swap reverses the motion, bringing the pile back to y 0.
        upDown.Swap();
        EngineLoop.Run(0.7f);
        Assert.Equal(0f, pile.transform.localPosition.y, 3);
        // Once raised, the pile soaks; with StopIfWet it then stays at y 0 after the next Swap.
        Spin(1.2f);
        Assert.True(pile.isWet());
        Assert.True(pile.GetComponent<TileMovable>().enabled);

        upDown.Swap();
        EngineLoop.Run(1.2f);
        Assert.Equal(0f, pile.transform.localPosition.y, 3);
    }

    [Fact]
    public void WadingEntrancesSpawnReuseHideAndRemoveTheFeetEffect()
    {
        SumbergedAreaEntrance Entrance(float x, SumbergedAreaEntrance.Type type, FeetInWaterEffect prefab)
        {
            var entrance = Scenes.Object(type.ToString(), null, typeof(BoxCollider2D)).AddComponent<SumbergedAreaEntrance>();
            entrance.GetComponent<BoxCollider2D>().isTrigger = true;
            entrance.transform.position = new Vector2(x, 0);
            entrance.type = type;
            entrance.effectPrefab = prefab;
            entrance.effectLabel = "sea";
            // applyOffset lifts the player by 0.25 on entering.
            entrance.applyOffset = new Vector3(0, 0.25f, 0);
            return entrance;
        }
        Scene(() =>
        {
            var prefab = Scenes.Object("Feet In Water", null).AddComponent<FeetInWaterEffect>();
            // The prefab sits far away at y 50, clear of the entrances.
            prefab.transform.position = new Vector2(0, 50);
            Entrance(3, SumbergedAreaEntrance.Type.EnableEffectIfSameLabel, prefab);
            Entrance(6, SumbergedAreaEntrance.Type.DisableEffectIfSameLabel, prefab);
            Entrance(9, SumbergedAreaEntrance.Type.DestroyAllFeetInWaterEffects, prefab);
        });
        FeetInWaterEffect[] Effects() => Globals.Player.GetComponentsInChildren<FeetInWaterEffect>(true);

        PlayerAt(new Vector2(3, 0));
        // The enable entrance raised the player to y 0.25 and added one effect, labelled sea,
        // under the player.
        Assert.Equal(0.25f, Globals.Player.transform.position.y, 3);
        var effect = Assert.Single(Effects());
        Assert.Equal("sea", effect.label);
        PlayerAt(new Vector2(6, 0));
        // The disable entrance hides the effect. Entering the enable one again reuses the same
        // instance rather than spawning another.
        Assert.False(effect.gameObject.activeSelf);
        PlayerAt(new Vector2(3, 0));
        Assert.Same(effect, Assert.Single(Effects()));
        Assert.True(effect.gameObject.activeSelf);
        PlayerAt(new Vector2(9, 0));
        // The destroy entrance removes every effect, hidden ones included.
        Assert.Empty(Effects());
    }

    [Fact]
    public void ShellsTurnOnWhenSteppedOnAndTeleportToAnotherActiveShell()
    {
        var shells = new ShellTeleportController[3];
        Scene(() =>
        {
            // A TextBox-tagged object is shown once the teleport ends.
            Scenes.Object("Text Box").tag = "TextBox";
            var overlay = Scenes.Object("Overlay", null, typeof(RectTransform)).AddComponent<UnityEngine.UI.RawImage>();
            for (int i = 0; i < 3; i++)
            {
                shells[i] = Scenes.Object("Shell " + i, null, typeof(SpriteRenderer), typeof(CircleCollider2D)).AddComponent<ShellTeleportController>();
                shells[i].GetComponent<Collider2D>().isTrigger = true;
                // Shells stand at x 10, 20 and 30, and every shell's South, East and West targets
                // are shells 0, 1 and 2.
                shells[i].transform.position = new Vector2(10 * (i + 1), 0);
                shells[i].overlayRenderer = overlay;
            }
            foreach (var shell in shells)
            {
                shell.SouthTP = shells[0];
                shell.EastTP = shells[1];
                shell.WestTP = shells[2];
            }
        });

        // Stepping on shell 2 and then shell 0 activates both: the count is 2, shell 0's flag is
        // set and shell 1's is not.
        PlayerAt(new Vector2(30, 0));
        PlayerAt(new Vector2(10.2f, 0.1f));
        Assert.True(Globals.Variables.GetBool("vulcano_teleport_0_active"));
        Assert.False(Globals.Variables.GetBool("vulcano_teleport_1_active"));
        Assert.Equal(2, Globals.Variables.GetInt("v_active_teleports"));

        // From shell 0, the other active shell is shell 2. The player lands at x 30.2, keeping the
        // same (0.2, 0.1) offset they had on shell 0, and is held in cutscene mode.
        shells[0].TeleportToFirstOther();
        Assert.True(Globals.Player.isCutsceneMode);
        Assert.Equal(new Vector3(30.2f, 0.1f, 0), Globals.Player.transform.position);
        // After 3 s control returns and the text box is shown.
        EngineLoop.Run(3f);
        Assert.False(Globals.Player.isCutsceneMode);
        Assert.True(GameObject.FindWithTag("TextBox").activeSelf);
    }
}
