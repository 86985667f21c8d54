/*
 * Client service for the artifact endpoints: most coroutines send form fields to one server path,
 * wait for the reply and, where needed, store its content in a public field. Callers start a
 * coroutine, let it finish, then read fields such as artifacts, evolveArtifactId or
 * convertruneIds, which hold only the latest result. evolveArtifactId is written by evolve,
 * transcend, synthesize and removal requests alike, so whichever finished last decides its value.
 * Fetching the list also refreshes push-notification tags from rarity counts.
 */
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using BattleServer.Shared.Util;
using JsonFx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Service {
  public class ArtifactService : ServiceBase {
    /// 装置一覧
    public App.Model.Artifact.Artifact[] artifacts = null;

    /// ルーン開放で得たルーンIds
    public int[] convertruneIds = null;
    /// 最新の装備ルーンId
    public int equipRuneId = 0;
    /// 装置ルーン（デバイルーン）の装着お試し結果
    public EquipRuneStatus equipStatus = EquipRuneStatus.success;
    /// 進化後のアーティファクトId
    public int evolveArtifactId = 0;
    /// 進化後のアーティファクトIds
    public int[] evolveArtifactIds = null;
    //以下,鍛錬ページの処理
    // 新鍛錬で生成するパッシブスキルId
    public int synthesizeSkillId = 0;
    // 新鍛錬で生成可能なパッシブスキルIds
    public int[] synthesizeSkillIds = null;
    /// 所持アーティファクトセット一覧
    public ArtifactSet[] artifactsets = null;
    /// How many artifacts may be equipped with stealth on (from the list reply).
    public int stealthEquipLimitNum = 0;

    /// <summary>
    /// Reply of the synthesize call; JsonName maps the snake_case key onto the C# field.
    /// </summary>
    class ResponseSynthesize {
      [JsonName(Name = "passive_skill_id")]
      public int passiveSkillId;
    }

    /// <summary>
    /// Reply of allsynthesizes, mapped the same way from its skill_ids key.
    /// </summary>
    class ResponseAllSynthesizes {
      [JsonName(Name = "skill_ids")]
      public int[] skillIds;
    }

    /// <summary>
    /// Reply of the bulk evolve call; field names match the JSON keys directly, so renaming them
    /// changes what gets filled.
    /// </summary>
    class ResponsePackageSynthesize {
      public int[] after_ids;
    }

    /// <summary>
    /// Reply of the list call, read by RequestList.
    /// </summary>
    class ResponseType {
      public App.Model.Artifact.Artifact[] artifacts;
      public int stealth_equip_limit_num;
    }
    class ResponseEvolveType {
      public int after_id;
    }
    /// <summary>
    /// Deserialized reply of equiprune: the rune id and a status read as an EquipRuneStatus value.
    /// </summary>
    class RequestEquipRuneType {
      public int rune_id;
      public EquipRuneStatus status;
    }
    /// <summary>
    /// Reply of convertrune; rune_id holds an array of the freed rune ids.
    /// </summary>
    class RequestConvertruneType {
      public int[] rune_id;
    }
    /// <summary>
    /// アーティファクトセット一覧
    /// </summary>
    class RequestArtifactSet {
      public ArtifactSet[] artifactsets;
    }
    /// <summary>
    ///	 装置ルーン（デバイルーン）の装着お試し結果
    /// </summary>
    public enum EquipRuneStatus {
      success = 0,	//成功
      fail = 1,         //失敗（素材アイテム不足）// 1 : 素材アイテム不足
      unexpected = 2    //失敗（装着不可）// 2 : 装着不可 ※ 強化中、強化後消滅、製作中
    }

    /// <summary>
    /// Fetches the owned artifacts and the stealth equip limit; useCache is passed as Execute's
    /// second argument, where every other request here passes true.
    /// </summary>
    public IEnumerator RequestList(bool useCache = true) {
      string url = "/artifact/list";
      var client = new HttpClient<ResponseType>(url);

      yield return client.Execute(null, useCache, true, null, true);
      yield return client.Deserialize();
      artifacts = client.GetResult().artifacts;
      stealthEquipLimitNum = client.GetResult().stealth_equip_limit_num;

      // Push tags are refreshed from the newly stored list, so they follow every completed list
      // fetch.
      SetPushTags();
    }

    /// <summary>
    /// 装備登録
    /// </summary>
    public IEnumerator RequestEquip(Dictionary<string, int> artifacts, Dictionary<string, int> dress, Dictionary<int, bool> stealth) {
      // All three dictionaries are JSON-encoded into separate form fields, with key formats left
      // to the caller.
      var client = new HttpClient<object>("/artifact/equip");

      // リクエスト
      var postData = new Dictionary<string, string>() {
        {"equips", BattleServer.Shared.Util.Util.JsonEncode(artifacts)},
        {"dress", BattleServer.Shared.Util.Util.JsonEncode(dress)},
        {"stealth", BattleServer.Shared.Util.Util.JsonEncode(stealth)}
      };
      yield return client.Execute(postData, true, true, null, true);
    }

    /// <summary>
    /// 装置強化
    /// </summary>
    public IEnumerator RequestEnhancement(int artifactId, int diff_level = 1) {
      // diff_level defaults to 1 and goes as text next to the artifact id; the reply is not read.
      var client = new HttpClient<object>("/artifact/enhance");

      // リクエスト
      var postData = new Dictionary<string, string>() {
        {"id", artifactId.ToString()},
        {"diff_level", diff_level.ToString()}
      };
      yield return client.Execute(postData, true, true, null, true);
    }

    /// <summary>
    /// 装置進化
    /// </summary>
    public IEnumerator RequestEvolve(int artifactId) {
      var client = new HttpClient<ResponseEvolveType>("/artifact/evolve");

      var postData = new Dictionary<string, string>() {
        {"id", artifactId.ToString()}
      };
      yield return client.Execute(postData, true, true, null, true);
      yield return client.Deserialize();

      // Stores the evolved artifact's id from after_id, overwriting whatever an earlier evolve or
      // synthesize left there.
      evolveArtifactId = client.GetResult().after_id;
    }

    /// <summary>
    /// 装置進化
    /// </summary>
    public IEnumerator RequestEvolveBySynthesize(int artifactId, int[] material_ids) {
      var client = new HttpClient<ResponseEvolveType>("/artifact/evolvebysynthesize");

      var postData = new Dictionary<string, string>();
      postData.Add("id", artifactId.ToString());
      // Material ids go as one JSON array in a single field.
      postData.Add("material_ids", BattleServer.Shared.Util.Util.JsonEncode(material_ids));

      yield return client.Execute(postData, true, true, null, true);
      yield return client.Deserialize();

      evolveArtifactId = client.GetResult().after_id;
    }

    /// <summary>
    /// 一括装置進化
    /// </summary>
    public IEnumerator RequestBulkEvolveBySynthesize(List<int> artifactIds) {
      // Unlike the single evolve, all ids go under one ids field as a JSON array.
      var postData = new Dictionary<string, string>();
      postData.Add("ids", BattleServer.Shared.Util.Util.JsonEncode(artifactIds));

      var client = new HttpClient<ResponsePackageSynthesize>("/artifact/bulkevolvebysynthesize");

      yield return client.Execute(postData, true, true, null, true);
      yield return client.Deserialize();

      // The bulk reply fills evolveArtifactIds and leaves evolveArtifactId untouched.
      evolveArtifactIds = client.GetResult().after_ids;
    }

    /// <summary>
    /// スキル継承
    /// </summary>
    public IEnumerator RequestTranscend(int artifactId, int material_id) {
      var client = new HttpClient<Dictionary<string, object>>("/artifact/transcend");
      var postData = new Dictionary<string, string>();
      postData.Add("id", artifactId.ToString());
      postData.Add("material_id", material_id.ToString());

      yield return client.Execute(postData, true, true, null, true);
      // The dictionary reply is deserialized but not read; evolveArtifactId is set to the input id
      // so callers find the artifact the same way as after an evolve.
      yield return client.Deserialize();

      // 装備Id
      evolveArtifactId = artifactId;
    }

    /// <summary>
    /// 売却
    /// </summary>
    public IEnumerator RequestSell(int artifactId) {
      // Wraps the single id in a list and returns the list overload's coroutine, so the request
      // body is the same JSON array either way.
      return RequestSell(new List<int> { artifactId });
    }

    /// <summary>
    /// 売却
    /// </summary>
    public IEnumerator RequestSell(List<int> artifactIds) {
      var postData = new Dictionary<string, string>();
      postData.Add("ids", BattleServer.Shared.Util.Util.JsonEncode(artifactIds));
      // VoidHttpClient is used here because no reply content is read.
      var client = new VoidHttpClient("/artifact/sell");

      yield return client.Execute(postData, true, true, null, true);
    }

    /// <summary>
    /// %新鍛錬
    /// 鍛錬スロットのパッシブスキル候補一覧を取得
    /// </summary>
    public IEnumerator RequestAllSynthesizes(int artifactMasterId, int artifactId = 0, int slotIndex = 0) {
      // artifactId and slotIndex default to 0 and are always sent, so af_id and slot_index arrive
      // as 0 when omitted.
      var postData = new Dictionary<string, string>() {
          {"id", artifactMasterId.ToString() },
          {"af_id", artifactId.ToString() },
          {"slot_index", slotIndex.ToString()}
      };
      var client = new HttpClient<ResponseAllSynthesizes>("/artifact/allsynthesizes");

      yield return client.Execute(postData, true, true, null, true);
      // Replaces synthesizeSkillIds with this reply's candidates.
      synthesizeSkillIds = client.GetResult().skillIds;
    }

    /// <summary>
    /// %新鍛錬
    /// パッシブスキルを鍛錬で生成
    /// </summary>
    public IEnumerator RequestSynthesize(int artifactId, int slotIndex, int materialId) {
      var postData = new Dictionary<string, string>() {
          {"id", artifactId.ToString() },
          {"slot_index", slotIndex.ToString() },
          {"material_id", materialId.ToString() }
      };
      var client = new HttpClient<ResponseSynthesize>("/artifact/synthesize");

      yield return client.Execute(postData, true, true, null, true);
      // Stores the generated skill id and records the artifact id in evolveArtifactId.
      synthesizeSkillId = client.GetResult().passiveSkillId;
      evolveArtifactId = artifactId;
    }

    /// <summary>
    /// %新鍛錬
    /// 鍛錬スロットに生成したパッシブスキルを設定
    /// </summary>
    public IEnumerator RequestSelectSynthesize(int artifactId, int slotIndex, int skillId) {
      // Chooses which generated skill fills the slot; nothing from the reply is read.
      var postData = new Dictionary<string, string>() {
          {"id", artifactId.ToString() },
          {"slot_index", slotIndex.ToString() },
          {"skill_id", skillId.ToString() }
      };
      var client = new HttpClient<ResponseSynthesize>("/artifact/selectsynthesize");

      yield return client.Execute(postData, true, true, null, true);
    }

    /// <summary>
    /// 鍛錬
    /// パッシブスキルを剥がす
    /// </summary>
    public IEnumerator RequestRemovesynthesis(int artifactId, int slotIndex) {
      var postData = new Dictionary<string, string>() {
          {"id", artifactId.ToString() },
          {"slot_index", slotIndex.ToString() }
      };
      var client = new VoidHttpClient("/artifact/removesynthesis");

      yield return client.Execute(postData, true, true, null, true);
      // Only the artifact id is recorded; there is no reply to read.
      evolveArtifactId = artifactId;
    }

    /// <summary>
    /// ルーンを装備する
    /// </summary>
    public IEnumerator RequestEquiprune(int artifactId, int slotIndex, int runeId) {
      var postData = new Dictionary<string, string>() {
          {"id", artifactId.ToString() },
          {"slot_index", slotIndex.ToString() },
          {"rune_id", runeId.ToString() }
      };
      var client = new HttpClient<RequestEquipRuneType>("/artifact/equiprune");
      yield return client.Execute(postData, true, true, null, true);
      yield return client.Deserialize();
      // Both fields are overwritten on each call, so read them before starting another equip.
      var result = client.GetResult();
      equipRuneId = result.rune_id;
      equipStatus = result.status;
    }

    /// <summary>
    /// ルーンを外す
    /// </summary>
    public IEnumerator RequestRemoverune(int artifactId, int slotIndex) {
      // No field changes here, so the cached artifacts array keeps the old slot contents until
      // RequestList runs again.
      var postData = new Dictionary<string, string>() {
          {"id", artifactId.ToString() },
          {"slot_index", slotIndex.ToString() }
      };
      var client = new VoidHttpClient("/artifact/removerune");

      yield return client.Execute(postData, true, true, null, true);
    }

    /// <summary>
    /// ルーンを開放する
    /// </summary>
    public IEnumerator RequestConvertrune(int artifactId) {
      // Same single-id wrapper as RequestSell.
      return RequestConvertrune(new List<int> { artifactId });
    }

    /// <summary>
    /// ルーンを開放する
    /// </summary>
    public IEnumerator RequestConvertrune(List<int> artifactIds) {
      var postData = new Dictionary<string, string>();
      postData.Add("ids", BattleServer.Shared.Util.Util.JsonEncode(artifactIds));
      var client = new HttpClient<RequestConvertruneType>("/artifact/convertrune");

      yield return client.Execute(postData, true, true, null, true);
      yield return client.Deserialize();

      // convertruneIds is replaced by the freed rune ids from this call.
      convertruneIds = client.GetResult().rune_id;
    }

    /// <summary>
    /// マナから論理所持数を拡張する
    /// </summary>
    public IEnumerator ExpandArtifactList(ConsumeType type) {
      const string url = "/artifact/expand";
      var client = new VoidHttpClient(url);
      // ToString on an enum sends the member name, not its number.
      var postData = new Dictionary<string, string>() {
          {"type", type.ToString()}
      };
      yield return client.Execute(postData, true, true, null, true);
    }

    /// <summary>
    /// 装備セットリスト
    /// </summary>
    public IEnumerator RequestSetList() {
      string url = "/artifact/setlist";
      var client = new HttpClient<RequestArtifactSet>(url);

      yield return client.Execute(null, true, true, null, true);
      yield return client.Deserialize();
      // Replaces artifactsets with the saved equipment sets.
      artifactsets = client.GetResult().artifactsets;
    }

    /// <summary>
    /// 装備セットの保存
    /// </summary>
    public IEnumerator RequestSaveSet(int id, Dictionary<string, int> artifacts, Dictionary<string, int> dress, Dictionary<int, bool> stealth, string name) {
      // Sends the same equips, dress and stealth encoding as RequestEquip, plus the set id and its
      // name as plain text.
      var client = new HttpClient<object>("/artifact/saveset");

      // リクエスト
      var postData = new Dictionary<string, string>() {
        { "id", id.ToString() },
        { "equips", BattleServer.Shared.Util.Util.JsonEncode(artifacts) },
        { "dress", BattleServer.Shared.Util.Util.JsonEncode(dress) },
        { "stealth", BattleServer.Shared.Util.Util.JsonEncode(stealth) },
        { "name", name }
      };
      yield return client.Execute(postData, true, true, null, true);
    }

    /// <summary>
    /// 装備のロック状態の変更
    /// </summary>
    public IEnumerator RequestLock(int artifactId, bool isLock) {
      // bool.ToString sends "True" or "False" with a capital letter.
      var postData = new Dictionary<string, string>() {
          {"id", artifactId.ToString() },
          {"lock", isLock.ToString() }
      };
      var client = new VoidHttpClient("/artifact/lock");

      yield return client.Execute(postData, true, true, null, true);
    }

    /// 現在の所持装備の情報からプッシュ通知用のタグを設定する
    public void SetPushTags() {
      // With no list loaded yet, no tags are sent.
      if (artifacts != null) {
        var rarity2Num = new Dictionary<int, int>();
        foreach (var artifact in artifacts) {
          var master = artifact.Master;
          // Artifacts without master data are left out of the counts.
          if (master == null) {
            continue;
          }

          if (!rarity2Num.ContainsKey(master.rarity)) {
            rarity2Num[master.rarity] = 1;
          } else {
            rarity2Num[master.rarity] += 1;
          }
        }
        // Every rarity from 1 to 5 gets a tag, zero when none are owned; rarities outside that
        // range are counted but never sent. Example: rarities 3, 3, 5 give 0, 0, 2, 0, 1 for
        // rarities 1 to 5.
        for (var i = 1; i <= 5; i++) {
          var artifactNum = rarity2Num.ContainsKey(i) ? rarity2Num[i] : 0;
          App.Util.GrowthbeatManager.GetInstance().SetTagWithSubKey(App.Util.PushTag.ArtifactNum, i.ToString(), artifactNum.ToString());
        }
      }
    }
  }
}
