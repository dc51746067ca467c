/*
 * Reacts to a rigidbody entering this trigger by first shifting it by applyOffset. Then, according
 * to type, it enables, disables, destroys or spawns FeetInWaterEffect children on that body.
 * Effects are matched by comparing their label with effectLabel. The search includes inactive
 * children, so an effect hidden by one entrance can be found again by another.
 */
using UnityEngine;

public class SumbergedAreaEntrance : MonoBehaviour
{
    public enum Type
    {
        EnableEffectIfSameLabel,
        AlwaysSpawnEffect,
        DisableEffectIfSameLabel,
        DestroyEffectIfSameLabel,
        DestroyAllFeetInWaterEffects
    }

    public Type type = Type.EnableEffectIfSameLabel;
    public FeetInWaterEffect effectPrefab;
    public string effectLabel = "default";
    public Vector3 applyOffset;

    public void OnTriggerEnter2D(Collider2D collision)
    {
        // The offset is added to the local position on every entry, whatever the type.
        collision.attachedRigidbody.transform.localPosition = collision.attachedRigidbody.transform.localPosition + applyOffset;

        switch(type)
        {
            case Type.DestroyAllFeetInWaterEffects:

                foreach(FeetInWaterEffect effect in FindFeetInWaterEffects(collision))
                {
                    Destroy(effect.gameObject);
                }
                break;
            case Type.DestroyEffectIfSameLabel:

                FeetInWaterEffect[] destroyEffects = FindFeetInWaterEffects(collision);
                foreach (FeetInWaterEffect effect in destroyEffects)
                {
                    if (effect.label.Equals(effectLabel))
                    {
                        Destroy(effect.gameObject);
                    }
                }
                break;
            case Type.DisableEffectIfSameLabel:

                FeetInWaterEffect[] disableEffects = FindFeetInWaterEffects(collision);
                foreach (FeetInWaterEffect effect in disableEffects)
                {
                    if (effect.label.Equals(effectLabel))
                    {
                        // This deactivates the effect's own object rather than calling
                        // FeetInWaterEffect.SetActive, which toggles its child objects instead.
                        effect.gameObject.SetActive(false);
                    }
                }
                break;
                
            // Every effect with the matching label is enabled. A new one is spawned only when none
            // matched, so repeated entries do not stack copies.
            case Type.EnableEffectIfSameLabel:

                FeetInWaterEffect[] found = FindFeetInWaterEffects(collision);
                bool match = false;
                foreach (FeetInWaterEffect effect in found)
                {
                    if (effect.label.Equals(effectLabel))
                    {
                        effect.gameObject.SetActive(true);
                        match = true;
                    }
                }

                if (!match)
                {
                    FeetInWaterEffect effectInstance = GameObject.Instantiate(effectPrefab, collision.attachedRigidbody.transform);
                    effectInstance.label = effectLabel;
                }

                break;
            // Unlike the case above, this spawns a new child on every entry, even when one with
            // the label already exists.
            case Type.AlwaysSpawnEffect:

                FeetInWaterEffect newEffect = GameObject.Instantiate(effectPrefab, collision.attachedRigidbody.transform);
                newEffect.label = effectLabel;

                break;
        }
    }

    private FeetInWaterEffect[] FindFeetInWaterEffects(Collider2D collision)
    {
        // Passing true includes inactive effects, which is what lets the enable case find effects
        // that were disabled earlier.
        return collision.attachedRigidbody.GetComponentsInChildren<FeetInWaterEffect>(true);
    }
}
