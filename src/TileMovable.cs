/*
 * Lets the player push a block a set number of tiles: while the player stays in the trigger, looks
 * at the block and holds a direction matching their facing or presses the action key, the block
 * slides in the facing direction. The slide runs as a coroutine guarded by isMoving, notifies
 * OnMoveFinishedDelegate components when done and, by default, disables the block and its collider
 * and activates a child ImpactCollider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Collider2D))]
public class TileMovable : MonoBehaviour {
  private new Collider2D collider;
  public float tiles = 1f;
  public AudioClip clipWhenMove;
  public bool canMoveDown = true;
  public bool canMoveUp = true;
  public bool canMoveLeft = true;
  public bool canMoveRight = true;
  public bool disableAfterOneMove = true;

  [Tooltip("Used only to detect 'islookingAt'. No collision or anything")]
  public Collider2D bodyCollider;

  [Header("Indicator")]
  public SpriteRenderer indicator;

  bool isMoving = false;
  [HeaderAttribute("Resetter")]
  public Resetter resetter;
  [SerializeField]
  private List<GameObject> delegateGameObjects = new List<GameObject>();
  public List<OnMoveFinishedDelegate> delegates = new List<OnMoveFinishedDelegate>();

  // Start is called before the first frame update
  void Start() {
    // Delegates are gathered from the listed GameObjects and appended to any already in the
    // delegates list.
    collider = GetComponent<Collider2D>();
    foreach (GameObject delegateGameObject in delegateGameObjects) {
      delegates.AddRange(delegateGameObject.GetComponents<OnMoveFinishedDelegate>());
    }
  }

  /// <summary>
  /// Player state is read before checking who is in the trigger. Any non-player collider staying
  /// here hides the indicator. Trigger messages reach a disabled block too, so it returns at once.
  /// </summary>
  private void OnTriggerStay2D(Collider2D other) {
    if (!enabled) return;
    PlayerMainController player = Globals.Player;
    bool islookingat = player.isLookingAt(this.gameObject, bodyCollider);

    Direction curInput = DirectionMethods.fromVector(player.move.GetCurrentInput());
    Direction facing = DirectionMethods.fromVector(player.move.GetDirection());

    // True only while a direction is held and it equals the way the player faces, so holding
    // toward the block pushes it.
    bool ishoveringDirectionTowardsPlayer = curInput != Direction.None && curInput == facing;
    bool presisingActionKey = player.click.isActionKeyDown();

    if (other.isPlayer() && islookingat) {
      ShowIndicator();
      if (!isMoving && (ishoveringDirectionTowardsPlayer || presisingActionKey)) {
        // The push direction is the player's facing, not the block's position relative to the
        // player.
        MoveOfTiles(facing.ToVector2(), tiles);
      }
    } else {
      HideIndicator();
    }
  }

  private void OnTriggerExit2D(Collider2D other) {
    if (other.isPlayer()) {
      HideIndicator();
    }
  }

  private void ShowIndicator() {
    if (indicator) {
      indicator.enabled = true;
    }
  }

  private void HideIndicator() {
    if (indicator) {
      indicator.enabled = false;
    }
  }

  void MoveBy(Vector2 offset) {
    transform.position += new Vector3(offset.x, offset.y);
  }

  internal void MoveOfTiles(Vector2 direction, float tiles) {
    if (isMoving) return;
    if (!canMoveUp && direction.isUp()) return;
    if (!canMoveDown && direction.isDown()) return;
    if (!canMoveLeft && direction.isLeft()) return;
    if (!canMoveRight && direction.isRight()) return;

    Logger.Log("Tile-moved: " + this.gameObject.name);
    float unit = ((int)(tiles * Globals.PPU)) / Globals.PPU;

    AudioSource audioSource = GetComponent<AudioSource>();
    if(audioSource != null) {
      audioSource.PlayOneShot(clipWhenMove);
    }

    StartCoroutine(MoveOfUnits(direction, unit));
    // Flags the resetter as soon as the push starts, before the block has arrived.
    resetter?.SetDidResettablesChangeVar(true);
  }

  IEnumerator MoveOfUnits(Vector2 direction, float units) {
    isMoving = true;
    Vector2 start = transform.position;
    Vector2 final = start + (direction * units);
    // Runs for one second of game time; squaring the progress eases in, so at half time the block
    // has covered a quarter of the way.
    for (
      float timeToMove = 1f, t = 0.0f;
      t < timeToMove;
      t += Time.deltaTime
    ) {
      float progress = t / timeToMove;
      progress *= progress; // slow at start

      Vector3 vec = Vector2.Lerp(start, final, progress);
      transform.position = vec.SetZ(0);
      yield return null;
    }
    // Snaps to the exact end point because the last frame's progress stays below 1.
    transform.position = final.SetZ(0);
    isMoving = false;

    if (delegates != null) {
      foreach (OnMoveFinishedDelegate d in delegates) {
        d.OnMoveFinished(this.gameObject);
      }
    }

    if (disableAfterOneMove) {
      SetEnabledThisAndCollider(false);

      // Passing true also finds inactive children, which lets a hidden ImpactCollider be switched
      // on here.
      ImpactCollider impactCollider = GetComponentInChildren<ImpactCollider>(true);
      if (impactCollider) {
        impactCollider.gameObject.SetActive(true);
      }
    }
  }

  public void SetEnabledThisAndCollider(bool v) {
    enabled = v;
    // Fetched here too, since this can be called before Start has cached the collider.
    if (!collider) {
      collider = GetComponent<Collider2D>();
    }
    collider.enabled = v;
  }

}
