using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Controller.Quest
{
    /// <summary>
    /// The room's chat log shown in the lobby and in battle. The log text lives on the room
    /// (Room.TalkLog), so it survives the panel change from lobby to battle; this view only shows
    /// the last lines of it.
    /// </summary>
    public class TextLogController : MonoBehaviour
    {
        [SerializeField]
        private UILabel logLabel;
        [SerializeField]
        private UIWidget logRoot;
        [SerializeField]
        private int maxLines = 20;

        private readonly List<string> lines = new List<string>();

        public void Initialize(string log)
        {
            lines.Clear();
            if (!string.IsNullOrEmpty(log))
            {
                lines.AddRange(log.Split('\n'));
            }
            Render();
        }

        /// <summary>
        /// Appends "nickname: message", drops the oldest lines past maxLines and returns the whole
        /// log, for the caller to keep on the room.
        /// </summary>
        public string AddLog(string message, string nickname)
        {
            lines.Add(string.Format("{0}: {1}", nickname, message));
            while (lines.Count > maxLines)
            {
                lines.RemoveAt(0);
            }
            Render();
            return string.Join("\n", lines.ToArray());
        }

        /// <summary>
        /// Fades the log out over duration seconds, then hides it.
        /// </summary>
        public void HideTextLog(float duration)
        {
            if (!gameObject.activeInHierarchy)
                return;
            StartCoroutine(FadeOut(duration));
        }

        private IEnumerator FadeOut(float duration)
        {
            float start = logRoot.alpha;
            float time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                logRoot.alpha = Mathf.Lerp(start, 0f, time / duration);
                yield return null;
            }
            logRoot.alpha = 0f;
            logRoot.gameObject.SetActive(false);
        }

        private void Render()
        {
            logLabel.text = string.Join("\n", lines.ToArray());
        }
    }
}
