/*
 * Plays a one-time beach opening, keyed on the global bool named by globalBoolName. On a repeat
 * visit, Start only runs ReactivatePlayer and hides itself. On the first visit it freezes the
 * player, enables the sprite animation after one second, waits two more and then runs
 * ReactivatePlayer. ReactivatePlayer swaps the animation for the lady's static sprite, frees the
 * player after 0.1 seconds and sets the bool.
 */
using System.Collections;
using UnityEngine;

public class Beach_Cutscene01 : MonoBehaviour, IVariableReferencer
{
    public EasySpriteAnimation firstSpriteAnimation;
    public SpriteRenderer ladySpriteRenderer;
    public string globalBoolName = "beachCutscene01_complete";

    IEnumerator Start()
    {
        if (Globals.Variables.GetBool(globalBoolName))
        {
            yield return ReactivatePlayer();
            gameObject.SetActive(false);
            yield break;
        }

        var player = Globals.Player;
        player.SetCutsceneMode(true);
        player.move.AllowMovement = false;

        // Keeps the player held when the scene entry ends, before the wake-up animation does.
        SceneAwaker.instance.cutsceneModeOnStart = true;

        yield return new WaitForSeconds(1f);
        firstSpriteAnimation.enabled = true;

        // Wait for sprite animation to finish.
        yield return new WaitForSeconds(2f);


        yield return ReactivatePlayer();

    }

    System.Collections.IEnumerator ReactivatePlayer()
    {
        firstSpriteAnimation.gameObject.SetActive(false);
        ladySpriteRenderer.enabled = true;
        yield return new WaitForSeconds(0.1f);
        Globals.Player.SetCutsceneMode(false);
        Globals.Player.move.AllowMovement = true;
        
        Globals.Variables.SetBool(globalBoolName, true);
    }

    public System.Collections.Generic.List<VariableReference> GetVariableReferences()
    {
        var ret = new System.Collections.Generic.List<VariableReference>();

        // Lists the completion bool so the variables visualizer can show that this object uses it.
        VariablesVisualizer.AddPlainVariableToList(ret, globalBoolName, this);

        return ret;
    }
}
