/*
 * Fades a set of fog cloud sprites in and out while the player is inside this trigger. Entering
 * turns the component on so Update runs, and leaving turns it off. Each cloud reads alphaCurve at
 * the shared counter shifted by i * alphaOffset and wrapped to 0..1, so the clouds pulse out of
 * step.
 */
using UnityEngine;

public class FogAppear : MonoBehaviour{
    public SpriteRenderer fogBase;
    public SpriteRenderer[] fogClouds;

    public AnimationCurve alphaCurve;
    public float alphaTime;
    public float alphaOffset;

    private bool isActive;

    void OnTriggerEnter2D(Collider2D other){
        if(!other.CompareTag("Player")) return;
        enabled = true;
    }

    void OnTriggerExit2D(Collider2D other){
        if(!other.CompareTag("Player")) return;
        enabled = false;
    }

    private float counter;
    void Update(){
        // The counter grows by 1 every alphaTime seconds. With alphaTime 4, one full curve cycle
        // takes 4 seconds. It is never reset, so a fade picks up where it stopped.
        counter += Time.deltaTime / alphaTime;;

        for(int i = 0; i < fogClouds.Length; i++){
            var obj = fogClouds[i];

            Anims.ChangeAlphaInstant(
                alphaCurve.Evaluate((counter + i * alphaOffset) % 1), 
                new Anims.Colorable(obj),
                false
            );
        }
    }
}
