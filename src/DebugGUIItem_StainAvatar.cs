/*
 * Debug screen for picking an artifact equipped on any avatar in the scene and editing its color
 * strings by hand. GUIMain switches on selectedArtifact: while it is null it offers a search
 * button and, once FindAvatars has filled avatars, a column per avatar listing its equipped
 * artifacts. Picking an artifact stores it, and from the next frame the edit dialog is drawn
 * instead. The dialog writes each text field straight into the artifact's color array, and its
 * completion button clears the selection to return to the list. A separate update button per
 * avatar sends that avatar the Combine message.
 */
using System.Collections.Generic;
using UnityEngine;
using App.View.Common;
using App.Model;
using App.Model.Artifact;
using Avatar = App.View.Common.Avatar;

public class DebugGUIItem_StainAvatar : DebugGUIItem
{
	/// <summary>
	/// Snapshot from the last search; null until the search button is pressed and not refreshed on
	/// its own, so avatars created later appear only after another search.
	/// </summary>
	private Avatar[] avatars;

	/// <summary>
	/// Artifact being edited; any non-null value makes GUIMain draw the edit dialog instead of the
	/// list.
	/// </summary>
	private Artifact selectedArtifact;

	private Vector2[] position = new Vector2[8];

	public override void GUIMain()
	{
		GUI.Box(new Rect(Vector2.zero, SafeScreen.vector2), string.Empty);
		GUILayout.BeginVertical();
		GUILayout.TextArea("アバター染色", new GUILayoutOption[2]
		{
			GUILayout.Width(200f),
			GUILayout.Height(88f)
		});
		if (this.selectedArtifact == null)
		{
			if (GUILayout.Button("アバター検索", new GUILayoutOption[2]
			{
				GUILayout.Width(200f),
				GUILayout.Height(100f)
			}))
			{
				this.FindAvatars();
			}
			else if (this.avatars != null)
			{
				this.ShowStainContent();
			}
		}
		else
		{
			this.ShowStainDialog();
		}
		GUILayout.EndVertical();
	}

	private void FindAvatars()
	{
		this.avatars = Object.FindObjectsOfType<Avatar>();
	}

	private void ShowStainContent()
	{
		// A fixed 1000x600 area centred on the safe screen, with one vertical column per avatar
		// laid side by side.
		GUILayout.BeginArea(new Rect(SafeScreen.width / 2 - 500, SafeScreen.height / 2 - 300, 1000f, 600f));
		GUILayout.BeginHorizontal();
		int index = 0;
		foreach (Avatar av in this.avatars)
		{
			GUILayout.BeginVertical();
			this.ShowEquipArtifacts(av, index);
			GUILayout.EndVertical();
			index++;
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	private void ShowEquipArtifacts(Avatar avatar, int i)
	{
		GUILayout.Button(avatar.name);
		foreach (KeyValuePair<AvatarAbstract.ModelType, AvatarAbstract.EquipArtifact> item in avatar.EquipArtifacts)
		{
			// Empty slots are skipped so only equipped artifacts get buttons.
			if (item.Value.Model == null)
			{
				continue;
			}
			// The label is chosen by this avatar's gender.
			if (GUILayout.Button(item.Value.Model.Master.GetNameForGender(avatar.avatar.gender), new GUILayoutOption[1]
			{
				GUILayout.Height(44f)
			}))
			{
				this.InitializeArtifactToStain(item.Value.Model);
			}
		}
		if (GUILayout.Button("更新", new GUILayoutOption[1]
		{
			GUILayout.Height(88f)
		}))
		{
			// SendMessage looks up a method named Combine by name on the components of the
			// avatar's GameObject.
			avatar.SendMessage("Combine");
		}
	}

	private void InitializeArtifactToStain(Artifact artifact)
	{
		this.selectedArtifact = artifact;
	}

	private void ShowStainDialog()
	{
		GUI.Box(new Rect(SafeScreen.width / 2 - 300, SafeScreen.height / 2 - 200, 600f, 400f), string.Empty);
		GUILayout.BeginArea(new Rect(SafeScreen.width / 2 - 300, SafeScreen.height / 2 - 200, 600f, 400f));
		GUILayout.BeginVertical();
		GUILayout.Label(this.selectedArtifact.Master.GetNameForGender(this.selectedArtifact.GetGender()));
		// One row per color slot, the count coming from the master's color_num, so color must hold
		// at least that many entries.
		for (int i = 0; i < this.selectedArtifact.Master.color_num; i++)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label($"部位]{i}] : {this.selectedArtifact.color[i]}", new GUILayoutOption[2]
			{
				GUILayout.Height(88f),
				GUILayout.Width(200f)
			});
			// TextField returns the edited text every frame, so assigning it back writes each
			// keystroke directly into the artifact with no validation or undo.
			this.selectedArtifact.color[i] = GUILayout.TextField(this.selectedArtifact.color[i], new GUILayoutOption[2]
			{
				GUILayout.Height(88f),
				GUILayout.Width(100f)
			});
			GUILayout.EndHorizontal();
		}
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("完了", new GUILayoutOption[2]
		{
			GUILayout.Height(88f),
			GUILayout.Width(100f)
		}))
		{
			// Clearing the selection returns GUIMain to the list next frame; edits already written
			// stay in the artifact.
			this.selectedArtifact = null;
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}
