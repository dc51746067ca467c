/*
 * Moves a character through a scripted walk. MoveToEdge walks it, flipped, to leftEdge while the
 * player keeps facing it. The first time it comes within 1.5 units of the player, the player is
 * moved one unit up. After two seconds it walks back to two units left of the player and starts
 * the wrong-way dialogue with AfterWrongWayDialogueEvent as its completion event.
 * AfterWrongWayDialogue then steps the player down, walks the character through outOfScreenPoints
 * in order, removes the trigger and releases cutscene mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.Events;

public class DesertSaladinoFinalMovements : MonoBehaviour
{
    public float unitPerSecond;
    public string wrongWayDialogueId;

    public Transform leftEdge;
    /// <summary>
    /// Visited in list order; with an empty list the character stays put, but the trigger is still
    /// removed.
    /// </summary>
    public List<Transform> outOfScreenPoints;

    public DialogueTrigger trigger;
    public UnityEvent AfterWrongWayDialogueEvent;

    public void MoveToEdge()
    {
        StartCoroutine(DoMoveToEdge());
    }
    private IEnumerator DoMoveToEdge()
    {
        var animation = GetComponent<EasySpriteAnimation>();
        var renderer = GetComponent<SpriteRenderer>();
        var Player = Globals.Player;
        Player.SetCutsceneMode(true);
        renderer.flipX = true;
        animation.enabled = true;
        var playerMoved = false;
        while (!Utils.NearEnough(transform.position, leftEdge.position))
        {
            transform.position = Vector3.MoveTowards(transform.position, leftEdge.position, unitPerSecond * Time.deltaTime);
            Player.move.Face(this);

            // The flag limits the push to one per walk even if the character stays within 1.5
            // units for several frames.
            if (Vector2.Distance(transform.position, Player.transform.position) < 1.5f && !playerMoved)
            {
                playerMoved = true;
                Globals.Player.life.Damage(0);
                new PlayerMoveController.ArtificialMoveBuilder()
                .SetOffset(new Vector2(0, 1f))
                .SetFacing(new Vector2(0, -1f))
                .Move();
            }
            yield return null;
        }
        playerMoved = false;
        animation.enabled = false;
        yield return new WaitForSeconds(2);
        renderer.flipX = false;
        animation.enabled = true;
        // Target taken once, from where the player stands now: two units to its left, at this
        // object's depth.
        var stopPoint = Player.transform.position + new Vector3(-2f, 0, 0);
        stopPoint = Utils.SetZ(stopPoint, this.transform.position.z);
        yield return MoveTo(stopPoint);
        animation.enabled = false;

        Dialogue.Trigger(wrongWayDialogueId, trigger, AfterWrongWayDialogueEvent);
    }

    public void AfterWrongWayDialogue()
    {
        StartCoroutine(MoveToEndScreen());
    }

    /// <summary>
    /// Reads the position once at the call, so a later move of t is not followed.
    /// </summary>
    private IEnumerator MoveTo(Transform t)
    {
        yield return MoveTo(t.position);
    }

    /// <summary>
    /// Takes a Vector3, so the depth given is kept; the player keeps facing Saladino each frame.
    /// </summary>
    private IEnumerator MoveTo(Vector3 t)
    {
        while (!Utils.NearEnough(transform.position, t))
        {
            transform.position = Vector3.MoveTowards(transform.position, t, unitPerSecond * Time.deltaTime);
            Globals.Player.move.Face(this);
            yield return null;
        }
    }

    private IEnumerator MoveToEndScreen()
    {
        var animation = GetComponent<EasySpriteAnimation>();
        new PlayerMoveController.ArtificialMoveBuilder()
        .SetOffset(new Vector2(0, -1f))
        .SetFacing(new Vector2(0, 1f))
        .Move();

        yield return new WaitForSeconds(1);
        animation.enabled = true;
        foreach (var t in outOfScreenPoints)
        {
            yield return MoveTo(t);
        }
        animation.enabled = false;
        trigger.enabled = false;
        trigger.gameObject.SetActive(false);
        Destroy(trigger.gameObject);
        // Cutscene mode set in DoMoveToEdge is released only here, after the last point is
        // reached.
        Globals.Player.SetCutsceneMode(false);
    }
}
