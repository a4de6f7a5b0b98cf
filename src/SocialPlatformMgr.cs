/*
 * Activates Google Play Games as the social platform and uses it to sign in, unlock achievements
 * and post leaderboard scores. Awake registers the single static instance and wires the buttons.
 * Start waits for saved player state and signs back in if the player was signed in before. A
 * successful sign-in saves that flag and caches the player's achievements, which
 * ReportAchievementUnlocked checks to skip ones already complete, while Update keeps button
 * visibility in step with the sign-in state.
 */
using UnityEngine;
///<summary>
/// Manages social platform functionality.
/// Social platforms supported include,
///  -Google Play Games
///</summary>
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

public class SocialPlatformMgr : MonoBehaviour {
  public static SocialPlatformMgr Inst { get; private set; }

  public Button SignInButton;
  public Button AchievementsButton;
  public Button LeaderboardButton;
  public Button GPGSignOutButton;

  /// <summary>
  /// Filled by the load callbacks after sign-in; null until the first load completes.
  /// </summary>
  private IAchievement[] loadedAchievements;
  private IAchievementDescription[] loadedAchievementDescs;

  // PlayGamesPlatform ids:


  private static readonly string[] achievement_ids_android = {
    "CgkIpYDIivYREAIQAQ",  // FIRST_WIN
    "CgkIpYDIivYREAIQAg",  // WILD
    "CgkIpYDIivYREAIQAw",  // MAX_BET
    "CgkIpYDIivYREAIQBA",  // PAYS_PAYS
    "CgkIpYDIivYREAIQBQ",  // LEARN_TO_SLOTS
  };
  /// <summary>
  /// Each id array is indexed by the integer value of its enum type, so entries must keep that
  /// order and the Android and non-Android arrays must stay the same length.
  /// </summary>
  private static readonly string[] leaderboard_ids_android = {
    "CgkIpYDIivYREAIQBg",  // BIG_WIN
    "CgkIpYDIivYREAIQBw",  // XP
    "CgkIpYDIivYREAIQCA",  // COINS_EARNED
  };

  // GameCenter platform ids:

  private static readonly string[] achievement_ids_ios = {
    "com.lordalia.slots.achievement.1",  // FIRST_WIN
    "com.lordalia.slots.achievement.2",  // WILD
    "com.lordalia.slots.achievement.3",  // MAX_BET
    "com.lordalia.slots.achievement.4",  // PAYS_PAYS
    "com.lordalia.slots.achievement.5",  // LEARN_TO_SLOTS
  };
  private static readonly string[] leaderboard_ids_ios = {
    "com.lordalia.slots.biggestwin",  // BIG_WIN
    "com.lordalia.slots.xp",          // XP
    "com.lordalia.slots.earnings",    // COINS_EARNED
  };

  /// <summary>
  /// Android uses the Play Games ids; every other platform, the editor included, gets the second
  /// set.
  /// </summary>
  private static string[] achievement_ids {
    get { return Application.platform == RuntimePlatform.Android ? achievement_ids_android : achievement_ids_ios; }
  }

  private static string[] leaderboard_ids {
    get { return Application.platform == RuntimePlatform.Android ? leaderboard_ids_android : leaderboard_ids_ios; }
  }

  ///<summary>
  /// Reports when an achievement has been earned.
  /// It isn't necessary to check beforehand if it was earned as this functionality is handled.
  /// AchievementTypes help identify which achievement was earned.
  ///</summary>
  public void ReportAchievementUnlocked(AchievementTypes achType) {
    // Returns silently when signed out, so nothing is kept to report later.
    if (!Social.localUser.authenticated) return;

    string id = achievement_ids[(int)achType];

    // When achievements have not loaded yet, the check is skipped and progress is reported anyway.
    if (this.loadedAchievements != null) {
      for(int a = 0; a < this.loadedAchievements.Length; a++) {
        if (this.loadedAchievements[a].id == id && this.loadedAchievements[a].percentCompleted >= 100.0) {
          // Already unlocked this one.
          return;
        }
      }
    }

#pragma warning disable 0618
    Social.ReportProgress(id, 100.0, (bool success) => {
      Debug.Log("Achievement reported. id=" + id + ", success=" + success);
    });
#pragma warning restore 0618
  }

  public void ReportLeaderboardScore(BigInteger val, LeaderboardTypes category) {
    if (!Social.localUser.authenticated) {
      Debug.Log("ReportLeaderboardScore failed - Social platform is not initialized or player could not be authenticated.");
      return;
    }

    long score = BigInteger.ToInt64(val);
    Social.ReportScore(score, leaderboard_ids[(int)category], (bool success) => {
      Debug.Log("Reported to leaderboard. type=" + category + ", value=" + val + ", success=" + success);
    });
  }

  public void SignOutGPG() {
    (Social.Active as PlayGamesPlatform).SignOut();
    // Clearing the saved flag stops Start from signing in automatically next session.
    SaveDataMgr.Inst.PlayerState.SignedInToSocial = false;
  }

  void Awake() {
    // Inst is static, so a second manager in any loaded scene throws here instead of replacing the
    // first.
    if (Inst != null) throw new UnityException("Duplicate SocialPlatformMgr in scene!");
    Inst = this;

    // Activating before any Social call makes Social.Active and Social.localUser refer to Play
    // Games.
    PlayGamesPlatform.Activate();

    this.SignInButton.onClick.AddListener(() => {
      this.authenticate();
    });

    this.LeaderboardButton.onClick.AddListener(() => {
      Social.ShowLeaderboardUI();
    });

    this.AchievementsButton.onClick.AddListener(() => {
      Social.ShowAchievementsUI();
    });
  }

  System.Collections.IEnumerator Start() {
    while(SaveDataMgr.Inst == null || SaveDataMgr.Inst.PlayerState == null) yield return null;

    if (SaveDataMgr.Inst.PlayerState.SignedInToSocial) {
      this.authenticate();
    }
  }

  void Update() {
    var signInShown = this.SignInButton.gameObject.activeSelf;
    var signedOut = !Social.localUser.authenticated;
    // Buttons are only toggled when the sign-in button's visibility disagrees with the auth state;
    // for example, after sign-in succeeds it is hidden and the other three are shown.
    if (signInShown != signedOut) {
      this.SignInButton.gameObject.SetActive(signedOut);
      this.LeaderboardButton.gameObject.SetActive(!signedOut);
      this.AchievementsButton.gameObject.SetActive(!signedOut);
      this.GPGSignOutButton.gameObject.SetActive(!signedOut);
    }
  }

  void authenticate() {
    if (!Social.localUser.authenticated) {
      Social.localUser.Authenticate((bool success) => {
        Debug.Log("Sign in was... " + (success ? "successful" : "unsuccessful"));

        if (success == true) {
          this.onSignInSuccess();
        }
      });
    } else {
      Debug.Log("User is already signed in.");
    }

    Debug.Log("Platform is " + Social.Active);
  }

  void onSignInSuccess() {
    SaveDataMgr.Inst.PlayerState.SignedInToSocial = true;

    Debug.Log("Loading achievements...");

    Social.LoadAchievements((IAchievement[] ach) => {
      if (ach.Length < 1) {
        Debug.LogError("No achievements found.");
      } else {
        Debug.Log("Loaded ach=" + PrintLists.Print(ach));
      }

      // Stored even when empty, so the unlock check then finds no match.
      this.loadedAchievements = ach;
    });

#pragma warning disable 0618
    Social.LoadAchievementDescriptions((IAchievementDescription[] ach) => {
      if (ach.Length < 1) {
        Debug.LogError("No achievement data found.");
      }
      if ((this.loadedAchievementDescs = ach) != null) {
        Debug.Log("Loaded ach=" + PrintLists.Print(this.loadedAchievementDescs));
      }
    });
#pragma warning restore 0618
  }
}
