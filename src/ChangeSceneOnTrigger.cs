/*
 * Starts a scene change the first time the player stays in this trigger while facing the required
 * direction. It may also show this sprite, play a sound and walk the player by moveOffset.
 * ExecuteInEditMode makes Awake cache the collider in the editor too, which the gizmo needs.
 */
using UnityEngine;


[ExecuteInEditMode]
public class ChangeSceneOnTrigger : SceneChanger
{
    public Vector2 moveOffset;
    public bool activateSpriteRenderer;
    public AudioClip soundWhenTrigger;
    public Direction mustFaceTowards = Direction.None;

    private Collider2D mCollider;
    /// <summary>
    /// Latches after the first change, so later stays do nothing.
    /// </summary>
    private bool activated = false;

    private void Awake() {
        mCollider = GetComponent<Collider2D>();
    }

    private void OnTriggerStay2D(Collider2D other) {
        if(other.CompareTag("Player") && correctDirection() && !activated) {
            activated = true;
            DoTheChange();
        }
    }

    bool correctDirection() {
        if(this.mustFaceTowards == Direction.None){
            return true;
        }
        // Facing is tested through the player's move direction only when a direction is required.
        return Globals.Player.move.DirectionContainsComponent(mustFaceTowards);
    }

    private void DoTheChange() {
        if (activateSpriteRenderer && this.TryGetComponent<SpriteRenderer>(out var renderer)) {
            renderer.enabled = true;
        }

        this.PlayOneShotSound(soundWhenTrigger);

        InitChangeScene();

        // An offset within 0.05 of zero skips the scripted walk.
        if (!Utils.NearEnough(moveOffset, Vector2.zero, 0.05f, true)) {
            new PlayerMoveController.ArtificialMoveBuilder().SetOffset(moveOffset).Move();
        }
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.green;
        float minx = 10000, maxx = -10000, maxy = -10000, miny = 10000;


        minx = Mathf.Min(mCollider.bounds.min.x, minx);
        miny = Mathf.Min(mCollider.bounds.min.y, miny);
        maxy = Mathf.Max(mCollider.bounds.max.y, maxy);
        maxx = Mathf.Max(mCollider.bounds.max.x, maxx);
        DrawGizmo.SmudgedRectangle(minx, maxx, maxy, miny, 0.1f);
    }
}
