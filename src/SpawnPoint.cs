/*
 * Marks where the player appears and, through SetPlayerFacingDirection, turns the player to the
 * configured direction, resets movement input timing and sets the player's sorting layer; in the
 * editor it draws an arrow for the direction or a circle for RETAIN.
 */
using UnityEngine;
using UnityToolbag;

public class SpawnPoint : MonoBehaviour {

  public enum FACING { UP, RIGHT, DOWN, LEFT, RETAIN }
  public FACING facing;
  [SortingLayer]
  public int playerSortingLayer;

  public void SetPlayerFacingDirection() {
    switch (facing) {
      case FACING.UP: Globals.Player.move.Face(Vector2.up); break;
      case FACING.RIGHT: Globals.Player.move.Face(Vector2.right); break;
      case FACING.DOWN: Globals.Player.move.Face(Vector2.down); break;
      case FACING.LEFT: Globals.Player.move.Face(Vector2.left); break;
      case FACING.RETAIN: break;
    }

    Globals.Player.move.ResetInputTimings();
    // An id that names no existing layer leaves the player's current layer unchanged.
    if(SortingLayer.IsValid(playerSortingLayer)) {
      Globals.Player.renderer.sortingLayerID = playerSortingLayer;
    }
  }

  private void OnDrawGizmos() {
    Gizmos.color = Color.blue;
    if (facing == FACING.RETAIN) {
      DrawGizmo.Circle(transform.position, 0.5f, true);
      return;
    }

    Vector2 dir = Vector2.zero;
    switch (facing) {
      case FACING.UP: dir = Vector2.up; break;
      case FACING.RIGHT: dir = Vector2.right; break;
      case FACING.DOWN: dir = Vector2.down; break;
      case FACING.LEFT: dir = Vector2.left; break;
    }
    DrawGizmo.Arrow(transform.position, 10, dir, true, false, 5, 5);
  }
}
