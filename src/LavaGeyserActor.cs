/*
 * Geyser whose solid sprite fades in with solidification progress. Solidify fades the bubble out
 * and pauses the mover, and it swaps the liquid collider for the solid one only when the mover is
 * high enough. Desolidify reverses both fades, restores the liquid collider and resumes the mover.
 */
using UnityEngine;

public class LavaGeyserActor : SolidifiableActor
{
    [Header("Lava Geyser")]
    public SpriteRenderer solidRenderer;
    public SpriteRenderer bubbleRenderer;
    public LavaGeyserMover geyserMover;

    [Header("Colliders")]
    public Collider2D liquidCollider;
    public Collider2D solidCollider;

    private Anims.Colorable solidColorable;
    // --- Functions ---
    protected override void Init()
    {
        base.Init();
        solidColorable = new Anims.Colorable(solidRenderer);
    }

    public override void Solidification(float t)
    {
        // t runs from 0 to 1 as solidification progresses, so the solid sprite goes from
        // transparent to opaque.
        solidColorable.alpha = t;
    }
    public override void Solidify()
    {
        // If the geyser is too low, it counts as solid but keeps its liquid collider setup.
        if(geyserMover.IsHighEnough())
        {
            solidCollider.enabled = true;
            liquidCollider.enabled = false;
        }

        Anims.ChangeAlpha(this, bubbleRenderer, 1,0, 0.2f); // Hacer que desaparezca la burbuja
        geyserMover.Pause();
    }

    public override void Desolidify()
    {
        Anims.ChangeAlpha(this, solidRenderer, 1,0, 0.2f);
        Anims.ChangeAlpha(this, bubbleRenderer, 0,1, 0.2f);
        solidCollider.enabled = false;
        liquidCollider.enabled = true;

        geyserMover.Unpause();
    }
}
