/*
 * Sets up one gacha list entry: its title, a type-name label taken from an artifact master lookup,
 * a banner texture downloaded from a URL, a new badge and an optional recommended-job icon.
 * Clicking the entry stores its contents as the current contents of the GachaTopController passed
 * to InitializeContent. InitializeContent must therefore run before any click.
 */
using System.Collections;
using System.Collections.Generic;
using App.Model.Feature;
using App.Util;
using UnityEngine;


public class GachaPanelContentController : MonoBehaviour {
	[SerializeField] private UnityEngine.UI.RawImage image;
	[SerializeField] private UnityEngine.UI.Text title;
	[SerializeField] private Image_NGUI recommend;
	[SerializeField] private GameObject newBadge;
	[SerializeField] private GachaContents contents = null;
	[SerializeField] private GachaContentTypeNameInitializer typeName;

	private GachaTopController gachaTop;
	
	/// <summary>
	/// Maps recommended job ids to icon sprite names. Ids not listed here hide the recommend icon.
	/// </summary>
	private Dictionary<int, string> jobRecommendIconDictionary
		= new Dictionary<int, string>
		{
			{ 2, "icon_gacha_job_001" },
			{ 3, "icon_gacha_job_002" },
			{ 4, "icon_gacha_job_003" },
			{ 6, "icon_gacha_job_004" },
			{ 14,"icon_gacha_job_005" },
		};


	public GachaContents GachaContents {
		get { return contents; }
	}
	
	/// <summary>
	/// initialize content with gachaInfo.
	/// ガチャ情報をもとにコンテンツを初期化する.
	/// </summary>
	/// <param name="gachaTop">gacha top.</param>
	/// <param name="content">GachaContents.</param>
	/// <param name="title">Title.</param>
	/// <param name="url">URL.</param>
	/// <param name="isNew">if set to <c>true</c> [is new].</param>
	/// <param name="recommendId">Recommend job id.</param>
	public void InitializeContent(GachaTopController gachaTop, GachaContents content, string title, string url, bool isNew, int recommendId = -1) {
		this.gachaTop = gachaTop;
		contents = content;
		this.title.text = title;

		// Any content that is not WeaponGachaContents is treated as ArmorGachaContents. Both paths
		// look up the artifact by its temp id and pass the localized type name to typeName, which
		// picks a label by length.
		if ( content as WeaponGachaContents != null ) {
			var weaponContent = content as WeaponGachaContents;
			var artifact = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(weaponContent.GetTempArtifactId());
			typeName.Initialize(Localization.Get(artifact.GetTypeLocalizeKey()));
		} else {
			var armorContent = content as ArmorGachaContents;
			var typeNameKey = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(armorContent.GetTempArtifactId()).GetTypeLocalizeKey();
			typeName.Initialize(Localization.Get(typeNameKey));
		}

		// The texture loads asynchronously, and the rest of the setup continues without waiting
		// for it.
		CoroutineWrapper.BeginCoroutine(LoadTexture(url), null);
		newBadge.SetActive(isNew);
		// The default of -1 means no recommendation.
		if (recommendId == -1 || !jobRecommendIconDictionary.ContainsKey(recommendId)) {
			recommend.gameObject.SetActive(false);
		} else {
			recommend.gameObject.SetActive(true);
			recommend.UpdateSprite(jobRecommendIconDictionary[recommendId]);
		}
	}

	private IEnumerator LoadTexture(string url) {
		// The image stays transparent until the download completes. It is then set to white so the
		// texture is drawn untinted.
		image.color = Color.clear;
		var www = new WWW(url);
		yield return www;

		image.texture = www.textureNonReadable;
		image.color = Color.white;
		www.Dispose();
	}

	public void OnClickContent() {
		// This relies on gachaTop having been stored by InitializeContent.
		gachaTop.CurrentContents = contents;
	}
}
