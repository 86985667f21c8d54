/*
 * Runs startup work when the runtime loads: crash reporting is set up and achievement sign-in is
 * tried, with either outcome only logged. A separate permission check asks the platform about
 * persistent activity and, if any permission is refused, shows a dialog whose confirm action
 * requests the permissions again and waits for the reply.
 */
using BattleServer.Shared.UnityWrap;
using Sollevik;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace App {
  class RuntimeInitializer {
    const string SmartBeatAppKey = "YOUR_SMARTBEAT_APP_KEY";
    const string PerformanceId = "YOUR_CRASH_REPORTING_PROJECT_ID";

    /// <summary>
    /// The attribute makes Unity call this static method by itself at load, so no code calls it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Initialize() {
      DebugWrap.LogInfo("Runtime Initializing ...");
      UnityEngine.CrashLog.CrashReporting.Init(PerformanceId, "1.13.5(0)", string.Empty);
      Service.AchievementService.Authorize(() => {
        DebugWrap.LogInfo("実績サービスのログインに成功しました");
      }, () => {
        DebugWrap.LogInfo("実績サービスのログインに失敗しました");
      });
        Debug.Log("Initialize Admanager");
    }

    static void CheckRequiredPermissions() {
      Debug.LogError("CheckRequiredPermissions 1#");
      var pf = Sollevik.Service.GetService<IPlatform>();
      pf.Init();

      var required = new Permission[] { Permission.PERSISTENT_ACTIVITY };
      pf.hasPermission(required, ps => {
        if (!ps.All(p => p.result)) {
          App.Util.CoroutineWrapper.BeginCoroutine(
            SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog(
              "ゲームに必要な権限が許可されていません",
              "OK",
              () => RequestSpecifiedPermissions(required),
              true,
              false
            )
          );
        }
      });
      
    }

    static IEnumerator RequestSpecifiedPermissions(Permission[] permissions) {
      Debug.LogError("RequestSpecifiedPermissions 1#");
      var pf = Sollevik.Service.GetService<IPlatform>();
      var processing = true;
      // The request result is ignored; the flag only lets the coroutine wait until the callback
      // fires.
      pf.requestPermission(permissions, result => processing = false);
      yield return new WaitWhile(() => processing);
    }
  }
}
