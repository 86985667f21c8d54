/*
 * A debug screen for building an avatar from master data. OnLoad fills the part and color id
 * lists, and OnGUI draws one selection grid for each attribute and a flip button. Any change
 * starts ApplyCoroutine, which maps the selected indexes to ids through those lists, writes them
 * into the shared avatar, and passes the avatar and the flip flag to the dispatcher before waiting
 * on NotifyAsync.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using App.Model;
using App.Model.Master;
using App.View.Common;
using BattleServer.Shared.Logic;
using App.Util;
using Avatar = App.Model.Avatar;

public class AvatarIconTest : App.Controller.ControllerBase
{
	[SerializeField] private AvatarIconView view = null;

	/// <summary>
	/// These starting values matter because OnLoad's first ChangeGender loads the part lists for
	/// gender 2.
	/// </summary>
	private Avatar avatar = new Avatar()
	{
		gender = 2,
		eye = 1,
		eye_color = 1,
		mouth = 1,
		skin_color = 1,
		hair = 1,
		hair_color = 1,
	};

	/// <summary>
	/// Toggled by the flip button and sent to the dispatcher on every Apply, together with the
	/// avatar.
	/// </summary>
	private bool flipped = false;

	/// <summary>
	/// Maps a gender grid index to a gender id, so index 0 gives 1 and index 1 gives 2.
	/// </summary>
	private int[] genderList = new [] { 1, 2 };

	/// <summary>
	/// The id lists stay empty, and their grids draw no choices, until ChangeGender fills them with
	/// master ids in cache order.
	/// </summary>
	private int[] eyeList = new int[0];

	private int[] eyeColorList = new int[0];

	private int[] mouthList = new int[0];

	private int[] skinColorList = new int[0];

	private int[] hairList = new int[0];

	private int[] hairColorList = new int[0];

	/// <summary>
	/// Each selected index points into the matching list above, not at an id.
	/// </summary>
	private int selectedGenderIndex = 0;

	private int selectedEyeIndex = 0;

	private int selectedEyeColorIndex = 0;

	private int selectedMouthIndex = 0;

	private int selectedHairIndex = 0;

	private int selectedSkinColorIndex = 0;

	private int selectedHairColorIndex = 0;

	public override IEnumerator OnLoad(App.Controller.ControllerRequest request)
	{
		this.ChangeGender();
		yield return 0;
	}

	/// <summary>
	/// All entries go in one row because list.Length is passed as the column count. onChange runs
	/// only when the user picks a new cell, since OnGUI calls this on every GUI event.
	/// </summary>
	private int SelectionGrid(string text, ref int selectedIndex, int[] list, Action onChange)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(text);
		int index = GUILayout.SelectionGrid(selectedIndex, list.Select(a => a.ToString()).ToArray(), list.Length);
		if (index != selectedIndex)
		{
			selectedIndex = index;
			onChange();
		}
		GUILayout.EndHorizontal();
		return index;
	}

	private void Apply()
	{
		CoroutineWrapper.BeginCoroutine(this.ApplyCoroutine());
	}

	/// <summary>
	/// Indexes map to ids through the lists reloaded for the chosen gender; a part index past the
	/// end of its reloaded list goes back to 0.
	/// </summary>
	private IEnumerator ApplyCoroutine()
	{
		// ChangeGender reads avatar.gender, so the gender has to be stored before the lists are
		// reloaded.
		avatar.gender = genderList[selectedGenderIndex];

		// Runs before the ids are copied so the lists are reloaded for the gender just chosen; the
		// selected indexes are kept unless they fall outside the reloaded part lists.
		this.ChangeGender();
		if (selectedEyeIndex >= eyeList.Length) selectedEyeIndex = 0;
		if (selectedMouthIndex >= mouthList.Length) selectedMouthIndex = 0;
		if (selectedHairIndex >= hairList.Length) selectedHairIndex = 0;

		avatar.eye = eyeList[selectedEyeIndex];
		avatar.eye_color = eyeColorList[selectedEyeColorIndex];
		avatar.mouth = mouthList[selectedMouthIndex];
		avatar.skin_color = skinColorList[selectedSkinColorIndex];
		avatar.hair = hairList[selectedHairIndex];
		avatar.hair_color = hairColorList[selectedHairColorIndex];

		// The avatar and the flag are stored under these keys before the notification, so
		// listeners see the new values.
		dispatcher.Set("avatar", avatar);
		dispatcher.Set("flipped", flipped);
		yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync());
	}

	/// <summary>
	/// Part lists are filtered by the current avatar.gender. The three color lists are loaded the
	/// same way whatever the gender.
	/// </summary>
	private void ChangeGender()
	{
		this.eyeList = ArrayMasterCacher<AvatarPartsCacher, AvatarParts>.Instance().GetList(AvatarParts.AvatarPart.eye, avatar.gender).Select(part => part.id).ToArray();
		this.mouthList = ArrayMasterCacher<AvatarPartsCacher, AvatarParts>.Instance().GetList(AvatarParts.AvatarPart.mouth, avatar.gender).Select(part => part.id).ToArray();
		this.hairList = ArrayMasterCacher<AvatarPartsCacher, AvatarParts>.Instance().GetList(AvatarParts.AvatarPart.hair, avatar.gender).Select(part => part.id).ToArray();

		this.eyeColorList = ArrayMasterCacher<AvatarColorCacher, AvatarColor>.Instance().GetList(AvatarColor.AvatarColorPart.eye).Select(part => part.id).ToArray();
		this.skinColorList = ArrayMasterCacher<AvatarColorCacher, AvatarColor>.Instance().GetList(AvatarColor.AvatarColorPart.skin).Select(part => part.id).ToArray();
		this.hairColorList = ArrayMasterCacher<AvatarColorCacher, AvatarColor>.Instance().GetList(AvatarColor.AvatarColorPart.hair).Select(part => part.id).ToArray();
	}

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(10, 100, 1000, 800));

		this.SelectionGrid("gender", ref selectedGenderIndex, this.genderList, Apply);
		this.SelectionGrid("eye", ref selectedEyeIndex, this.eyeList, Apply);
		this.SelectionGrid("eye color", ref selectedEyeColorIndex, this.eyeColorList, Apply);
		this.SelectionGrid("mouth", ref selectedMouthIndex, this.mouthList, Apply);
		this.SelectionGrid("skin color", ref selectedSkinColorIndex, this.skinColorList, Apply);
		this.SelectionGrid("hair", ref selectedHairIndex, this.hairList, Apply);
		this.SelectionGrid("hair color", ref selectedHairColorIndex, this.hairColorList, Apply);

		if (GUILayout.Button("flip"))
		{
			// The toggle is sent at once through Apply, which also copies the current part
			// selections again.
			flipped = !flipped;
			Apply();
		}

		GUILayout.EndArea();
	}
}
