/*
 * Responds when the player hits this collider, through a trigger or a solid collision depending on
 * isTrigger. It disables the parent's TileMovable, makes the player faint toward a checkpoint, and
 * cancels player movement. A coroutine then waits for the camera's EyesShutter to close before it
 * puts the parent back at its Awake position and re-enables the TileMovable. On revive, the
 * player's sand animation is switched off and the shared SandTileController counters are cleared.
 */
using System.Collections;
using UnityEngine;

public class ImpactCollider : MonoBehaviour
{

    [Tooltip("This is overriden by PlayerCheckPointObject")]
    public Vector2 playerCheckPoint;
    [Tooltip("This has precedence over PlayerCheckPoint")]
    public GameObject playerCheckPointObject;
    public bool isTrigger = true;
    private Vector2 initialPosition;

    private void Awake()
    {
        // The parent's position is captured before anything moves it, so Reset can put the parent
        // back here.
        initialPosition = transform.parent.position;
    }

    void OnCollisionEnter2D(Collision2D other) {
        if (!isTrigger) {
            Impact(other.collider);
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        if (isTrigger) {
            Impact(other);
        } 
    }

    private void Impact(Collider2D other)
    {
        if (other.isPlayer())
        {
            var player = Globals.Player;

            SetTileMovableEnabled(false);
            player.life.ImpactAndFaint(GetCheckPoint(), true, OnRevive);
            player.move.CancelMovement();

            StartCoroutine(Reset());
        }
    }

    private void OnRevive()
    {
        Globals.Player.GetComponent<SandAnimationController>()?.Activate(false);
        SandTileController.playerTouchingTiles = 0;
        SandTileController.lastDirection = Vector2.zero;
    }

    private Vector2 GetCheckPoint()
    {
        // The object's position is read at the moment of impact, so a checkpoint object that has
        // moved is followed.
        return playerCheckPointObject == null ?
            playerCheckPoint : playerCheckPointObject.transform.position.AsV2();
    }

    IEnumerator Reset()
    {
        var eyesShutter = Camera.main.GetComponent<EyesShutter>();
        yield return eyesShutter.WaitTilClosed();
        Debug.Log(transform.parent.position.ToString() + " " + initialPosition.ToString());
        transform.parent.position = initialPosition;
        Debug.Log(transform.parent.position.ToString() + " " + initialPosition.ToString());
        // This collider stays disabled after the reset until ActivateCollider(true) is called.
        ActivateCollider(false);
        SetTileMovableEnabled(true);
    }

    private void SetTileMovableEnabled(bool v)
    {
        transform.parent.GetComponent<TileMovable>()?.SetEnabledThisAndCollider(v);
    }

    internal void ActivateCollider(bool value)
    {
        GetComponent<Collider2D>().enabled = value;
    }
}
