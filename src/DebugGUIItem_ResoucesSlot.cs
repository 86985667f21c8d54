/*
 * Edits the skill-motion slot cache size. The text field changes only a local copy; either save
 * button destroys the existing SkillMotion slot and then writes the count to
 * SkillSlotCheck.CacheCount.
 */
using UnityEngine;
using App.View.Skill;


public class DebugGUIItem_ResoucesSlot : DebugGUIItem
{
	int skillMotionCacheCount = SkillSlotCheck.CacheCount;

	/// <summary>
	/// Raises the GUI event.
	/// </summary>
	public override void GUIMain()
	{
		GUI.color = Color.yellow;
		GUILayout.BeginArea(area);

		SetSkillMotionDebug();

		GUILayout.EndArea();

	}

	void SetSkillMotionDebug()
	{
		GUILayout.Label("■SkillMotion情報Debug", GUILayout.Width(150), GUILayout.Height(25));

		GUILayout.BeginHorizontal();
		GUILayout.Label("SkillMotionSlot MaxCount:", GUILayout.Width(150), GUILayout.Height(50));
		int parsedCount;
		// Text that does not parse, including an empty field, leaves the value unchanged, so the
		// old number shows again on the next frame; input is capped at 15 characters.
		if (int.TryParse(GUILayout.TextField (skillMotionCacheCount.ToString(), 15, GUILayout.Width(150)), out parsedCount)) {
			skillMotionCacheCount = parsedCount;
		}
		GUILayout.EndHorizontal();

		if (GUILayout.Button("SkillMotion設定保存", GUILayout.Width(450), GUILayout.Height(50))) {
						SySingleton<SyResourcesSlot>.Instance.SkillMotion.Destroy();
			SkillSlotCheck.CacheCount = skillMotionCacheCount;
		}
		GUILayout.Space(5);
		if (GUILayout.Button("テスト設定保存", GUILayout.Width(450), GUILayout.Height(50))) {
			SySingleton<SyResourcesSlot>.Instance.SkillMotion.Destroy();
			skillMotionCacheCount = 55;
			SkillSlotCheck.CacheCount = skillMotionCacheCount;
		}
	}
}
