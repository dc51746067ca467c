/*
 * Fades one sprite into another by stacking a second renderer on top of the primary and raising
 * its alpha, then moving the end sprite into the primary and hiding the overlay again so the next
 * crossfade starts from the same setup. Start finds or creates the second renderer, so a crossfade
 * relies on Start having run unless both renderers are assigned.
 */
using System.Collections;
using UnityEngine;

public class SpriteCrossfader : MonoBehaviour {

  public Sprite StartSprite;
  public Sprite EndSprite;

  public SpriteRenderer PrimarySpriteRenderer;
  public SpriteRenderer SecondarySpriteRenderer;

  private void Start() {
    if(PrimarySpriteRenderer == null) {
      if (!TryGetComponent<SpriteRenderer>(out PrimarySpriteRenderer)) {
        Debug.LogError(gameObject.name + "'s SpriteCrossfader has no primary SpriteRenderer");
        return;
      }
    }

    if (SecondarySpriteRenderer == null) {
      // We create a new child OBJECT, because if we create just as a child component then they would render in the order of that component
      var secondaryObj = new GameObject("Crossfader Secondary GameObject");
      secondaryObj.transform.parent = transform;
      secondaryObj.transform.localPosition = Vector3.zero;

      SecondarySpriteRenderer = secondaryObj.AddComponent<SpriteRenderer>();
      // Starts fully transparent so only the primary sprite shows until a crossfade.
      SecondarySpriteRenderer.color = Color.white.WithAlpha(0f);

      //Copy materials
      SecondarySpriteRenderer.materials = PrimarySpriteRenderer.materials;

      CopySortingLayer(PrimarySpriteRenderer, SecondarySpriteRenderer);
    }
  }

  private void CopySortingLayer(SpriteRenderer primary, SpriteRenderer into, int sortingLayerOffset = 0) {
    into.sortingLayerID = primary.sortingLayerID;
    into.sortingOrder = primary.sortingOrder + sortingLayerOffset;
  }

  public void Crossfade(float time) {
    StartCoroutine(DoCrossfade(time));
  }

  public IEnumerator DoCrossfade(float time, bool fromCurrentState = false, System.Func<bool> ShouldCancel = null) {
    //Set Sprites
    PrimarySpriteRenderer.sprite = StartSprite;
    SecondarySpriteRenderer.sprite = EndSprite;

    var primaryCol = PrimarySpriteRenderer.color;
    var secondaryCol = SecondarySpriteRenderer.color;

    // With fromCurrentState the fade resumes from the overlay's present alpha, for example 0.4
    // after a cancelled fade, instead of restarting from 0.
    float startPrimaryAlpha = fromCurrentState ? secondaryCol.a : 0f;
    bool cancelled = false;
    yield return Anims.CancelableLerp(startPrimaryAlpha, 1f, time, true, t => {
        SecondarySpriteRenderer.color = secondaryCol.WithAlpha(t);
        // Re-copied every step with an offset of 1 so the overlay stays one sorting order above
        // the primary even if the primary's order changes mid-fade.
        CopySortingLayer(PrimarySpriteRenderer, SecondarySpriteRenderer, 1);
        if (ShouldCancel != null) {
          cancelled = ShouldCancel();
          return cancelled;
        }
        return false;
      }
    );
    
    // If cancelled, the variables should be left in their current state
    if (!cancelled) {
      //On Done, reset our primary (main) so that we can crossfade again
      PrimarySpriteRenderer.sprite = SecondarySpriteRenderer.sprite;

      // The primary now shows the end sprite fully opaque and the overlay goes back to
      // transparent.
      PrimarySpriteRenderer.color = secondaryCol.WithAlpha(1f);
      SecondarySpriteRenderer.color = secondaryCol.WithAlpha(0f);
    }
  }

  internal void ReplaceSprites(Sprite sprite1, Sprite sprite2) {
    StartSprite = sprite1;
    EndSprite = sprite2;
  }

  internal void CrossfadeFromCurrentState(float time) {
    StartCoroutine(DoCrossfade(time, true));
  }
}
