/*
 * Wraps the platform social API for achievement sign-in and reporting, keeping the sign-in outcome
 * in one static flag that the report and load methods check first. Authorize activates the Play
 * Games platform, authenticates and, on success, logs the loaded achievements. Reports mark
 * achievements at 100 percent, and ReportProgressWithOutCompleted first loads the completed ones
 * so only the rest are sent. Before a successful sign-in, reports and loads are silently dropped.
 */
using System;

namespace App.Service { 
    using UnityEngine;
    using UnityEngine.SocialPlatforms;
    using System.Linq;
    using BattleServer.Shared.UnityWrap;
    using BattleServer.Shared.Util;

    static class AchievementService {
        /// <summary>
        /// Gets whether the user has logged in.
        /// </summary>
        public static bool IsAuthorized { get; private set; }

        /// <summary>
        /// Logs the user in and loads achievements.
        /// </summary>
        public static void Authorize(Action onSuccess = null, Action onFailed = null) {
            // Repeat calls after success return here without invoking either callback.
            if (IsAuthorized){
                return;
            }
            GooglePlayGames.PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(suc => {
                if (suc) {
                    // The flag is set before onSuccess runs, so reports made inside that callback
                    // are already accepted.
                    IsAuthorized = true;
                    if(onSuccess != null) {
                        onSuccess();
                    }
                    Social.LoadAchievements(achievements => {
                        if (achievements.Length > 0) {
                            DebugWrap.Log("Got " + achievements.Length + " achievement instances");
                            string myAchievements = "My achievements:\n";
                            foreach (IAchievement achievement in achievements) {
                                myAchievements += "\t" +
                                achievement.id + " " +
                                achievement.percentCompleted + " " +
                                achievement.completed + " " +
                                achievement.lastReportedDate + "\n";
                            }
                            DebugWrap.Log(myAchievements);
                        }
                        else {
                            DebugWrap.LogWarning("No achievements returned");
                        }
                    });
                }
                else {
                    if (onFailed != null) {
                        onFailed();
                    }
                }
            });
        }

        public static void ReportProgress(params string[] reportIds) {
            // This check comes before the null check, so a null array only throws once signed in.
            if (!IsAuthorized) {
                return;
            }

            if (reportIds == null) {
                throw new ArgumentNullException("missionがnullです");
            }

            foreach (string reportId in reportIds.Where(r => !string.IsNullOrEmpty(r))){
                // Each id is reported at 100 percent, that is, as fully achieved.
                UnityEngine.SocialPlatforms.GKAchievementReporter.ReportAchievement(reportId, 100.0f, true);
            }
        }

        /// <summary>
        /// 完了していない実績のみ報酬を更新する
        /// </summary>
        /// <param name="reportIds">Report identifiers.</param>
        public static void ReportProgressWithOutCompleted(params string[] reportIds) {
            if (reportIds == null || !reportIds.Any()) {
                return;
            }
            LoadCompleteAchievements(achievements => {
                var achieves = achievements.Select(a => a.id).ToArray();
                // Example: ids "a" and "b" with "a" already completed leave only "b" to report.
                var outCompletes = reportIds.Where(r => !achieves.Contains(r)).ToArray();
                ReportProgress(outCompletes);
            });
        }

        public static void LoadCompleteAchievements(Action<System.Collections.Generic.IEnumerable<IAchievement>> completeAchievementsAction) {
            // When not signed in the callback is never called, so the caller gets no result at
            // all.
            if (!IsAuthorized) {
                return;
            }
            Social.LoadAchievements(achievements => {
                completeAchievementsAction(achievements.Where(a => a.completed));
            });
        }
    }
}
