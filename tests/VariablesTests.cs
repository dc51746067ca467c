/*
 * Exercises the story variables behind Globals.Variables: button-name strings that follow the
 * active control scheme and feed dialogue text, condition strings read by CalcBool, and
 * VariableChangerAttribute edits that set, parse, increase or randomize values. Changer edits land
 * in the story collection, while a separate VariableCollection parses values into itself.
 */
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using Xunit;

/// <summary>Story variables: set, increased, parsed from text, read by conditions; button names.</summary>
public class VariablesTests : GameTest
{
    [Fact]
    public void ButtonNameVariablesFollowTheDeviceAndShowInDialogue()
    {
        // The keyboard scheme is active first, so the button variables hold keyboard names.
        var globals = DialogueScene.Build("npc.txt", g =>
        {
            g.gameObject.AddComponent<GlobalVariablesInitializer>();
            DialogueScene.Npc("Bob", new Vector2(0, -1), DialogueScene.When("BOB_BUTTONS"));
        });
        var variables = Globals.Variables;
        Assert.Equal("C", variables.GetString("call_button", null));
        Assert.Equal("Esc", variables.GetString("skip_button", null));
        Assert.Equal("Arrow keys", variables.GetString("move_button", null));

        var input = globals.player.GetComponent<PlayerInput>();
        // The button variables change as soon as the scheme switches, with no frame run in
        // between.
        input.SwitchCurrentControlScheme(SearingExtensions.GamepadControlScheme, InputSystem.AddDevice<DualShockGamepad>());
        Assert.Equal("Triangle", variables.GetString("call_button", null));
        Assert.Equal("Left stick", variables.GetString("move_button", null));

        DialogueScene.Click();
        // The line shows the gamepad names, so its text is filled from the variables as they stand
        // after the switch.
        Assert.True(DialogueScene.LineDone("Press Triangle, walk with Left stick."));
    }

    [Fact]
    public void ConditionsReadFlagsNumbersAndExpressions()
    {
        Globals.SetupNewGame();
        var v = Globals.Variables;
        v.SetBool("door", true);
        v.SetVarObject("gems", 3);

        Assert.True(v.CalcBool("door"));
        Assert.False(v.CalcBool("!door"));
        // An unset flag reads false, so its negation is true.
        Assert.True(v.CalcBool("!unset"));
        Assert.True(v.CalcBool("gems>=3"));
        Assert.True(v.CalcBool("2<gems"));
        // The % form holds for 9 with gems at 3 and fails with 0 on the right.
        Assert.True(v.CalcBool("9%gems"));
        Assert.False(v.CalcBool("9%0"));
        // Unset numbers read -1; a comparison missing a side is false.
        Assert.True(v.CalcBool("unset<0"));
        Assert.False(v.CalcBool("<5"));
        // Expressions run left to right: (door | unset) & !unset.
        Assert.True(v.CalcBool("door | unset & !unset"));
        // Here (true | false) gives true, then & false gives false.
        Assert.False(v.CalcBool("door | unset & unset"));
        // Operands of an expression are flags only.
        Assert.False(v.CalcBool("door & gems>=3"));
    }

    [Fact]
    public void ChangersSetParseAndIncreaseVariables()
    {
        Globals.SetupNewGame();
        var v = Globals.Variables;
        Change("seen", VariableType.Boolean, "Yes");
        Change("count", VariableType.Integer, "7");
        // Text that is not a number leaves count at 7.
        Change("count", VariableType.Integer, "seven");
        Change("who", VariableType.String, "Bob");
        // An empty name stores nothing, so only seen, count and who are counted.
        Change("", VariableType.String, "nobody");
        Assert.True(v.GetBool("seen"));
        Assert.Equal(7, v.GetInt("count"));
        Assert.Equal("Bob", v.GetString("who", null));
        Assert.Equal(3, v.AsDictionary().Count);

        // Going from 7 to 5 after adding -3 means the empty value added 1.
        Change("count", VariableType.Integer, "", VariableChangerAttributeOperation.Increase);
        Change("count", VariableType.Integer, "-3", VariableChangerAttributeOperation.Increase);
        Assert.Equal(5, v.GetInt("count"));
        // Randomize with 3 gives 0 to 2; the -1 default would show the variable was never set.
        Change("dice", VariableType.Integer, "3", VariableChangerAttributeOperation.Randomize);
        Assert.InRange(v.GetInt("dice", -1), 0, 2);

        // A collection of its own (as the perma globals keep) parses into itself, not the story's.
        var own = new VariableCollection();
        own.SetVarObjectFromString("perma", VariableType.Integer, "4");
        Assert.Equal(4, own.GetInt("perma"));
        Assert.Null(v.GetObject("perma", null));
    }

    static void Change(string name, VariableType type, string value, VariableChangerAttributeOperation operation = VariableChangerAttributeOperation.Set)
    {
        new VariableChangerAttribute { VariableName = name, VariableType = type, VariableValue = value, Operation = operation }.Exec();
    }
}
