/*
 * Process-wide in-memory list of the user's artifacts, reached through a lazily created singleton.
 * Callers fill it with UpdateFromDatabaseMasters, which replaces everything, or
 * UpdateFromDatabaseMaster, which upserts one artifact by artifactId. Reads go through FindFromID,
 * GetAll or GetArtifacts, a filter by the master position.
 */
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Model;
using App.Model.Artifact;

namespace BattleServer.Shared.Logic
{
    /// <summary>
    /// マスタデータ
    /// </summary>
    public class UserArtifactCacher
    {

        /// <summary>
        /// インスタンス
        /// </summary>
        private static UserArtifactCacher mInstance;

        /// <summary>
        /// 装備したアビリティのリスト
        /// </summary>
        private List<Artifact> artifactList = new List<Artifact>();

        /// <summary>
        /// シングルトン
        /// </summary>
        /// <returns></returns>
        public static UserArtifactCacher Instance()
        {
            // The instance is created on the first call and the same one is returned afterwards.
            if (mInstance == null)
            {
                mInstance = new UserArtifactCacher();
            }
            return mInstance;
        }

        /// <summary>
        ///  IDで値を検索する。
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>発見できた時はその値</returns>
        public Artifact FindFromID(int id)
        {
            // List.Find returns the first artifact with this id, or null when none matches.
            return artifactList.Find( item => item.artifactId == id );
        }

        /// <summary>
        ///  マスタからダウンロードして更新したものを登録する
        /// </summary>
        /// <param name="model">更新するモデル</param>
        public Artifact UpdateFromDatabaseMaster(Artifact model)
        {
            // Upsert by artifactId: any existing entry is removed so the id appears once.
            Artifact artifact = FindFromID(model.artifactId);
            if( artifact != null)
            {
                artifactList.Remove(artifact);
            }
            // The new model always goes at the end, so a replaced artifact moves to the back of
            // the list.
            artifactList.Add(model);

            // Returns the same model instance that was stored.
            return model;
        }

        /// <summary>
        ///  マスタからダウンロードして更新したものを登録する
        /// </summary>
        /// <param name="models">更新するモデル</param>
        public void UpdateFromDatabaseMasters(Artifact[] models)
        {
            // Clears first, so the list ends up holding exactly the given models; if the array
            // repeats an id, the later entry replaces the earlier one.
            artifactList.Clear();
            foreach (Artifact a in models)
            {
                UpdateFromDatabaseMaster(a);
            }
        }

        /// <summary>
        /// 持ってるアビリティの取得
        /// </summary>
        /// <returns>持ってるアビリティ</returns>
        public List<Artifact> GetAll()
        {
            // Returns the live internal list, not a copy, so changes made by a caller change the
            // cache.
            return artifactList;
        }

        /// <summary>
        /// アビリティをポジションで取得
        /// </summary>
        /// <param name="position">ポジション</param>
        /// <returns>取得したアビリティリスト</returns>
        public Artifact[] GetArtifacts(App.Model.Master.Artifact.Position position)
        {
            // Skips artifacts with no Master, then keeps those whose Master, read as the master
            // Artifact type, has the requested position; returns a new array.
            return artifactList.FindAll( a => { return a.Master != null && (a.Master as App.Model.Master.Artifact).position == position; }).ToArray();
        }
    }
}
