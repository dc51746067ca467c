/*
 * Toggles between sand visuals and the normal shadow: true shows the dust and the mask and hides
 * the shadow, false does the reverse.
 */
using UnityEngine;

public class SandAnimationController : MonoBehaviour
{
    public ParticleSystem dust;
    public SpriteMask mask;
    public SpriteRenderer shadow;

    public void Activate(bool value)
    {
        dust.gameObject.SetActive(value);
        mask.gameObject.SetActive(value);
        shadow.gameObject.SetActive(!value);
    }
}
