/*
 * Shows one of three instruction containers to match the controller in use: PlayStation, Xbox, or
 * keyboard otherwise. Start subscribes to InputUser.onChange and OnDestroy unsubscribes. Each
 * change of control scheme redraws the containers.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using static UnityEngine.InputSystem.Users.InputUserChange;

public class SandInstructionController : MonoBehaviour {
    
    [SerializeField] protected GameObject keyboardInstructionContainer;
    [SerializeField] protected GameObject gamepadXBOXInstructionContainer;
    [SerializeField] protected GameObject gamepadPSInstructionContainer;
    protected PlayerInput pInput;

    private void Start() {
        pInput = Globals.Player.GetComponent<PlayerInput>();
        InputUser.onChange += OnInputUserChanged;
        UpdateGraphics();
    }

    private void OnDestroy() {
        InputUser.onChange -= OnInputUserChanged;
    }

    public void UpdateGraphics() {
        // Hiding all three first leaves exactly one container active.
        gamepadPSInstructionContainer.SetActive(false);
        gamepadXBOXInstructionContainer.SetActive(false);
        keyboardInstructionContainer.SetActive(false);

        // PlayStation is checked first, so it wins if both checks report true.
        if (Utils.IsUsingPlayStationController()) {
            gamepadPSInstructionContainer.SetActive(true);
        }
        else if (Utils.IsUsingXBoxController()) {
            gamepadXBOXInstructionContainer.SetActive(true);
        }
        else {
            keyboardInstructionContainer.SetActive(true);
        }
    }
    public void OnInputUserChanged(InputUser user, InputUserChange change, InputDevice device) {
        if (change == ControlSchemeChanged) {
            UpdateGraphics();
        }
    }
}
