/*
 * Awards a Steam achievement when the configured object enters this trigger, provided the optional
 * sorting-layer and variable conditions both pass. The manager is looked up once in Start and then
 * used by Achieve.
 */
using UnityEngine;

public class AchievementArea : MonoBehaviour {

  public string AchievementName;
  public GameObject ObjectToTest;

  [Header("SortingLayer")]
  public bool TestSortingLayer;
  [UnityToolbag.SortingLayer]
  public int SortingLayer;

  [Header("Variable")]
  public bool UseVariableTest;
  public VariableTransition.Comparison VariableTest;

  SteamAchievementManager steamAchievementManager;

  private void Start() {
    steamAchievementManager = SteamAchievementManager.Instance();
    if(steamAchievementManager == null) {
      Debug.LogError("No SteamAchievementManager in scene, but achievements are present in this scene (" + gameObject.name + ")");
    }
  }

  private void OnTriggerEnter2D(Collider2D other) {
    if(other.gameObject.Equals(ObjectToTest)) {
      // Both checks return true when their test is switched off, so with neither enabled any entry
      // of ObjectToTest awards the achievement.
      if (SortLayerCheck() && VariableCheck()) {
        Achieve();
      } else {
        Utils.LogVars(SortLayerCheck(), VariableCheck());
      }
    }
  }

  private bool VariableCheck() {
    if(!UseVariableTest) { return true; }
    return VariableTest.Calc();
  }

  private bool SortLayerCheck() {
    if (!TestSortingLayer) return true;

    // test by sorting layer
    SpriteRenderer renderer = ObjectToTest.GetComponent<SpriteRenderer>();
    if (renderer != null) {
      // Compares the layer's unique ID, not its index or name; an object without a SpriteRenderer
      // fails this check.
      if (renderer.sortingLayerID == SortingLayer) {
        return true;
      }
    }

    return false;
  }

  private void Achieve() {
    Debug.Log("Awarded: " + AchievementName);
    steamAchievementManager.AwardAchievement(AchievementName);
  }
}
