/*
 * While the player is inside this trigger, each frame moves the _AlphaMask texture offset on the
 * renderer's material so the mask follows objectToFollow. The offset is the renderer's position
 * minus the followed position, times the texture scale, times multiplier, plus offset.
 */
using UnityEngine;

public class SoftMaskMaterialOffsetController : MonoBehaviour{
    public Vector2 multiplier = Vector2.one;
    public SpriteRenderer renderer;
    public Vector2 offset;
    public Transform objectToFollow;
    Material material;
    GameObject rendererGameObject;
    private bool isActive;

    void Start(){
        // The material is cached once here, and Update writes the offset into this reference.
        material = renderer.material;
        rendererGameObject = renderer.gameObject;
    }

    void Update(){
        if(!isActive) return;

        material.SetTextureOffset (
            "_AlphaMask",
            WorldToOffset((Vector2) objectToFollow.position, material.GetTextureScale("_AlphaMask"))
        );
    }

    Vector2 WorldToOffset(Vector2 position, Vector2 scale){
        // Example: renderer at (5,0), followed object at (3,0), scale (1,1), multiplier (1,1),
        // offset 0 gives (2,0).
        return (((Vector2)rendererGameObject.transform.position - position) * scale) * multiplier + offset;
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if(other.isPlayer()){
            isActive = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other) {
        if(other.isPlayer()){
            isActive = false;
        }
    }
}
