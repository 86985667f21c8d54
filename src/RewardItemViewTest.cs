/*
 * Plays a reward item view's animations from buttons after starting the tween engine and the
 * audio.
 */
using UnityEngine;
using Sy.Util;
using App.Util;
using App.View.Quest;

public class RewardItemViewTest : MonoBehaviour {
	[SerializeField]
	private RewardItemView view;

	void Awake()
	{
		// Runs in Awake so the tween engine is ready before Start or any button plays an
		// animation.
		Holoville.HOTween.HOTween.Init(true, true, true);
	}

    void Start()
    {
        // The audio system is created before the sound-effect and music resources are requested.
        SyAudio.Create();
        SySingleton<SyResourcesSlot>.Instance.SystemSe.Request("InBuild/Audio/SystemSE", false);
        SySingleton<SyResourcesSlot>.Instance.Music.Request("InBuild/Audio/BGM", false);
    }

    void OnGUI()
    {
        if (GUILayout.Button("Reset"))
        {
            this.view.ResetAnimation();
        }
        if (GUILayout.Button("chest"))
        {
            CoroutineWrapper.BeginCoroutine(view.PlayChestAnimation());
        }
        if (GUILayout.Button("Play"))
        {
            CoroutineWrapper.BeginCoroutine(view.PlayAnimation());
        }
    }
}
