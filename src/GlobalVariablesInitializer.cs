/*
 * Fills the shared variable store with the names of the input buttons, chosen for a gamepad or a
 * keyboard, and sets a gem counter if it has no value yet. Start reads Globals.Variables, takes
 * the player's PlayerInput, subscribes to the static InputUser.onChange event and then writes the
 * button variables. They are written again when the control scheme changes or the language
 * changes. OnDestroy removes the subscription.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

public class GlobalVariablesInitializer : MonoBehaviour, ILanguageUpdatable
{
    // Start is called before the first frame update
    protected PlayerInput pInput;
    protected VariableCollection variables;
    /// <summary>
    /// The order matters: variables and pInput must both be set before InitVariables, because
    /// UpdateButtonNamesVariables reads both of them.
    /// </summary>
    void Start()
    {
        variables = Globals.Variables;
        InitPlayerInput();
        InitVariables();
    }

    private void InitVariables()
    {
        UpdateButtonNamesVariables();
        // The value 8 is written only when the key has no value, so a value already in the store
        // is kept.
        if(variables.GetObject("missing_volcano_gems", null) == null)
        {
            variables.SetVarObject("missing_volcano_gems", 8);

        }
    }

    private void InitPlayerInput()
    {
        pInput = Globals.Player.GetComponent<PlayerInput>();
        // The event is static, so the handler stays attached after this object is gone unless
        // OnDestroy removes it.
        InputUser.onChange += OnInputUserChanged;
    }

    private void OnDestroy()
    {
        InputUser.onChange -= OnInputUserChanged;
    }

    public void UpdateButtonNamesVariables()
    {
        DialogueEncyclopedia encyclopedia = Globals.DialogueEncyclopedia;
        // On a gamepad, call and skip both use the north face button. On a keyboard, call is the
        // literal "C" and the other two come from the encyclopedia.
        if (pInput.IsUsingController())
        {
            variables.SetString("call_button", ButtonNorthName());
            variables.SetString("skip_button", ButtonNorthName());
            variables.SetString("move_button", encyclopedia.GetSingleLineEntry("move_button_controller"));


        }
        else
        {
            variables.SetString("call_button", "C");
            variables.SetString("skip_button", encyclopedia.GetSingleLineEntry("escape_button_keyboard"));
            variables.SetString("move_button", encyclopedia.GetSingleLineEntry("move_button_keyboard"));
        }
    }
    private string ButtonNorthName()
    {
        // The ?. chain gives null when there is no current gamepad or it has no north button.
        string result = Gamepad.current?.buttonNorth?.shortDisplayName;
        if (result.IsEmpty())
        {
            return "Y";
        }
        else if (result.Equals("Triangle"))
        {
            // "Triangle" is swapped for a localized entry. Any other label is used as it is.
            return Globals.DialogueEncyclopedia.GetSingleLineEntry("playstation_controller_triangle");
        }
        return result;
    }

    public void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice device)
    {
        // Only control scheme changes refresh the names. All other kinds of user change are
        // ignored.
        if (change == InputUserChange.ControlSchemeChanged)
        {
            UpdateButtonNamesVariables();
        }
    }

    public void OnLanguageChanged()
    {
        UpdateButtonNamesVariables();
    }
}
