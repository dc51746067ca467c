/*
 * Awards Steam achievements through Steamworks: it checks that Steam is initialized, requests
 * current stats, sets the achievement when not yet unlocked and stores stats, then records success
 * in PermaGlobals. The callback fields keep the registered Steam callbacks referenced by this
 * component.
 */
using Steamworks;
using UnityEngine;

public class SteamAchievementManager : MonoBehaviour {


  protected Callback<UserAchievementStored_t> m_UserAchievementStored;
  protected Callback<UserStatsReceived_t> m_UserStatsReceived;
  protected Callback<UserStatsStored_t> m_UserStatsStored;

  /// <summary>
  /// Not cached: searches by the "Steam Manager" tag on every call; null when no such object is in
  /// the scene.
  /// </summary>
  internal static SteamAchievementManager Instance() {
    return GameObject.FindWithTag("Steam Manager")?.GetComponent<SteamAchievementManager>();
  }

  public void AwardAchievement(string achievementName) {
    if (!SteamManager.Initialized) {
      Debug.Log("Steam not initailized!");
      return;
    }

    SteamUserStats.RequestCurrentStats();
    m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
    m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
    m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnStatsStored);

    bool alreadyAchieved;
    SteamUserStats.GetAchievement(achievementName, out alreadyAchieved);
    Debug.Log("Achievement: " + achievementName + "; Already Achieved: " + alreadyAchieved);
    // Setting is skipped for an already unlocked achievement, but StoreStats still runs, so the
    // local record below is written either way when the store call succeeds.
    if(!alreadyAchieved) {
      SteamUserStats.SetAchievement(achievementName);
    }

    var result = SteamUserStats.StoreStats();
    Debug.Log("Achievement: " + achievementName + "; Result: " + result);
    if (result) {
      // The key is the name prefixed with Achievement_, for example Achievement_X for an
      // achievement named X.
      PermaGlobals.instance.SetBool("Achievement_" + achievementName, true); // permanentlt save  that it has been achieved
    }
  }

  private void OnAchievementStored(UserAchievementStored_t pCallback) {
  }
  private void OnStatsReceived(UserStatsReceived_t pCallback) {
  }

  private void OnStatsStored(UserStatsStored_t pCallback) {
  }
}
