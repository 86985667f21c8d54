/*
 * Cycles one sprite through a list of mood ids. SetMood and RemoveMood edit the list and show or
 * hide the sprite. Every frame ShowMood moves on to the next id once speed seconds have passed,
 * wrapping to the start.
 */
using UnityEngine;
using System.Collections.Generic;
using App.View.Battle;
using BattleServer.Shared.Model;

public class MoodIconView : MonoBehaviour
{
    [SerializeField]
    UISprite spriteMood;

    /// <summary>
    /// Mood ids in insertion order; dataIndex points at the next one to show.
    /// </summary>
    List<int> datas = new List<int>();
    int dataIndex = 0;
    float saveTime = 0.0f;
    float speed = 1.0f;

    // Update is called once per frame
    void Update()
    {
        ShowMood();
    }

    public void Clear()
    {
        datas.Clear();
        spriteMood.gameObject.SetActive(false);
    }

    void ShowMood()
    {
        if (datas.Count == 0)
        {
            return;
        }

        if (Time.time - saveTime < speed)
        {
            return;
        }
        saveTime = Time.time;

        if (dataIndex >= datas.Count)
        {
            dataIndex = 0;
        }

        var mood = datas[dataIndex];
        ++dataIndex;

        spriteMood.spriteName = GetName(mood);
    }

    public void SetMood(PlayerStatusView.MoodIcon mood)
    {
        SetMood((int)mood);
    }

    public void SetMood(int mood)
    {
        var find = datas.Find((a) => { return a == mood; });
        // Find returns the matching id itself, or 0 when absent, so a positive result means the
        // mood is already listed.
        if (find > 0)
        {
            return;
        }

        datas.Add(mood);
        // Pointing at the new entry and zeroing saveTime makes the ShowMood call below show it at
        // once, instead of after the interval.
        dataIndex = datas.Count - 1;
        saveTime = 0.0f;
        ShowMood();

        if (spriteMood.gameObject.activeSelf == false)
        {
            spriteMood.gameObject.SetActive(true);
        }
    }

    public void RemoveMood(PlayerStatusView.MoodIcon mood)
    {
        RemoveMood((int)mood);
    }

    public void RemoveMood(int mood)
    {
        if (datas.Count == 0)
        {
            return;
        }

        var find = datas.Find((a) => { return a == mood; });
        // Zero means the id was not found.
        if (find == 0)
        {
            return;
        }

        datas.Remove(find);
        // If the removed mood was on screen, the next one shows at once; e.g. with [3, 5] showing
        // 5, removing it wraps dataIndex to 0 and shows 3.
        if (spriteMood.spriteName == GetName(mood))
        {
            saveTime = 0.0f;
            ShowMood();
        }

        if (datas.Count == 0)
        {
            spriteMood.gameObject.SetActive(false);
        }
    }

    string GetName(int mood)
    {
        // Pads to two digits: 7 gives "icon_mood_07", while 123 stays "icon_mood_123".
        return "icon_mood_" + mood.ToString("00");
    }
}
