/*
 * Keeps the game's master data (monsters, skills, items, stages, runes and more) in typed arrays
 * and dictionaries on one service instance, and maps each server access path to the coroutine that
 * fills the matching properties. When the type loads, the static constructor scans the public
 * methods and records each one tagged with UrlPathAttribute under its path, then publishes those
 * paths as AllUrlPath. A caller turns a path into a runnable coroutine with GetMethodFromPath.
 * Each request coroutine waits on FetchMaster, which reads the asset of the given type from
 * MasterAssetService and hands it to a callback that copies its arrays into the properties. Every
 * property has a private setter, so these callbacks are the only writers, and a property stays
 * null until its request has run.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Model.MasterAssets;
using App.Model.Master;
using App.Util;

namespace App.Service
{
	using Rune = App.Model.Master.Rune;
	/// <summary>
	/// マスタ情報を取得するサービスクラスです。
	/// </summary>
	/// <item>
	/// リクエストされるアクセスパスと、実行すrメソッドの形式は以下の通りです。
	/// <code>
	/// [UrlPath("/request/url")]		書くアクセスパスに実行するリクエストメソッドを関連づけます。
	/// RequestSomeMaster()				IEnumerator型のメソッドです。
	/// </code>
	/// </item>
	public class MasterService : ServiceBase
	{
		/// <summary>
		/// オフファイルパスと、取得メソッドの対応を記録する静的定数です。
		/// </summary>
		protected static Dictionary<string, string> urlPathToMethod = new Dictionary<string, string>();

		/// <summary>
		/// 静的初期化で、urlPathToMethodを初期化します。
		/// </summary>
		static MasterService()
		{
			// すべてのメソッドを走査します。
			var type = typeof(MasterService);
			// GetMethods() with no binding flags returns only public methods, so a request method
			// must be public to be registered; a non-public method carrying UrlPath is not picked
			// up.
			var methods = type.GetMethods();

			// The loop also visits property accessors such as get_monsters and the class's other
			// public methods; they carry no UrlPath and fall through the check below.
			foreach (var method in methods) {
				// 全ての, アトリビュートを取得します。
				var attrs = Attribute.GetCustomAttributes(method, typeof(UrlPathAttribute));

				// A method without the attribute gets no entry, so GetMethodFromPath can never
				// return it.
				if (attrs == null || attrs.Length == 0 || !Array.Exists(attrs, a => a is UrlPathAttribute)) {
					// アトリビュートは存在しません。
					continue;
				}

				// If a method carried more than one UrlPath attribute, only the first one found
				// here would be registered.
				var attr = Array.Find(attrs, a => a is UrlPathAttribute) as UrlPathAttribute;

				// Dictionary.Add throws on a repeated path; inside a static constructor that
				// surfaces as a TypeInitializationException, and MasterService then cannot be used
				// at all, so every path must be unique across the class.
				urlPathToMethod.Add(attr.path, method.Name);
			}

			// Taken once, after every method has been scanned, so the set of paths is fixed for
			// the life of the process; a caller can iterate it and pass each entry to
			// GetMethodFromPath to load every master.
			AllUrlPath = urlPathToMethod.Keys.ToArray();
		}

		/// <summary>
		/// アーティファクトのマスターを取得します。
		/// </summary>
		/// <value>The artifacts.</value>
		public Artifact[] artifacts { get; private set; }

		/// <summary>
		/// アーティファクトシリーズのマスターを取得します。
		/// </summary>
		/// <value>The artifact series.</value>
		public ArtifactSeries[] artifactSeries { get; private set; }

		/// <summary>
		/// アーティファクトのレベルのマスターを取得します。
		/// </summary>
		/// <value>The artifact level.</value>
		public ArtifactLevel[] artifactLevels { get; private set; }

		/// <summary>
		/// アーティファクトのレア度のマスターを取得します。
		/// </summary>
		/// <value>The artifact rarity.</value>
		public ArtifactRarity[] artifactRarities { get; private set; }

		/// <summary>
		/// アーティファクトの着色染料のマスターを取得します。
		/// </summary>
		/// <value>The artifact colorants.</value>
		public ArtifactColorants[] artifactColorants { get; private set; }

		/// <summary>
		/// アーティファクトの魔法力のマスターを取得します。
		/// </summary>
		/// <value>The artifact anima.</value>
		public ArtifactAnima[] artifactAnima { get; private set; }

		/// <summary>
		/// モンスター情報を取得します。
		/// </summary>
		/// <value>The monsters.</value>
		public MonsterBase[] monsters { get; private set; }

		/// <summary>
		/// モンスターのレベル情報を取得します。
		/// </summary>
		/// <value>The monster level.</value>
		public MonsterLevel[] monsterLevels { get; private set; }

		/// <summary>
		/// NPC情報を取得します。
		/// </summary>
		/// <value>The npc.</value>
		public NpcBase[] npcs { get; private set; }

		/// <summary>
		/// NPCのレベル情報を取得します。
		/// </summary>
		/// <value>The npc level.</value>
		public NpcLevel[] npcLevels { get; private set; }

		/// <summary>
		/// スキルを取得します。
		/// </summary>
		/// <value>スキル.</value>
		public Skill[] skills { get; private set; }

		/// <summary>
		/// スキルリストタイプを取得します。
		/// </summary>
		/// <value>スキルツリーの種類.</value>
		public SkillTreeType[] skillTreeTypes { get; private set; }

		/// <summary>
		/// スキルツリーを取得する。
		/// </summary>
		/// <value>The skill tree.</value>
		public SkillTree[] skillTrees { get; private set; }

		/// <summary>
		/// アバター(髪、服)のマスター情報を取得する。
		/// </summary>
		/// <value>The avatar parts.</value>
		public AvatarParts[] avatarParts { get; private set; }

		/// <summary>
		/// アバターカラーのマスター情報を取得する。
		/// </summary>
		/// <value>The avatar colors.</value>
		public AvatarColor[] avatarColors { get; private set; }

		/// <summary>
		/// アバターNPCのマスター情報を取得する。
		/// </summary>
		/// <value>The avatar npcs.</value>
		public AvatarNpc[] avatarNpcs { get; private set; }

		/// <summary>
		/// アバターセットのマスター情報を取得する。
		/// </summary>
		/// <value>The avatar sets.</value>
		public AvatarSet[] avatarSets { get; private set; }

		/// <summary>
		/// アイテムのマスター情報を取得する。
		/// </summary>
		/// <value>The items.</value>
		public Item[] items { get; private set; }

		/// <summary>
		/// チェスト（配布）のマスター情報を取得します。
		/// </summary>
		/// <value>The present.</value>
		public Chest[] chests { get; private set; }

		/// <summary>
		/// アイテム配布セットを取得
		/// </summary>
		public ItemBundle[] itemBundles { get; private set; }

		/// <summary>
		/// ステージの一覧情報を取得します。
		/// </summary>
		/// <value>The stages.</value>
		public Stage[] stages { get; private set; }

		/// <summary>
		/// エリアの一覧情報を取得します。
		/// </summary>
		/// <value>The areas.</value>
		public Area[] areas { get; private set; }

		/// <summary>
		/// ワールドの一覧情報を取得します。
		/// </summary>
		/// <value>The worlds.</value>
		public World[] worlds { get; private set; }

		/// <summary>
		/// ジョブのマスター情報を取得します。
		/// </summary>
		/// <value>The jobs.</value>
		public Job[] jobs { get; private set; }

		/// <summary>
		/// ジョブのレベル情報を取得します。
		/// </summary>
		/// <value>The job levels.</value>
		public JobLevel[] jobLevels { get; private set; }

		/// <summary>
		/// 背景画像のマスター情報を取得します。
		/// </summary>
		/// <value>The landscapes.</value>
		public Landscape[] landscapes { get; private set; }

		/// <summary>
		/// クライアントコンフィグマスタ
		/// </summary>
		/// <value>The config.</value>
		public ClientConfig config { get; private set; }

		/// <summary>
		/// ルーンのマスター情報を取得します。
		/// </summary>
		public Rune[] runes { get; private set; }

		/// <summary>
		/// Tipsのマスター情報を取得します。
		/// </summary>
		public Tips[] tips { get; private set; }

		/// <summary>
		/// マイハウス拡張コスト
		/// </summary>
		public ExpansionCost[] expansionCosts { get; private set; }

		/// <summary>
		/// 探検ミッションのマスター
		/// </summary>
		public ExploreMissionMaster[] missionExplore { get; private set; }

		/// <summary>
		/// ルーンの装備パーツ別属性
		/// </summary>
		public StringInt32ArrayDictionary runeEquipment { get; private set; }

		/// <summary>
		/// ルーンの潜在ステータス
		/// </summary>
		public IDictionary<string, RunePotentialStatusList> runePotential { get; private set; }

		/// <summary>
		/// ルーンの強化素材
		/// </summary>
		public IDictionary<string, RuneMaterialStatusList> runeMaterial { get; private set; }

		/// <summary>
		/// 週替わりクエスト
		/// </summary>
		public WeeklyQuest[] weekly { get; private set; }

		/// <summary>
		/// チュートリアル
		/// </summary>
		public Tutorial[] tutorials { get; private set; }


		/// <summary>
		/// キャラクターモーションマスター
		/// </summary>
		public Pose[] poses { get; private set; }


		/// <summary>
		/// サーバにリクエスト可能なアクセスパスです。
		/// </summary>
		/// <value>All URL path.</value>
		public static string[] AllUrlPath { get; protected set; }

		/// <summary>
		/// アクセスパスから、リクエストメソッドを取得します。
		/// </summary>
		/// <returns>The method from path.</returns>
		/// <param name="path">アクセスパスを取得します。</param>
		public Func<IEnumerator> GetMethodFromPath(string path)
		{
			// An unknown path gives null instead of an exception, so a caller must check the
			// result before invoking it.
			if (!urlPathToMethod.ContainsKey(path)) {
				// 見つかりませんでした。
				return null;
			}

			// Only the method name is stored, not a MethodInfo, so the method is looked up again
			// by name on every call.
			var methodName = urlPathToMethod[path];

			// CreateDelegate(Type, object, string) binds the named instance method to this object,
			// and its signature must fit Func<IEnumerator>, as every parameterless IEnumerator
			// request method below does. Each call builds a new delegate, and invoking it returns
			// a fresh iterator that has not run any step yet.
			return Delegate.CreateDelegate(typeof(Func<IEnumerator>), this, methodName) as Func<IEnumerator>;
		}

		/// <summary>
		/// APIリクエストを実行するコルーチンを作成します。
		/// </summary>
		/// <returns>The master.</returns>
		/// <param name="url">URL.</param>
		/// <param name="action">Action.</param>
		public IEnumerator FetchMasterCoroutine<AssetMaster, HttpMaster>(string url, Action<AssetMaster> action)
			where AssetMaster : MasterAssetBase
			where HttpMaster : class
		{
			// The callbacks below read members of master right away, so they depend on Get
			// returning an asset of the requested type.
			var master = MasterAssetService.Get<AssetMaster>();

			// 取得結果のActionを実行します。
			action.Invoke(master);

			// The callback has already run, so the coroutine finishes in the same step that
			// delivered the data, with no extra frame of waiting.
			yield break;
		}

		/// <summary>
		/// Starts FetchMasterCoroutine through CoroutineWrapper and returns its YieldInstruction,
		/// so a request coroutine can yield on it and resume only after the callback has copied the
		/// asset into the properties.
		/// </summary>
		public YieldInstruction FetchMaster<AssetMaster, HttpMaster>(string url, Action<AssetMaster> action)
			where AssetMaster : MasterAssetBase
			where HttpMaster : class
		{
			return CoroutineWrapper.BeginCoroutine(
				FetchMasterCoroutine<AssetMaster, HttpMaster>(url, action)
			);
		}

		#region Request_Coroutine

		/// <summary>
		/// GetMethodFromPath looks up this attribute path; the string passed to FetchMaster on the
		/// next lines is a separate argument.
		/// </summary>
		[UrlPath("/master/monster")]
		public IEnumerator RequestMonsterMaster()
		{
			// The anonymous delegate runs inside FetchMasterCoroutine and writes monsters on this
			// instance; the yield here returns only after that write.
			yield return FetchMaster<MonsterAsset, MonsterJson>("/master/monster", delegate(MonsterAsset master) {
				monsters = master.monsters;
			});
		}

		[UrlPath("/master/monsterlevel")]
		public IEnumerator RequestMonsterLevelMaster()
		{
			// The asset's field is named levels, and it is stored as monsterLevels.
			yield return FetchMaster<MonsterLevelAsset, MonsterLevelJson>("/master/monsterlevel", delegate(MonsterLevelAsset master) {
				monsterLevels = master.levels;
			});
		}

		[UrlPath("/master/npc")]
		public IEnumerator RequestNpcMaster()
		{
			yield return FetchMaster<NpcAsset, NpcJson>("/master/npc", delegate(NpcAsset master) {
				npcs = master.npcs;
			});
		}

		[UrlPath("/master/npclevel")]
		public IEnumerator RequestNpcLevelMaster()
		{
			// Same pattern as the monster levels: the asset's levels field is stored as npcLevels.
			yield return FetchMaster<NpcLevelAsset, NpcLevelJson>("/master/npclevel", delegate(NpcLevelAsset master) {
				npcLevels = master.levels;
			});
		}

		[UrlPath("/master/skill")]
		public IEnumerator RequestSkillMaster() {
			// One skill asset fills three properties in one callback, so skills, skillTreeTypes
			// and skillTrees are always replaced together and none of them can be loaded alone.
			yield return FetchMaster<SkillAsset, SkillJson>("/master/skill", delegate(SkillAsset master) {
				skills = master.skills;
				skillTreeTypes = master.skillTreeTypes;
				skillTrees = master.skillTrees;
			});
		}

		[UrlPath("/master/avatar")]
		public IEnumerator RequestAvatarMaster()
		{
			// The asset's snake_case arrays land in four camelCase properties; hair and clothing
			// parts, colors, NPC avatars and sets are all swapped in by this single request.
			yield return FetchMaster<AvatarAsset, AvatarJson>("/master/avatar", delegate(AvatarAsset master) {
				avatarParts = master.avatar_parts;
				avatarColors = master.avatar_colors;
				avatarNpcs = master.avatar_npcs;
				avatarSets = master.avatar_sets;
			});
		}

		[UrlPath("/master/job")]
		public IEnumerator RequestJobMaster()
		{
			// jobs and jobLevels come from the same asset, so the job level table is only
			// available once this path has run.
			yield return FetchMaster<JobAsset, JobJson>("/master/job", delegate(JobAsset master) {
				jobs = master.jobs;
				jobLevels = master.job_levels;
			});
		}

		[UrlPath("/master/expansioncost")]
		public IEnumerator RequestExpansionCostMaster() {
			yield return FetchMaster<ExpansionCostAsset, ExpansionCostJson>("/master/expansioncost", delegate(ExpansionCostAsset master) {
				expansionCosts = master.costs;
			});
		}


		[UrlPath("/master/mission")]
		public IEnumerator RequestMissionExplore()
		{
			// Only the explore array of the mission asset is kept, under the property
			// missionExplore.
			yield return FetchMaster<MissionAsset, MissionJson>("/master/mission", delegate(MissionAsset master) {
				missionExplore = master.explore;
			});
		}


		[UrlPath("/master/item")]
		public IEnumerator RequestItemMaster()
		{
			// item_bundles and items come from one asset and are both set before the outer
			// coroutine resumes.
			yield return FetchMaster<ItemAsset, ItemJson>("/master/item", delegate(ItemAsset master) {
				itemBundles = master.item_bundles;
				items = master.items;
			});
		}

		[UrlPath("/master/chest")]
		public IEnumerator RequestChestMaster()
		{
			// Chests are stored from their own asset, apart from items and item bundles.
			yield return FetchMaster<ChestAsset, ChestJson>("/master/chest", delegate(ChestAsset master) {
				chests = master.chests;
			});
		}

		[UrlPath("/master/stage")]
		public IEnumerator RequestStageMaster()
		{
			yield return FetchMaster<StageAsset, StageJson>("/master/stage", delegate(StageAsset master) {
				stages = master.stages;
			});
		}

		[UrlPath("/master/area")]
		public IEnumerator RequestAreaMaster()
		{
			yield return FetchMaster<AreaAsset, AreaJson>("/master/area", delegate(AreaAsset master) {
				areas = master.areas;
			});
		}

		[UrlPath("/master/artifact")]
		public IEnumerator RequestArtifactMaster()
		{
			// The artifact asset fills six properties at once (artifacts, series, levels,
			// rarities, colorants and anima); each stays null until this path has run.
			yield return FetchMaster<ArtifactAsset, ArtifactJson>("/master/artifact", delegate(ArtifactAsset master) {
				artifacts = master.artifacts;
				artifactSeries = master.artifact_series;
				artifactLevels = master.artifact_levels;
				artifactRarities = master.artifact_rarities;
				artifactColorants = master.artifact_colorants;
				artifactAnima = master.artifact_anima;
			});
		}

		[UrlPath("/master/world")]
		public IEnumerator RequestWorldMaster()
		{
			yield return FetchMaster<WorldAsset, WorldJson>("/master/world", delegate(WorldAsset master) {
				worlds = master.worlds;
			});
		}

		[UrlPath("/master/landscape")]
		public IEnumerator RequestLandscapeMaster()
		{
			yield return FetchMaster<LandScapeAsset, LandScapeJson>("/master/landscape", delegate(LandScapeAsset master) {
				landscapes = master.landscapes;
			});
		}

		[UrlPath("/master/config")]
		public IEnumerator RequestConfig()
		{
			// Unlike the other masters, config is a single ClientConfig object and not an array.
			yield return FetchMaster<ClientConfigAsset, ClientConfigJson>("/master/config", delegate(ClientConfigAsset master) {
				config = master.config;
			});
		}

		[UrlPath("/master/rune")]
		public IEnumerator RequestRuneMaster()
		{
			// Along with the runes array, three lookup tables come from the same asset:
			// rune_equipment as a StringInt32ArrayDictionary, and rune_potential and rune_material
			// as string-keyed dictionaries.
			yield return FetchMaster<RuneAsset, RuneJson>("/master/rune", delegate(RuneAsset master) {
				runes = master.runes;
				runeEquipment = master.rune_equipment;
				runePotential = master.rune_potential;
				runeMaterial = master.rune_material;
			});
		}

		[UrlPath("/master/tips")]
		public IEnumerator RequestTipsMaster()
		{
			yield return FetchMaster<TipsAsset, TipsJson>("/master/tips", delegate(TipsAsset master) {
				tips = master.tips;
			});
		}

		[UrlPath("/master/weeklyarea")]
		public IEnumerator RequestWeeklyQuestMaster()
		{
			// The path is /master/weeklyarea and the asset field is weekly_areas, but the property
			// holding them is named weekly.
			yield return FetchMaster<WeeklyQuestAsset, WeeklyQuestJson>("/master/weeklyarea", delegate(WeeklyQuestAsset master) {
				weekly = master.weekly_areas;
			});
		}

		#endregion

		/// <summary>
		/// This method lies outside the Request_Coroutine region but is still registered, because
		/// registration depends only on the attribute and public visibility.
		/// </summary>
		[UrlPath("/master/tutorial")]
		public IEnumerator RequestTutorialMaster()
		{
			yield return FetchMaster<TutorialAsset, TutorialJson>("/master/tutorial", delegate(TutorialAsset master) {
				tutorials = master.tutorials;
			});
		}


		[UrlPath("/master/pose")]
		public IEnumerator RequestPoseMaster()
		{
			// The callback is split over several lines but follows the same shape: the asset's
			// poses array replaces the poses property.
			yield return FetchMaster<PoseAsset, PoseJson>("/master/pose",
				delegate(PoseAsset master) {
					poses = master.poses;
				});
		}
	}
}
