/*
 * Shows the skill tree of the job picked in a combo box as one icon per tree node, and lets the
 * player open a learn confirm dialog or a reset dialog. OnLoad fills the combo box, fetches the
 * learned skills into the shared skills list, then runs OnChangeJob, which empties the icon cache
 * and starts one InitIcon coroutine per node. InitIcon works out each node's state through
 * CanEnable and writes node id and state into the button argument that OnClickIcon parses. After a
 * learn, OnSkillLearn refetches skills, redraws the icons and plays a line and unlock animation
 * before GotoBattleCommand. Most methods look the job up again from the combo box value, so that
 * value must always be a job id string.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BattleServer.Shared.Logic;
using Sy.Util;
using App.Service;
using App.Util;

namespace App.Controller
{
	public class SkillLearnDialog : DialogController
	{
		/// <summary>
		/// Spacing in local units between neighbouring icons; InitIcon multiplies master row and
		/// col by it.
		/// </summary>
		const float iconDistance = 125.0f;

		SkillService skillService = new SkillService();
		/// <summary>
		/// Skills from the last RequestSkillList call; a node counts as learned when its tree's
		/// skill_id is in here. OnLoad appends without clearing, OnSkillLearn replaces the list and
		/// ResetSkillTree clears and refills it.
		/// </summary>
		List<Model.Master.Skill> skills = new List<Model.Master.Skill>();
		
		[SerializeField]
		App.View.ComboBox comboBox;
		[SerializeField]
		UISprite resetItemIcon;
		
		public App.View.Common.TextView job;
		public App.View.Common.TextView sp;

		public GameObject skillIcon;
		public GameObject skillPanel;
		public SkillLearnConfirmDialog confirmDialog;

		public App.View.Common.XffectLoaderOnNgui xffectLoader;
		/// <summary>
		/// Looked up on every access from the reset item icon's parents, so that icon must sit
		/// under a ButtonBase.
		/// </summary>
		App.View.Common.Button.ButtonBase resetButton
		{
			get{ return resetItemIcon.GetComponentInParent<App.View.Common.Button.ButtonBase>() ; }
		}

		/// <summary>
		/// The three callbacks come from the load request and may be null, so each is checked
		/// before it is called.
		/// </summary>
		System.Action onSkillLearn;
		System.Action onSkillCheck;
		System.Action onSkillReset;

		/// <summary>
		/// Icon objects keyed by node id, so that repeated InitIcon runs reuse one object per node;
		/// OnChangeJob clears it when it rebuilds the panel.
		/// </summary>
		Dictionary<int, GameObject> cachedSkillIconObjects = new Dictionary<int, GameObject>();

		/// <summary>
		/// Lets GotoBattleCommand prompt at most once per load; OnLoad sets it back to false.
		/// </summary>
		bool isCheckedActive = false;
		/// <summary>
		/// Set by ResetComplete and consumed by the next ResetSkillTree, which only then clears the
		/// read flags and calls onSkillReset.
		/// </summary>
		bool isResetRequested = false;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			comboBox.Clear();
			foreach(var job in Global.UserService.OwnUser.status.jobs)
			{
				// Item keys are job_id strings, which every later Int32.Parse(comboBox.value)
				// depends on.
				comboBox.AddItem(job.job_id.ToString(), string.Format(Localization.Get("skill_learn_job_sp"), job.Master.shortName, job.skill_point));
			}
			comboBox.Init();
			comboBox.value = Global.UserService.OwnUser.job_id.ToString();
			// The event is wired only after value is set, and OnChangeJob runs explicitly below
			// once skills are loaded.
			comboBox.changeEvent = OnChangeJob;
			
			var itemMasters = MasterCacher<ItemCacher, Model.Master.Item>.Instance().FindFromType(Model.Master.Item.Type.sp_reset);
			// The first sp_reset item master supplies the reset button's icon.
			var itemMaster = itemMasters[0];
			resetItemIcon.atlas = itemMaster.GetAtlas();
			resetItemIcon.spriteName = itemMaster.GetResourceFileName();

			// 値の受け渡し
			onSkillLearn = request.Get<System.Action>("OnSkillLearn");
			onSkillCheck = request.Get<System.Action>("OnSkillCheck");
			onSkillReset = request.Get<System.Action>("OnSkillReset");
			
			// The skill list must be loaded before OnChangeJob, because InitIcon reads skills to
			// decide learned and unlearned nodes.
			yield return CoroutineWrapper.BeginCoroutine(skillService.RequestSkillList(true), this);
			skills.AddRange(skillService.activeSkills);
			skills.AddRange(skillService.passiveSkills);	
		
			yield return CoroutineWrapper.BeginCoroutine(OnChangeJob(), this);

			//ロビーでメッセージを表示
			if(Global.SceneManager.CurrentPanelIs<Quest.QuestLobbyPanelController>())
			{
				var lobbyPanel = Global.SceneManager.GetCurrentPanel() as Quest.QuestLobbyPanelController;
				lobbyPanel.PublishInstantMessage( string.Format(Localization.Get("OpenSkillWindowMarkyMessage"), Global.UserService.OwnUser.nickname) );
			}
			isCheckedActive = false;
		}
		
		IEnumerator OnChangeJob()
		{
			// The job entry whose id matches the selected combo box value.
			var job = Array.Find(Global.UserService.OwnUser.status.jobs, (a)=>a.job_id == Int32.Parse(comboBox.value));
			var skillTreeTypes = ArrayMasterCacher<SkillTreeTypeCacher, Model.Master.SkillTreeType>.Instance().FindList(job.Master.skillTreeTypeId);
			cachedSkillIconObjects.Clear();
			UnityUtil.ClearChild(skillPanel);
			foreach (var skillTreeType in skillTreeTypes)
			{
				CoroutineWrapper.BeginCoroutine(InitIcon(skillTreeType), this);
			}
			// Scrolls back to the start so a newly chosen job's tree is not shown at the old
			// offset.
			skillPanel.GetComponent<UIDragScrollView>().scrollView.ResetPosition();
			
			// Counts nodes whose skill is learned. With only the root learned the count is 1 and
			// reset stays off; root plus one more gives 2 and enables it.
			var hasSkill = skillTreeTypes.FindAll((skillTreeType)=>
			{
				var tree = ArrayMasterCacher<SkillTreeCacher, Model.Master.SkillTree>.Instance().Find(skillTreeType.node_id, job.job_id);
				if (tree == null) return false;
				
				return skills.Exists((a)=> a.id == tree.skill_id);
			}).Count > 1;	// 初期アクティブはカウントしない
			
			// Starts InitIcon again over the same nodes after a fresh fetch; GetSkillIcon hands
			// back the cached objects, so no icons are duplicated.
			yield return CoroutineWrapper.BeginCoroutine(ResetSkillTree(), this);
			resetButton.buttonEnabledStatus = hasSkill;
		}
		
		IEnumerator InitIcon(Model.Master.SkillTreeType skillTreeType)
		{
			var tree = ArrayMasterCacher<SkillTreeCacher, Model.Master.SkillTree>.Instance().Find(skillTreeType.node_id, Int32.Parse(comboBox.value));
			// Nodes with no tree entry for this job get no icon.
			if(tree == null) yield break;

			var job = Array.Find(Global.UserService.OwnUser.status.jobs, (a)=>a.job_id == Int32.Parse(comboBox.value));
			var icon = GetSkillIcon(skillTreeType.node_id).GetComponent<App.View.Skill.SkillIconView>();
			icon.gameObject.SetActive(true);
			
			// Drops a pulse tween left from an earlier run, so the pulse is added again below only
			// if the node is still learnable.
			var tweenCheck = icon.GetComponent<TweenColor>();
			if(tweenCheck != null)
			{
				UnityEngine.Object.Destroy(tweenCheck);
			}
			
			// アイコン画像取得
			var iconSprite = icon.GetComponent<UISprite>();
			iconSprite.atlas = tree.Skill.GetAtlas();
			iconSprite.spriteName = tree.Skill.icon;
			
			// アイコン位置設定
			icon.transform.localPosition = new Vector3((skillTreeType.row - 1) * iconDistance, skillTreeType.col * iconDistance, 0f);

			var iconText = icon.GetComponentInChildren<App.View.Common.TextView>();
			iconText.text = string.Empty;
			
			bool hasSkill = skills.Exists((a)=> a.id == tree.skill_id);
			// Starts as done and drops to restrict below when the skill is not learned.
			Model.Master.SkillTree.Enable enable = Model.Master.SkillTree.Enable.done;

			icon.Init(); // 状態初期化

			// 未習得
			if (!hasSkill)
			{
				iconSprite.color = Color.gray;
				iconText.text = "SP " + tree.point;
				iconText.SetTextColor(View.Common.TextViewSetting.FontColor.DarkGray);
				enable = Model.Master.SkillTree.Enable.restrict;
			}
			// 習得済み
			else
			{
				icon.back.SetActive(true);
				iconSprite.color = Color.white;
			}

			// 初期スキルランプ設定_all
			if (skillTreeType.parent_node_id.Length == 0) // スキルツリーで一番根元の位置
			{
				enable = CanEnable(iconText, true, enable, tree.point, tree);
			}
			
			// ranp情報取得
			foreach (var id in skillTreeType.parent_node_id)
			{
				var parentTreeType = ArrayMasterCacher<SkillTreeTypeCacher, Model.Master.SkillTreeType>.Instance().Find(id, skillTreeType.id);
				var parentTree = ArrayMasterCacher<SkillTreeCacher, Model.Master.SkillTree>.Instance().Find(id, job.job_id);
				var hasParent =  parentTree != null && skills.Exists((a)=> a.id == parentTree.skill_id);
				
				// ranp情報設定_all
				enable = CanEnable(iconText, hasParent, enable, tree.point, tree);

				// A learned parent gets the filled line, otherwise the base line; the line turns
				// white only when both ends are learned.
				var line = hasParent 
					? icon.GetLine() // 親スキル習得済み
						: icon.GetLineBase(); // 親スキル未習得
				if(hasSkill && hasParent)
				{
					icon.SetLineColor(Color.white, line);
				}
				
				// 打てる数字によって角度を設定
				int col = parentTreeType.col - skillTreeType.col;
				line.transform.localEulerAngles = new Vector3(0.0f, 0.0f, col * -45);
			}
			
			// ボタン押下時に送る引数情報補正
			var button = icon.GetComponent<UIButtonAnimation>();
			// Argument such as "12,can"; OnClickIcon splits it on the comma and parses the enum
			// name back.
			button.argument = tree.node_id + "," + enable.ToString();
			
			// OnEnable 後の色情報を取得
			yield return 0;
			
			// All three button states get the sprite's current colour, so hover and press do not
			// change the tint.
			button.defaultColor = iconSprite.color;
			button.hover = iconSprite.color;
			button.pressed = iconSprite.color;
			
			// 習得可能
			if (enable == Model.Master.SkillTree.Enable.can || enable == Model.Master.SkillTree.Enable.read)
			{
				
				// Learnable nodes pulse between white and gray once a second until the next
				// InitIcon removes the tween.
				var tween = icon.gameObject.AddComponent<TweenColor>();
				tween.enabled = true;
				tween.duration = 1f;
				tween.from = Color.white;
				tween.to = Color.gray;
				tween.style = UITweener.Style.PingPong;
			}
			
			//バッジ表示
			var badge = icon.transform.FindChild("Badge").gameObject;
			// The badge marks only can, meaning learnable but not yet opened; OnClickIcon hides it
			// once the node is opened.
			badge.SetActive(enable == Model.Master.SkillTree.Enable.can);
		}

		/// <summary>
		/// Returns the node's state for one parent. When the parent is not learned, enable comes
		/// back unchanged. When it is learned, done becomes read or can, depending on the stored
		/// read flag. Restrict compares SP with cost: 3 SP against a cost of 5 gives -2, which
		/// stays restrict with light red text, while 5 against 5 gives 0, which becomes read or can
		/// with white text.
		/// </summary>
		Model.Master.SkillTree.Enable CanEnable(View.Common.TextView iconText, bool hasParent, Model.Master.SkillTree.Enable enable, int point, Model.Master.SkillTree skillTree)
		{
			var job = Array.Find(Global.UserService.OwnUser.status.jobs, (a)=>a.job_id == Int32.Parse(comboBox.value));
			if(hasParent)
			{				
				if(enable == Model.Master.SkillTree.Enable.restrict)
				{
					// 使用回数の差でランプ状態を設定
					var cool = job.skill_point - point;
					iconText.SetTextColor(cool < 0 // 擬似的に状態値を色で表す
						? View.Common.TextViewSetting.FontColor.LightRed
						: View.Common.TextViewSetting.FontColor.White);
					enable = cool < 0 // 擬似的に状態値を色で表す
						? Model.Master.SkillTree.Enable.restrict
						: SySkill.GetIsRead(skillTree.job_id, skillTree.node_id) 
							? Model.Master.SkillTree.Enable.read
							: Model.Master.SkillTree.Enable.can;
				}
				else if (enable == Model.Master.SkillTree.Enable.done)
				{
					// スキル習得済みを反映
					enable = SySkill.GetIsRead(skillTree.job_id, skillTree.node_id)
						? Model.Master.SkillTree.Enable.read
						: Model.Master.SkillTree.Enable.can;
				}
			}
			
			return enable;
		}
		
		GameObject GetSkillIcon(int nodeId)
		{
			if (cachedSkillIconObjects.ContainsKey(nodeId))
			{
				return cachedSkillIconObjects[nodeId];
			}
			// The clone is parented to the panel and named by node id; OnClickIcon finds it by
			// that name and OnSkillLearn parses the name back.
			var go = Instantiate(skillIcon) as GameObject;
			go.transform.parent = skillPanel.transform;
			go.transform.localScale = Vector3.one;
			go.name = nodeId.ToString();
			cachedSkillIconObjects.Add(nodeId, go);
			return go;
		}

		public void OnClickIcon(string arg)
		{
			var job = Array.Find(Global.UserService.OwnUser.status.jobs, (a)=>a.job_id == Int32.Parse(comboBox.value));
			
			SyAudio.PlaySystemSE("sys_shorttap");
			confirmDialog.onSkillLearn = OnSkillLearn;
			string[] splittedArg = arg.Split(',');
			
			int node_id = 0;
			// An argument whose first part is not a number is ignored.
			bool success = Int32.TryParse(splittedArg[0], out node_id);
			
			if (!success)
			{
				return;
			}
			Model.Master.SkillTree.Enable enable = (Model.Master.SkillTree.Enable)Enum.Parse(typeof(Model.Master.SkillTree.Enable), splittedArg[1]);
			// The first tap on a learnable node marks it read, hides its badge and reports the
			// check to the caller.
			if (enable == Model.Master.SkillTree.Enable.can)
			{
				SySkill.SetIsRead(job.job_id, node_id, true);
				var icon = skillPanel.transform.FindChild(node_id.ToString()).gameObject;
				var badge = icon.transform.FindChild("Badge").gameObject;
				badge.SetActive(false);
				if (onSkillCheck != null)
				{
					onSkillCheck();
				}
			}
			
			var tree = ArrayMasterCacher<SkillTreeCacher, Model.Master.SkillTree>.Instance().Find(node_id, job.job_id);
			var request = ControllerRequest.Create(new object[]
			{
				"tree", tree,
				"enable", enable,
				"jobId", Int32.Parse(comboBox.value),
			});
			
			// Opens the confirm dialog with the tree, the state and the job; its onSkillLearn was
			// pointed back at OnSkillLearn above.
			Global.SceneManager.LoadDialog(confirmDialog, request, true);
		}
		
		public IEnumerator OnSkillLearn(Model.Master.SkillTree tree)
		{
			// Close button and screen touch stay off during the learn sequence; touch comes back
			// in either branch below, the close button in UnlockAnimationOver.
			closeDialogButton.buttonEnabled = false;
			App.View.Common.CameraMask.touchEnabled = false;

			var job = Array.Find(Global.UserService.OwnUser.status.jobs, (a)=>a.job_id == Int32.Parse(comboBox.value));
			var treeType = ArrayMasterCacher<SkillTreeTypeCacher, Model.Master.SkillTreeType>.Instance().Find(tree.node_id, job.Master.skillTreeTypeId);
			
			// Refreshes the combo box label with the job's current skill points.
			comboBox.UpdateItem(comboBox.value, new View.Common.ComboBoxItem(comboBox.value, string.Format(Localization.Get("skill_learn_job_sp"), job.Master.shortName, job.skill_point)));
			
			skills = new List<Model.Master.Skill>();
			yield return CoroutineWrapper.BeginCoroutine(skillService.RequestSkillList(true), this);
			skills.AddRange(skillService.activeSkills);
			skills.AddRange(skillService.passiveSkills);
			
			if (onSkillLearn != null)
			{
				onSkillLearn();
			}
			
			Transform icon = null;
			Transform parent = null;
			Model.Master.SkillTreeType parentTreeType = null;
			// Walks the visible icons with numeric names, picks the learned icon and the last of
			// its parents whose skill is learned, and redraws every icon.
			foreach (Transform child in skillPanel.transform)
			{
				if (child.gameObject.activeSelf == false)
				{
					continue;
				}
				var node_id = 0;
				if (!Int32.TryParse(child.name, out node_id))
				{
					continue;
				}
				var elemTreeType = ArrayMasterCacher<SkillTreeTypeCacher, Model.Master.SkillTreeType>.Instance().Find(node_id, job.Master.skillTreeTypeId);
				
				if (node_id == tree.node_id)
				{
					icon = child;
				}
				
				if (Array.IndexOf(treeType.parent_node_id, node_id) != -1)
				{
					var parentTree = ArrayMasterCacher<SkillTreeCacher, Model.Master.SkillTree>.Instance().Find(node_id, job.job_id);
					if (skills.Exists((a)=> a.id == parentTree.skill_id))
					{
						parent = child;
						parentTreeType = elemTreeType;
					}
				}
				
				CoroutineWrapper.BeginCoroutine(InitIcon(elemTreeType), this);
			}
			
			// Without a learned parent, for example at a root node, no line is drawn and the
			// unlock plays at once.
			if (parent == null)
			{
				UnlockAnimation(icon);
				App.View.Common.CameraMask.touchEnabled = true;
				GotoBattleCommand(tree);

				yield break;
			}
			
			/* ランプ接続演出 */
			Vector3 edge;
			int col;
			// The line is placed at y = col * -25, mirrored, rotated col * -45 degrees, and its
			// scale is tweened to -4 when straight or -6 when diagonal. A parent one column away
			// ends at y -25, rotation -45 and x scale -6.
			col = parentTreeType.col - treeType.col;

			var line = parent.GetComponent<App.View.Skill.SkillIconView>().GetLineAnime();
			line.transform.localPosition = new Vector3(24, col * -25); 	// ハードコーディングなので調整時はBattleCommandSlot_Animeを確認してください
			line.transform.localScale = new Vector3(-1, 1, 1);

			line.transform.Rotate(new Vector3(0, 0, col * -45));
			
			edge = new Vector3(col == 0 ? -4 : -6, 1);
			
			
			Holoville.HOTween.HOTween.To(line.transform,
			                             0.5f,
			                             new Holoville.HOTween.TweenParms()
			                             	.Prop("localScale", edge, false) 
			                             	.Ease(Holoville.HOTween.EaseType.EaseInOutQuart) 			            
			                             	.OnComplete(() =>
			{
				// Runs only after the line tween ends, so touch and the reset button come back
				// after the animation.
				UnlockAnimation(icon);
				App.View.Common.CameraMask.touchEnabled = true;
				resetButton.buttonEnabledStatus = true;
				GotoBattleCommand(tree);
			})
				);
		}
		
		public void GotoBattleCommand(Model.Master.SkillTree tree)
		{
			// Returns without prompting for the job with id 1, for passive skills, or after a
			// first prompt in this load.
			if(Global.UserService.OwnUser.job_id == 1) return; // 見習い
			var skill = MasterCacher<SkillCacher, Model.Master.Skill>.Instance().FindMasterFromID(tree.skill_id);
			if(skill.isTypeActive == false) return;	// パッシブは除外
			if(isCheckedActive) return; // 確認済みなら戻る
			isCheckedActive = true;	// 表示済みにしとく
			
			CoroutineWrapper.BeginCoroutine(
				ConfirmDialogManager.Instance.ShowDialog
				(
					string.Empty,
					"SkillToCommandConfirm",
					"ButtonToMove",
					"ButtonNoMove",
					() =>
					{
						// When a status summary dialog is open, the command dialog gets a callback
						// that reloads that summary after a command change.
						var commandRequest = new ControllerRequest();
						if(Global.SceneManager.DialogIsActive(Util.SceneManager.Prefabs.StatusSummaryDialog))
						{
							Action OnChangeCommand = ()=>
							{
								var dialog = Global.SceneManager.FindDialog(Util.SceneManager.Prefabs.StatusSummaryDialog) as Controller.Status.StatusSummaryDialogController;
								dialog.Reload(dialog.request, true);
								dialog.StatusChanged();
							};
							commandRequest.Set("OnChangeCommand", OnChangeCommand);
						}
						
						CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.BattleCommandDialog, commandRequest, true));
						Close();
						
						// The confirm callback must return an IEnumerator, so an empty one is
						// handed back.
						return new ArrayList().GetEnumerator();
					}
				), null
			);
		}
		
		public void OnClickSkillReset()
		{
			// Hands ResetComplete and the selected job id to the reset dialog, which calls it
			// after a successful reset.
			System.Action resetEvent = ResetComplete;
			var req = ControllerRequest.Create(new object[]
			{
				"resetEvent", resetEvent,
				"jobId", Int32.Parse(comboBox.value),
			});
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(
				SceneManager.Prefabs.SkillResetConfirmDialog
				, req
				, true),
			                                this);
		}
		
		
		public void ResetComplete()
		{
			// Raising the flag first makes the coroutine below treat this run as a real reset.
			isResetRequested = true;
			CoroutineWrapper.BeginCoroutine(ResetSkillTree(), this);
			resetButton.buttonEnabledStatus = false;
		}
		
		public IEnumerator ResetSkillTree()
		{
			// Takes and clears the flag before the first yield, so a later plain refresh is not
			// reported as a reset.
			var isReset = isResetRequested;
			isResetRequested = false;
			yield return CoroutineWrapper.BeginCoroutine(skillService.RequestSkillList(true), this);
			skills.Clear();
			skills.AddRange(skillService.activeSkills);
			skills.AddRange(skillService.passiveSkills);
			
			// After a reset every stored read flag is cleared, so learnable nodes show their badge
			// again.
			if (isReset) SySkill.ClearConfig();
			
			var job = Array.Find(Global.UserService.OwnUser.status.jobs, (a)=>a.job_id == Int32.Parse(comboBox.value));
			comboBox.UpdateItem(comboBox.value, new View.Common.ComboBoxItem(comboBox.value, string.Format(Localization.Get("skill_learn_job_sp"), job.Master.shortName, job.skill_point)));
			
			var skillTreeTypes = ArrayMasterCacher<SkillTreeTypeCacher, Model.Master.SkillTreeType>.Instance().FindList(job.Master.skillTreeTypeId);

			// Redraws all nodes on the cached icons without clearing the panel.
			foreach (var skillTreeType in skillTreeTypes)
			{
				CoroutineWrapper.BeginCoroutine(InitIcon(skillTreeType), this);
			}

			if (isReset && onSkillReset != null) onSkillReset();
		}
		
		/// <summary>
		/// Plays the unlock sound, a lighting pass on the Back child and a 0.4 second tint to
		/// white, loads the unlock effect on the icon and sets the button colours to white to
		/// match.
		/// </summary>
		void UnlockAnimation(Transform icon)
		{
			SyAudio.PlaySystemSE("sys_skill_learn");
			
			var iconSprite = icon.GetComponent<UISprite>();
			
			App.View.Common.Animation.Lighting.Play(icon.transform.FindChild("Back").GetComponent<App.View.Common.SpriteView>(), 
			                                        0.4f, 
			                                        false, 
			                                        false);
			
			Holoville.HOTween.HOTween.To(iconSprite, 
			                             0.4f, 
			                             new Holoville.HOTween.TweenParms()
			                             .Prop("color", Color.white, false));
			
			xffectLoader.xffectParent = icon.gameObject;
			xffectLoader.LoadEffect("ui_skill_unlock");

			var button = icon.GetComponent<UIButtonAnimation>();
			button.defaultColor = Color.white;
			button.hover = Color.white;
			button.pressed = Color.white;
			

			CoroutineWrapper.BeginCoroutine(UnlockAnimationOver(), this);
		}
		
		public IEnumerator UnlockAnimationOver()
		{
			// Resets the scroll view during the tutorial, then polls each frame until the effect
			// is gone or inactive before enabling the close button again.
			yield return new WaitForSeconds(0.2f);
			if (App.Util.TutorialManager.Instance.IsTutorialRunning)
			{
				skillPanel.GetComponentInParent<UIScrollView>().ResetPosition();
			}
			
			Xft.XffectComponent xffect;
			do
			{
				xffect = xffectLoader.GetXffectComponent();
				yield return 0;
			} while (xffect != null && xffect.gameObject.GetActive());
			
			closeDialogButton.buttonEnabled = true;
		}

		public override IEnumerator OnUnload()
		{
			// Icons are only deactivated here; the cache keeps them for reuse.
			foreach (Transform t in skillPanel.transform)
			{
				t.gameObject.SetActive(false);
			}
			yield break;
		}

		public void ForceCloseDialog()
		{
			Close(true);
		}
	}
}
