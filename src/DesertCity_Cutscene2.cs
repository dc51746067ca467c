/*
 * Runs a one-time scripted exit scene when the player enters the trigger. If the persistent flag
 * is already set, the object deactivates itself instead. Otherwise the player is frozen and slowed
 * while saladinoContainer walks between stop points, with dialogues in between. Each dialogue
 * finishes by raising one of the after_ UnityEvents, and the public methods are the entry points
 * for the later steps. SaladinoVaVersoNarwhalla ends in d02, and EvaluateIfSkippingTheLastDialogue
 * then picks SaladinoGoesAway or SaladinoHasSomethingMoreToSay. All steps use the animation field
 * and saved player values that StartEvent sets, so StartEvent must run first, and EndCutsene puts
 * those values back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Events;

public class DesertCity_Cutscene2 : MonoBehaviour, IVariableReferencer
{
    /// <summary>
    /// Name of the persistent flag that StartEvent reads, EndCutsene sets and GetVariableReferences
    /// reports.
    /// </summary>
    public string globalBoolName = "desertCityCutscene02_complete";
    public Transform saladinoContainer;
    public GameObject saladinoFacingUp;
    public GameObject saladinoFacingDown;
    public Sprite saladinoFacingRightSprite;
    /// <summary>
    /// Walking speed of saladinoContainer in world units per second, scaled by Time.deltaTime each
    /// frame; at 1.0 and 60 fps each frame moves about 0.0167 units.
    /// </summary>
    public float unitPerSecond = 1.0f;
    /// <summary>
    /// Factor applied to the player's move speed for the whole scene; with 0.5 a speed of 4 becomes
    /// 2 until EndCutsene restores the saved value.
    /// </summary>
    public float playerSpeedMultiplier = 0.5f;

    public DialogueTrigger dialogueTrigger;
    public DialogueTrigger dialogueTrigger2;
    public Transform saladinoStopPoint1;
    public Transform narwhallaStopPoint;
    public Transform saladinoStopPoint2;

    [Header("Dialogue Ids")]
    public string d01 = "Sal_dialogo uscita01";
    public string d02 = "Sal_dialogo uscita02";
    public string d03 = "Sal_dialogo uscita04_opzionale";

    [Header("After Dialogues Events")]
    public UnityEvent after_Aspetta;
    public UnityEvent after_HaiOttenuto;
    public UnityEvent after_VaVia;

    [Header("Cutscene 01 saladino container")]
    public DesertCity_Cutscene1 saladinoCutscene1Container;

    /// <summary>
    /// Blocks later player overlaps from starting the scene again; nothing in this class clears it.
    /// </summary>
    private bool eventStarted = false;
    /// <summary>
    /// Sprite animation of saladinoFacingUp, fetched in StartEvent; every coroutine below toggles
    /// it, so none of them may run before StartEvent.
    /// </summary>
    private EasySpriteAnimation animation;

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && !eventStarted)
        {
            eventStarted = true;
            StartEvent();
        }
    }

    private void StartEvent()
    {
        // Already completed: the object takes itself away and nothing else runs.
        if (Globals.Variables.GetBool(globalBoolName))
        {
            this.gameObject.SetActive(false);
            return;
        }
        // Shown only after the flag check, so the container appears only when the scene actually
        // plays.
        saladinoContainer.gameObject.SetActive(true);
        animation = saladinoFacingUp.GetComponent<EasySpriteAnimation>();

        var player = Globals.Player;

        player.SetCutsceneMode(true);
        player.move.AllowMovement = false;
        // Saved before the speed is scaled so EndCutsene can restore the exact values instead of
        // dividing back.
        previousAnimSpeedMult = player.move.AnimationSpeedMultiplier;
        previousWalkSpeed = player.move.Speed;
        player.move.Speed *= playerSpeedMultiplier;

        animation.enabled = true;

        // Nudges the player 0.1 units down, then turns it to face down before the first dialogue.
        new PlayerMoveController.ArtificialMoveBuilder().SetOffset(Vector2.down * 0.1f).Move();
        Globals.Player.move.SetFacing(Vector2.down);

        Dialogue.Trigger(d01, dialogueTrigger, after_Aspetta);
    }

    public void SaladinoVaVersoNarwhalla()
    {
        StartCoroutine(DoSaladinoVaVersoNarwhalla());
    }

    /// <summary>
    /// Player and container move at the same time: the builder walks the player to
    /// narwhallaStopPoint and its callback sets playerArrived, while the loop below walks the
    /// container, and d02 waits for both.
    /// </summary>
    IEnumerator DoSaladinoVaVersoNarwhalla()
    {
        Globals.Player.SetCutsceneMode(true);
        var playerArrived = false;
        new PlayerMoveController.ArtificialMoveBuilder()
        .SetTargetPoint(narwhallaStopPoint.position)
        .SetCallback(val =>
        {
            playerArrived = true;
            Globals.Player.move.SetFacing(Vector2.down);
        })
        .Move();
        var finalPosition = saladinoStopPoint1.position;
        // Keeps the container's own depth, so only x and y change during the walk.
        finalPosition = Utils.SetZ(finalPosition, saladinoContainer.position.z);
        while (!Utils.NearEnough(saladinoContainer.position, finalPosition))
        {
            saladinoContainer.position = Vector3.MoveTowards(saladinoContainer.position, finalPosition, unitPerSecond * Time.deltaTime);
            yield return null;
        }
        animation.enabled = false;
        // Stops the walk cycle and shows the side-facing sprite on the same renderer.
        saladinoFacingUp.GetComponent<SpriteRenderer>().sprite = saladinoFacingRightSprite;
        // The player may still be walking; waiting here keeps d02 from starting before the move
        // callback has fired.
        while (!playerArrived)
        {
            yield return null;
        }
        Globals.Player.move.SetFacing(Vector2.left);

        Dialogue.Trigger(d02, dialogueTrigger, after_HaiOttenuto);
    }

    public void EvaluateIfSkippingTheLastDialogue()
    {
        // When this flag is true, the optional d03 dialogue is skipped and the container leaves at
        // once.
        if (Globals.Variables.GetBool("desertCity_talkedToAtLeastOneNPC"))
            SaladinoGoesAway();
        else
            SaladinoHasSomethingMoreToSay();
    }

    public void SaladinoHasSomethingMoreToSay()
    {
        StartCoroutine(DoSaladinoHasSomethingMoreToSay());
    }

    /// <summary>
    /// Walks for a fixed one second instead of until arrival, so at unitPerSecond 1 the container
    /// covers at most about one unit toward saladinoStopPoint2 and may stop short of it;
    /// DoSaladinoGoesAway finishes the walk.
    /// </summary>
    private IEnumerator DoSaladinoHasSomethingMoreToSay()
    {
        Globals.Player.SetCutsceneMode(true);
        animation.enabled = true;
        var finalPosition = saladinoStopPoint2.position;
        finalPosition = Utils.SetZ(finalPosition, transform.position.z);
        Globals.Player.move.SetFacing(Vector2.up);
        float timer = 0;
        while (timer < 1f)
        {
            saladinoContainer.position = Vector3.MoveTowards(saladinoContainer.position, finalPosition, unitPerSecond * Time.deltaTime);
            timer += Time.deltaTime;
            yield return null;
        }
        animation.enabled = false;
        // Swaps to the down-facing object and passes it to dialogueTrigger as actor 0 before d03
        // starts.
        saladinoFacingDown.SetActive(true);
        saladinoFacingUp.SetActive(false);
        dialogueTrigger.setActorGameObject(0, saladinoFacingDown);
        Dialogue.Trigger(d03, dialogueTrigger, after_VaVia);
    }

    public void SaladinoGoesAway()
    {
        StartCoroutine(DoSaladinoGoesAway());
    }

    /// <summary>
    /// Restores the up-facing object first, since DoSaladinoHasSomethingMoreToSay may have swapped
    /// it. Then it walks until the container reaches saladinoStopPoint2, hides it and ends the
    /// scene.
    /// </summary>
    private IEnumerator DoSaladinoGoesAway()
    {
        Globals.Player.SetCutsceneMode(true);
        Debug.Log("Saladino Goes Away");
        animation.enabled = true;
        saladinoFacingDown.SetActive(false);
        saladinoFacingUp.SetActive(true);
        var finalPosition = saladinoStopPoint2.position;
        finalPosition = Utils.SetZ(finalPosition, transform.position.z);
        Globals.Player.move.SetFacing(Vector2.up);
        while (!Utils.NearEnough(saladinoContainer.position, finalPosition))
        {
            saladinoContainer.position = Vector3.MoveTowards(saladinoContainer.position, finalPosition, unitPerSecond * Time.deltaTime);
            yield return null;
        }
        animation.enabled = false;
        saladinoContainer.gameObject.SetActive(false);
        EndCutsene();
    }

    public void EndCutsene()
    {
        // Both branches end here. It hides the first cutscene's container, hands control back with
        // the values saved in StartEvent, sets the completion flag and refreshes the parent
        // collection.
        saladinoCutscene1Container.gameObject.SetActive(false);
        var player = Globals.Player;

        player.SetCutsceneMode(false);
        player.move.AllowMovement = true;
        player.move.AnimationSpeedMultiplier = previousAnimSpeedMult;
        player.move.Speed = previousWalkSpeed;

        Globals.Variables.SetBool(globalBoolName, true);
        GetComponentInParent<GameObjectChildrenCollection>().RefreshState();
    }

    public List<VariableReference> GetVariableReferences()
    {
        var variables = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(variables, globalBoolName, this);
        return variables;
    }

    /// <summary>
    /// Player values captured in StartEvent; they stay 0 until then.
    /// </summary>
    private float previousAnimSpeedMult = 0;
    private float previousWalkSpeed = 0;
}
