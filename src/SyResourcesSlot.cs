/*
 * Holds one fixed-size set of named slots per resource category, each backed by its own
 * SyResourcesCache, which caps how many loads a category has in use at once. A Slot's list holds
 * one string per slot, and string.Empty means free. Request places a name in a free or given slot
 * and forwards it to the cache. Destroy empties slots and tells the cache to release a name only
 * once no slot holds it. Lookups go straight to the cache, so objects stay findable after their
 * slot is freed until the cache evicts them.
 */
using System.Collections.Generic;
using System.Linq;

public class SyResourcesSlot : SySingleton<SyResourcesSlot>
{
    //最大同時読み込み数
    private const uint MonsterMax = 9; //敵最大同時戦闘数 + スキルマルチ敵対応
    /// <summary>
    /// Each constant is a slot count; several are also passed as the second Slot argument, the
    /// cache limit.
    /// </summary>
    private const uint ArtifactThumbnailMax = 1;
    private const uint LandscapeMax = 1; //最大全ジャンル同時走行数1
    private const uint SeMax = 1; //最大同時演奏数
    private const uint MusicMax = 2; //最大BGM同時再生数(プラス再生待ち数)
    private const uint SystemSeMax = 2;
    private const uint VoiceMax = 16; //パーティ最大数4 + 敵最大数12
    private const uint JingleMax = 1;
    private const uint NpcMax = 4;
    private const uint EffectMax = 1;
    private const uint ScenarioMax = 1;
    private const uint AvatarMax = 3; //装備2 + HomeBG1
    private const uint ItemMax = 1;
    private const uint SkillMax = 1;
    private const uint SkillMotionMax = 16;
    private const uint MyPageMax = 1;
    private const uint SalonMax = 1;
    private const uint OfferwallMax = 2;
    private const uint InvitationMax = 1;
    private const uint ChestMax = 1;
    private const uint WorldMapMax = 1;
    private const uint ScenarioGraphicsMax = 2;
    private const uint TipsMax = 1;
    private const uint GachaMax = 1;
    private const uint FeatureWorldMax = 1;
    private const uint FeatureMapMax = 1;
    private const uint FeatureRaidBossMax = 1;
    private const uint FeatureLogoMax = 1;
    private const uint LabyrinthMapMax = 1;
    private const uint LabyrinthStageMax = 1;
    private const uint FontMax = 1;
    private const uint CheckMax = 1;

    //キャッシュ数
    public Slot ArtifactThumbnail = new Slot(ArtifactThumbnailMax, 1);
    /// <summary>
    /// The first argument is the number of slots. The second is the cache entry count above which
    /// released names start being unloaded. With 0, every released, loaded name is evicted on the
    /// next cache Destroy.
    /// </summary>
    public Slot Avatar = new Slot(AvatarMax, AvatarMax);
    public Slot Effect = new Slot(EffectMax, 1);
    public Slot Item = new Slot(ItemMax, 1);
    public Slot Jingle = new Slot(JingleMax, 1);
    public Slot Landscape = new Slot(LandscapeMax, 0);
    public Slot MonsterModel = new Slot(MonsterMax, 0);
    public Slot MonsterMotion = new Slot(MonsterMax, 0);
    public Slot Music = new Slot(MusicMax, MusicMax);
    public Slot Mypage = new Slot(MyPageMax, 0);
    public Slot Salon = new Slot(SalonMax, 0);
    public Slot Offerwall = new Slot(OfferwallMax, OfferwallMax);
    public Slot Invitation = new Slot(InvitationMax, 0);
    public Slot Chest = new Slot(ChestMax, 0);
    public Slot Npc = new Slot(NpcMax, 0);
    public Slot Scenario = new Slot(ScenarioMax, ScenarioMax);
    public Slot ScenarioGraphics = new Slot(ScenarioGraphicsMax, 0);
    public Slot Se = new Slot(SeMax, SeMax);
    public Slot Skill = new Slot(SkillMax, SkillMax);
    public Slot SkillMotion = new Slot(SkillMotionMax, 0);
    public Slot SystemSe = new Slot(SystemSeMax, SystemSeMax);
    public Slot Voice = new Slot(VoiceMax, 0);
    public Slot WorldMap = new Slot(WorldMapMax, WorldMapMax);
    public Slot Tips = new Slot(TipsMax, 0);
    public Slot Gacha = new Slot(GachaMax, 0);
    public Slot FeatureMap = new Slot(FeatureMapMax, 0);
    public Slot FeatureLogo = new Slot(FeatureLogoMax, 0);
    public Slot LabyrinthMap = new Slot(LabyrinthMapMax, 0);
    public Slot LabyrinthStage = new Slot(LabyrinthStageMax, 0);
    public Slot Font = new Slot(FontMax, 0);
    public Slot Check = new Slot(CheckMax, 0);

    public class Slot
    {
        private readonly SyResourcesCache _cache;
        /// <summary>
        /// Its length is fixed by the constructor. The same name may sit in more than one slot when
        /// placed by index.
        /// </summary>
        private readonly List<string> _list = new List<string>();

        public Slot(uint max, uint cachemax)
        {
            for (int i = 0; i < max; i++)
            {
                _list.Add(string.Empty);
            }
            _cache = new SyResourcesCache(cachemax);
        }

        public int UsedCount
        {
            // Counts non-empty entries, so it ranges from 0 to the slot count.
            get { return _list == null ? 0 : _list.Where(a => !string.IsNullOrEmpty(a)).ToList().Count; }
        }

        public UnityEngine.Object Get(string name)
        {
            return _cache.Find(name);
        }

        public UnityEngine.Object GetPathName(string path, string name)
        {
            return _cache.GetPathName(path, name);
        }

        /// <summary>
        /// A name already in any slot returns true without a new load. Otherwise the first free
        /// slot is taken. When all slots are full, it logs each slot's contents and returns false,
        /// leaving everything unchanged.
        /// </summary>
        public bool Request(string aname, bool onbuild = false, string tag = null)
        {
            if (_list.Any(s => s == aname)) return true;
            uint slot = 0;
            foreach (string name in _list)
            {
                if (name == string.Empty)
                {
                    return this.Request(slot, aname, onbuild, tag);
                }
                slot++;
            }
            string log = "Slot Over !!\n";
            for (int i = 0; i < _list.Count; i++)
            {
                log += i + ":" + _list[i] + "\n";
            }
            log = log + "Request : " + aname + "\n";
            BattleServer.Shared.UnityWrap.DebugWrap.LogError(log);
            return false;
        }

        /// <summary>
        /// An out-of-range slot returns false. Asking for the name the slot already holds returns
        /// true and does nothing. A different occupant is released first, so its cache entry can be
        /// evicted, before the new name is stored and requested.
        /// </summary>
        public bool Request(uint slot, string aname, bool onbuild, string tag = null)
        {
            bool result = slot < _list.Count;
            if (result)
            {
                var old = _list[(int) slot];
                if (old != aname)
                {
                    if (!string.IsNullOrEmpty(old))
                    {
                        this.Destroy(slot);
                    }
                    _list[(int) slot] = aname;
                    _cache.Request(aname, onbuild);
                }
            }

            return result;
        }

        /// <summary>
        /// Requests path/name into the given slot, or the first free one when slot is negative,
        /// and hands the loaded path to callback.
        /// </summary>
        public bool Reserve(string path, string name, int slot, System.Action<Sy.Util.SyResources.Handle> callback)
        {
            string aname = BattleServer.Shared.Util.Util.PathCombine(path, name);
            // A negative slot goes through the name-based Request, which reuses a slot already
            // holding the path; otherwise the given slot is overwritten. When the request fails,
            // callback is never called.
            bool result = slot < 0 ? this.Request(aname, false) : this.Request((uint) slot, aname, false);
            if (result)
            {
                // The slot's own handle keeps the path loaded; this one only carries the callback.
                Sy.Util.SyResources.LoadRequest(aname, false, h =>
                {
                    callback(h);
                    h.Dispose();
                });
            }
            return result;
        }

        //剥がすリストの取得
        public List<string> GetListName()
        {
            // Returns the live list, not a copy, so changes by the caller alter slot state
            // directly.
            return _list;
        }

        public void Destroy()
        {
            // Clears slots in index order. A name held in several slots reaches the cache only
            // when the last of them is cleared.
            for (uint i = 0; i < _list.Count; i++)
            {
                this.Destroy(i);
            }
        }

        public bool Destroy(uint slot)
        {
            bool result = slot < _list.Count;
            if (result)
            {
                string old = _list[(int)slot];
                if (!string.IsNullOrEmpty(old))
                {
                    _list[(int)slot] = string.Empty;
                    // Checked after this slot is cleared, so the cache is told only when no other
                    // slot still holds the name.
                    if (_list.All(t => t != old))
                    {
                        _cache.Destroy(old);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Clears only the first slot holding name, and returns false if no slot does. An empty
        /// name matches a free slot and returns true without any change.
        /// </summary>
        public bool Destroy(string name)
        {
            uint slot = 0;
            foreach (string c in _list)
            {
                if (c == name)
                {
                    return this.Destroy(slot);
                }
                slot++;
            }
            return false;
        }
    }
}
