/*
 * Turns input-system callbacks into per-frame action-key state and routes the skip-dialogue
 * button. OnClick passes each callback to UpdateKeyState, which keeps isDown set from
 * Started/Performed until Canceled. On release it fires PlayerEvents.Click and sets isPressed, and
 * LateUpdate clears isPressed, so a release reads as pressed for one frame only.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public class PlayerClickController : MonoBehaviour
{
	/// <summary>
	/// When false, action-key callbacks are ignored and the key state stays as it was.
	/// </summary>
	internal bool isActive = true;
	private class KeyState
    {
        public bool isDown;
        public bool isPressed;
		
    }
    KeyState actionKey = new KeyState();
	/// <summary>
	/// LateUpdate runs after every Update, so other scripts can see isPressed during the frame of
	/// release.
	/// </summary>
	private void LateUpdate()
	{
		actionKey.isPressed = false;
	}

	public void OnClick(InputAction.CallbackContext context)
	{
		UpdateKeyState(key: actionKey, context: context, onEnd: () => {
			PlayerEvents.Instance().Click();
		});
		
	}

    private void UpdateKeyState(KeyState key, InputAction.CallbackContext context, System.Action onEnd = null)
    {
        if (isActive)
        {
            if (context.phase == InputActionPhase.Performed || context.phase == InputActionPhase.Started)
            {
                key.isDown = true;
            }
            else if (context.phase == InputActionPhase.Canceled)
            {
                // The release handler runs before the flags change, so it still sees isDown as
                // true.
                onEnd?.Invoke();
                key.isDown = false;
                key.isPressed = true;
            }
        }
    }

	internal bool isActionKeyDown()
	{
		return actionKey.isDown;
	}

	internal bool isActionKeyPressed()
	{
		return actionKey.isPressed;
	}

	/// <summary>
	/// True when any keyboard key or real gamepad button is held, but only while the action key is
	/// neither held nor just released.
	/// </summary>
	internal bool isNonActionKeyPressed()
    {
		if (isActionKeyPressed() || isActionKeyDown()) return false;
		if (Keyboard.current != null)
		{
			if (Keyboard.current.anyKey.isPressed) return true;
		}
		if (Gamepad.current != null)
		{
			if (GamepadAnyButtonCheck()) return true;
		}
		return false;
    }

    private bool GamepadAnyButtonCheck()
    {
        foreach(InputControl control in Gamepad.current.allControls)
        {
			// Synthetic controls are skipped, so only physical buttons count.
			if ((control is ButtonControl) && (control as ButtonControl).isPressed && !control.synthetic) return true;
        }
		return false;

    }

    public void OnSkipDialogueButtonPressed(InputAction.CallbackContext context)
	{
		// Acts on release. It skips the dialogue when the skip indicator is shown, and otherwise
		// tries to open the pause menu.
		if (context.phase == InputActionPhase.Canceled)
		{
			if (SceneUI.instance().IsSkipIndicatorActive())
			{
				Globals.TextBoxController?.actualDialogueTrigger?.SkipToEndOfDialogue();
			}
			else
			{
				Globals.Player.TryToOpenPauseMenu();
			}
		}
	}
}
