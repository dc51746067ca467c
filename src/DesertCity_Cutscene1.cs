/*
 * Runs a one-time desert city cutscene in steps joined by dialogues, and skips it entirely once
 * the global bool is set. Start slows and locks the player, then walks the player to
 * narwhallaStopPoint while this object walks to saladinoStopPoint1. When both have arrived it
 * opens the first dialogue with after_Salute. The public methods start the later steps: crabs
 * turning angry, crabs jumping in, and crabs jumping back while Saladino walks to
 * saladinoStopPoint2, each ending in the next dialogue with its after_ event. EndCutsene releases
 * the player, restores the speeds Start saved and sets the bool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DesertCity_Cutscene1 : MonoBehaviour, IVariableReferencer
{
    public GameObject saladinoFacingUp;
    public GameObject saladinoFacingDown;

    public DialogueTrigger dialogueTrigger;

    public Transform saladinoStopPoint1;
    public Transform narwhallaStopPoint;
    public Transform saladinoStopPoint2;

    /// <summary>
    /// Each event is passed as the callback of the matching dialogue below.
    /// </summary>
    [Header("After Dialogues Events")]
    public UnityEngine.Events.UnityEvent after_Salute;
    public UnityEngine.Events.UnityEvent after_DopoCheSiGirano;
    public UnityEngine.Events.UnityEvent after_DopoEssersiAvvicinati;
    public UnityEngine.Events.UnityEvent after_DopoAverRaggiuntoNarwhalla;

    public Animator crabsCollectiveAnimator;

    public CrabAnimatorUpdater[] crabs;

    public string globalBoolName = "desertCityCutscene01_complete";
    public float unitPerSecond = 1;
    public float playerSpeedMultiplier = 0.5f;

    [Header("Dialogue Ids")]
    public string d01 = "Sal_dialog salute";
    public string d02 = "Sal_dialog dopo_che_si_girano";
    public string d03 = "Sal_dialog dopo_essersi_avvicinati";
    public string d04 = "Sal_dialog dopo_aver_raggiunto_Narwhalla";

    [Header("Crabs")]
    public float secondsToLookAtNarwhalla = 2;
    public float jumpTime = 1;

    /// <summary>
    /// Start sets these before it changes the player, and EndCutsene reads them back, so EndCutsene
    /// only restores real values after Start has run its full path.
    /// </summary>
    float previousAnimSpeedMult;
    float previousWalkSpeed;

    IEnumerator Start()
    {
        if (Globals.Variables.GetBool(globalBoolName))
        {
            gameObject.SetActive(false);
            yield break;
        }

        var firstSpriteAnimation = saladinoFacingUp.GetComponent<EasySpriteAnimation>();

        var player = Globals.Player;
        player.SetCutsceneMode(true);
        player.move.AllowMovement = false;

        previousAnimSpeedMult = player.move.AnimationSpeedMultiplier;
        previousWalkSpeed = player.move.Speed;

        // With playerSpeedMultiplier 0.5, a walk speed of 4 becomes 2 for the whole cutscene.
        player.move.Speed *= playerSpeedMultiplier;

        SceneAwaker.instance.cutsceneModeOnStart = true;

        yield return new WaitForSeconds(0.1f);

        firstSpriteAnimation.enabled = true;

        // The move callback only raises this flag. It is polled after this object's own walk ends,
        // so whichever walk finishes first waits for the other.
        bool playerArrived = false;

        new PlayerMoveController.ArtificialMoveBuilder()
            .SetTargetPoint(narwhallaStopPoint.position)
            .SetCallback((v) => playerArrived = true)
            .Move();

        // Keeps this object's z so the walk changes only x and y, at unitPerSecond.
        var finalPosition = saladinoStopPoint1.position;
        finalPosition = finalPosition.SetZ(transform.position.z);

        while (!transform.position.NearEnough(finalPosition))
        {
            transform.position =
                Vector3.MoveTowards(transform.position, finalPosition,
                    unitPerSecond * Time.deltaTime);
            yield return null;
        }
        while (!playerArrived) yield return null;

        firstSpriteAnimation.enabled = false;

        // Player reached saladino, and both are idle. 
        // Start conversation.
        Dialogue.Trigger(d01, dialogueTrigger, after_Salute, true);
    }

    public void TurnCrabsTowardNarwhalla()
    {
        StartCoroutine(DoTurnCrabsTorwardNarwhalla());
    }

    IEnumerator DoTurnCrabsTorwardNarwhalla()
    {
        Globals.Player.SetCutsceneMode(true);

        // Replaces the inspector array with every CrabAnimatorUpdater under the collective
        // animator. The restore loop below then matches the same crabs by index.
        crabs = crabsCollectiveAnimator.GetComponentsInChildren<CrabAnimatorUpdater>();
        var facings = new CrabAnimatorUpdater.FACING[crabs.Length];
        var expressions = new CrabAnimatorUpdater.EXPRESSION[crabs.Length];
        for (int i = 0; i < crabs.Length; i++)
        {
            facings[i] = crabs[i].facing;
            // Only crabs facing down-right are turned to face down, while every crab gets the
            // angry expression.
            if (crabs[i].facing == CrabAnimatorUpdater.FACING.DOWN_RIGHT)
            {
                crabs[i].facing = CrabAnimatorUpdater.FACING.DOWN;
            }
            expressions[i] = crabs[i].expression;
            crabs[i].expression = CrabAnimatorUpdater.EXPRESSION.ANGRY;
        }

        yield return new WaitForSeconds(secondsToLookAtNarwhalla);

        // Puts back each crab's saved facing and expression after secondsToLookAtNarwhalla
        // seconds.
        for (int i = 0; i < crabs.Length; i++)
        {
            crabs[i].facing = facings[i];
            crabs[i].expression = expressions[i];
        }

        // The last argument true is the same flag that InGameCutscene.StartDialogue calls
        // cutsceneDecidesDialogueMode.
        Dialogue.Trigger(d02, dialogueTrigger, after_DopoCheSiGirano, true);
    }

    public void CrabsJumpToSaladino()
    {
        StartCoroutine(DoCrabsJumpToSaladino());
    }

    IEnumerator DoCrabsJumpToSaladino()
    {
        Globals.Player.SetCutsceneMode(true);
        // Both jump steps fire the same Jump trigger. jumpTime is a fixed wait before the next
        // step and is not read from the animation.
        crabsCollectiveAnimator.SetTrigger("Jump");

        yield return new WaitForSeconds(jumpTime);

        Dialogue.Trigger(d03, dialogueTrigger, after_DopoEssersiAvvicinati, true);
    }

    public void CrabsJumpBack()
    {
        StartCoroutine(DoCrabsJumpBack());
    }

    IEnumerator DoCrabsJumpBack()
    {
        Globals.Player.SetCutsceneMode(true);
        crabsCollectiveAnimator.SetTrigger("Jump");

        yield return new WaitForSeconds(jumpTime);
        
        // Swaps to the down-facing Saladino object and walks this object to saladinoStopPoint2
        // before the last dialogue.
        saladinoFacingUp.SetActive(false);
        saladinoFacingDown.SetActive(true);
        var firstSpriteAnimation = saladinoFacingDown.GetComponent<EasySpriteAnimation>();
        firstSpriteAnimation.enabled = true;

        var finalPosition = saladinoStopPoint2.position;
        finalPosition = finalPosition.SetZ(transform.position.z);

        while (!transform.position.NearEnough(finalPosition))
        {
            transform.position =
                Vector3.MoveTowards(transform.position, finalPosition,
                    unitPerSecond * Time.deltaTime);
            yield return null;
        }

        firstSpriteAnimation.enabled = false;

        yield return new WaitForSeconds(1);

        Dialogue.Trigger(d04, dialogueTrigger, after_DopoAverRaggiuntoNarwhalla, true);
    }

    /// <summary>
    /// Restores movement, cutscene mode, and the saved animation multiplier and walk speed. It then
    /// marks the cutscene complete so later Starts deactivate it.
    /// </summary>
    public void EndCutsene()
    {
        var player = Globals.Player;
        player.SetCutsceneMode(false);
        player.move.AllowMovement = true;

        player.move.AnimationSpeedMultiplier= previousAnimSpeedMult;
        player.move.Speed = previousWalkSpeed;

        Globals.Variables.SetBool(globalBoolName, true);
    }

    public System.Collections.Generic.List<VariableReference> GetVariableReferences()
    {
        var ret = new System.Collections.Generic.List<VariableReference>();

        VariablesVisualizer.AddPlainVariableToList(ret, globalBoolName, this);

        return ret;
    }
}
