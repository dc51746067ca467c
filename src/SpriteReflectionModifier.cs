/*
 * When a rigidbody enters this trigger, finds the first SpriteReflectionRenderer among its
 * children. Depending on two independent flags, it swaps that renderer's reflection sprite
 * material, its sorting layer, or both.
 */
using UnityEngine;
using UnityToolbag;

public class SpriteReflectionModifier : MonoBehaviour
{

    public bool changeReflectionSpriteMaterial;
    public Material reflectionSpriteMaterial;

    public bool changeReflectionSpriteSortingLayer;
    [SortingLayer]
    public int changeLayerTo;

    public void OnTriggerEnter2D(Collider2D collision)
    {
        SpriteReflectionRenderer spriteReflectionRenderer = collision.attachedRigidbody.GetComponentInChildren<SpriteReflectionRenderer>();
        if (spriteReflectionRenderer != null)
        {

            if (changeReflectionSpriteMaterial)
            {
                spriteReflectionRenderer.reflectionSpriteRenderer.material = reflectionSpriteMaterial;
            }

            if (changeReflectionSpriteSortingLayer)
            {
                spriteReflectionRenderer.reflectionSpriteRenderer.sortingLayerID = changeLayerTo;
                // The ID and the name are both taken from changeLayerTo, so the two always
                // describe the same layer.
                spriteReflectionRenderer.reflectionSpriteRenderer.sortingLayerName = SortingLayer.IDToName(changeLayerTo);
            }
        }
    }

}
