/*
 * Groups one labelled water-trail effect, two particle systems and a sprite mask, so they switch
 * on and off together.
 */
using UnityEngine;

public class FeetInWaterEffect : MonoBehaviour
{
    public string label;
    public ParticleSystem upperTrailParticle;
    public ParticleSystem lowerTrailParticle;

    public SpriteMask mask;

    public void SetActive(bool value)
    {
        upperTrailParticle.gameObject.SetActive(value);
        lowerTrailParticle.gameObject.SetActive(value);
        mask.gameObject.SetActive(value);
    }
}
