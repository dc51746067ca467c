/*
 * A pressure plate. While the player's collider overlaps it in OnTriggerStay2D, a timer runs, and
 * after waitTime the plate shows the down sprite and sends its value to the linked
 * WeightPuzzleDoor. When the player leaves, the plate resets unless it stays down. A plate that
 * stays down instead tells the door the player moved out, and that is when the door acts on a
 * finished or failed combination. isPressable turns all of this off.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(SpriteRenderer))]
public class WeightMechanism : MonoBehaviour
{
    Collider2D collider;
    SpriteRenderer renderer;
    PlayerMainController player;
    public float waitTime;
    public Sprite upSpriteOverride;
    Sprite upSprite;
    public Sprite downSprite;
    public WeightPuzzleDoor weightPuzzleDoor;
    public string value;
    public bool stayDown;
    public Vector2 weightOffset = new Vector2(0f, 0.1f);
    public bool isPressable = true;

    bool hasWeight;
    bool goingDown;
    float count;
    bool lastFrameOn;
    
    /// <summary>
    /// Called on exit and by the door after a wrong combination. It also clears stayDown so the
    /// plate can be pressed again.
    /// </summary>
    public void Reset(){
        count = 0;
        goingDown = false;
        hasWeight = false;
        stayDown = false;
        renderer.sprite = upSprite;
    }

    void Start(){
        collider = GetComponent<Collider2D>();
        renderer = GetComponent<SpriteRenderer>();
        player = Globals.Player;
        // The up sprite is taken once here: the override if one is set, otherwise the starting
        // sprite.
        upSprite = upSpriteOverride != null ? upSpriteOverride : renderer.sprite;
    }

    void OnTriggerStay2D(Collider2D other){
        if(!isPressable) return;

        var maybePlayer = other.PlayerFromCollision();
        if(maybePlayer != null){
            // The check uses the player's own collider from Globals.Player. The incoming collider
            // is only used to tell that the player is here.
            if(player.GetCollider().TouchingBy(this.collider, 0.5f)){
                lastFrameOn = true;
                // Once pressed, the plate ignores further stays until Reset.
                if(hasWeight) return;
                // The first matching step only starts the timer, and counting begins on the next
                // step.
                if(!goingDown) {
                    goingDown = true;
                    count = 0f;
                }
                else {
                    // Counts in fixed steps. Example: waitTime 0.5 with the default 0.02 step
                    // needs 25 more stay calls.
                    count += Time.fixedDeltaTime;
                    if(count >= waitTime && isPressable){
                        hasWeight = true;
                        renderer.sprite = downSprite;
                        goingDown = false;
                        stayDown = true;
                        decisionMade();
                    }
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D other) {
        if(!isPressable) return;

        if(other.PlayerFromCollision() != null){
            if(!stayDown){
                Reset();
            }
            else {
                // Fix a bug where the door opens if the player was inside and the game is loaded.
                // Set the lastFrameOn to false only when the player exits the mechanism.
                if(lastFrameOn) {
                    lastFrameOn = false;
                    weightPuzzleDoor.didMoveOut();
                }
            }
        }
    }

    private void decisionMade(){
        if(weightPuzzleDoor != null){
            weightPuzzleDoor.putInput(value);
        }
    }
}
