/*
 * A character's base stats and per-status resistance arrays, with small timer types for plasma and
 * skill tokens. BasicParameter is built from defaults with a random negative UserID, by copying
 * another instance, or from a Monster master record. Copying goes through UpdateByBasicParamater,
 * which clones the resistance arrays so a copy's edits stay its own, and Clone reuses that path.
 * PlasmaParam takes its lifetime from client config by plasma type. SkillTokenParam counts a timer
 * down to zero. SkillTokenParams keys tokens by a small index and ticks them, reporting configured
 * time thresholds as they are crossed. Update leaves expired tokens in place, so
 * CleanDeadSkillToken must be called afterwards to drop them and notify the caller.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model.Master;
using BattleServer.Shared.Logic;

// ----------------------------------------------------------------
// パラメータクラスは付与するアビリティによって変わるため、モデルのキャッシュと分けて設計
// キャラクター
// ↓ パラメータ更新
// パラメータ
// ↓ アビリティ更新
// 最終パラメータ
// ----------------------------------------------------------------
namespace BattleServer.Shared.Model{
    // ----------------------------------------------------------------
    // キャラクタのレベルやステータス、エレメントなど
    // ----------------------------------------------------------------
    public class BasicParameter : ICloneable
    {
        // 基礎データ
        public int UserID = 0;                      // プレイヤーインスタンス生成に利用する
        public int CharacterID = 0;                 // キャラクターのID
        public int JobId = 0;                 // ジョブのID
        public string Name = string.Empty;          // 名前
        public int Lv = 1;                          // レベル
        public int MaxHp = 100;                     // 最大HP
        public int MaxMp = 100;                     // 最大MP
        public ElementType Element;                 // 属性
        public float Accu = 0.98f;                  // 命中率
        public float Dodge = 0.03f;                 // 回避率
        public float Crit = 0.05f;                  // クリティカル率
        public int Atk = 10;                        // 物理攻撃力
        public int MAtk = 0;                        // 魔法攻撃力
        public int Def = 10;                        // 物理防御力
        public int MDef = 0;                        // 魔法防御力
        public int MHeal = 0;                       // 魔法回復力
        public int Speed = 1;                       // 速度（敏捷性）
        /// <summary>
        /// Indexed by (int)StatusType, so each status written here must convert to a value below
        /// 151 or the write throws IndexOutOfRangeException.
        /// </summary>
        public float[] StatusResist = new float[151];    // ステータス異常耐性
        /// <summary>
        /// Same indexing as StatusResist; the Monster constructor never writes it, so a monster's
        /// neutral resistances stay at zero.
        /// </summary>
        public float[] StatusResistNeutral = new float[151];    //0113 Add ステータス異常耐性（無属性）
        
        /// <summary>
        /// Treated as a bit set by GetRaceTypes, so one character can carry several races at once.
        /// </summary>
        public RaceType Race = RaceType.None;       // 種族 

        public App.Model.Master.Job.Role Role = App.Model.Master.Job.Role.NONE; // キャラクター属性


        // 表示関連
        public string VoiceId;
        public int FirstAtk;
        public int FirstMAtk;
        public int SecondAtk;
        public int SecondMAtk;
        public MonsterDeadType DeadType;

        /// <summary>
        /// Assuming Util.Random.Value is a fraction from 0 to 1, the product lies between
        /// -int.MaxValue and 0; for example 0.5 gives -1073741823 after truncation.
        /// </summary>
        public BasicParameter(){
            // UserID はマイナスに
            UserID = (int)(Util.Random.Value*-int.MaxValue);
        }

        // コンストラクタ
        public BasicParameter(BasicParameter param)
        {
            // This path skips the default constructor's random ID, so passing null leaves UserID
            // at 0 and every other field at its initializer.
            UpdateByBasicParamater(param);
        }
        /// <summary>
        /// Maps master columns onto resistance slots, with several slots sharing one column. Death,
        /// Fate and ResDeath all take resistance_death, and poison feeds Poison, Venom, Virus,
        /// ResPoison and ResVirus. The stat-up statuses such as AtkPhyUp take the matching "down"
        /// resistances. Element, JobId and Role keep their defaults, and the (int) casts drop any
        /// fractional part of the stats.
        /// </summary>
        public BasicParameter(Monster monster){
            UserID = monster.id;
            Name = monster.name;
            Lv = monster.level;
            MaxHp = (int)monster.bs.hp;
            MaxMp = (int)monster.bs.mp;
            Accu = monster.bs.accuracy;
            Dodge = monster.bs.dodge;
            Crit = monster.bs.critical;
            Atk = (int)monster.bs.attack_physical;
            MAtk = (int)monster.bs.attack_magic;
            Def = (int)monster.bs.defance_physical;
            MDef = (int)monster.bs.defance_magic;
            MHeal = (int)monster.bs.heal_magic;
            Speed = (int)monster.bs.speed;
            StatusResist[(int)StatusType.Death] = monster.re.resistance_death;
            StatusResist[(int)StatusType.Fate] = monster.re.resistance_death;
            StatusResist[(int)StatusType.Stone] = monster.re.resistance_stone;
            StatusResist[(int)StatusType.ResStone] = monster.re.resistance_stone;
            StatusResist[(int)StatusType.Sleep] = monster.re.resistance_sleep;
            StatusResist[(int)StatusType.Poison] = monster.re.resistance_poison;
            StatusResist[(int)StatusType.Confusion] = monster.re.resistance_confusion;
            StatusResist[(int)StatusType.Venom] = monster.re.resistance_poison;
            StatusResist[(int)StatusType.Virus] = monster.re.resistance_poison;
            StatusResist[(int)StatusType.Paralysis] = monster.re.resistance_paralyses;
            StatusResist[(int)StatusType.Blind] = monster.re.resistance_blind;
            StatusResist[(int)StatusType.Seal] = monster.re.resistance_seal;
            StatusResist[(int)StatusType.Stun] = monster.re.resistance_stun;
            StatusResist[(int)StatusType.Delusion] = monster.re.resistance_delusion;
            StatusResist[(int)StatusType.ResDeath] = monster.re.resistance_death;
            StatusResist[(int)StatusType.ResDeath] = monster.re.resistance_death;
            StatusResist[(int)StatusType.ResSleep] = monster.re.resistance_sleep;
            StatusResist[(int)StatusType.ResPoison] = monster.re.resistance_poison;
            StatusResist[(int)StatusType.ResConfusion] = monster.re.resistance_confusion;
            StatusResist[(int)StatusType.ResVirus] = monster.re.resistance_poison;
            StatusResist[(int)StatusType.ResParalysis] = monster.re.resistance_paralyses;
            StatusResist[(int)StatusType.ResBlind] = monster.re.resistance_blind;
            StatusResist[(int)StatusType.ResSeal] = monster.re.resistance_seal;
            StatusResist[(int)StatusType.ResStun] = monster.re.resistance_stun;
            StatusResist[(int)StatusType.ResDelusion] = monster.re.resistance_delusion;
            StatusResist[(int)StatusType.ResFire] = monster.re.resistance_elem_fire;
            StatusResist[(int)StatusType.ResWater] = monster.re.resistance_elem_water;
            StatusResist[(int)StatusType.ResEarth] = monster.re.resistance_elem_earth;
            StatusResist[(int)StatusType.ResWind] = monster.re.resistance_elem_wind;
            StatusResist[(int)StatusType.ResCold] = monster.re.resistance_elem_cold;
            StatusResist[(int)StatusType.ResThunder] = monster.re.resistance_elem_thunder;
            StatusResist[(int)StatusType.ResLight] = monster.re.resistance_elem_light;
            StatusResist[(int)StatusType.ResDark] = monster.re.resistance_elem_dark;
            StatusResist[(int)StatusType.ResPhy] = monster.re.resistance_phy;
            StatusResist[(int)StatusType.ResMag] = monster.re.resistance_mag;
            StatusResist[(int)StatusType.AtkPhyUp] = monster.re.resistance_phy_atk_down;
            StatusResist[(int)StatusType.DefPhyUp] = monster.re.resistance_phy_def_down;
            StatusResist[(int)StatusType.AtkMagUp] = monster.re.resistance_mag_atk_down;
            StatusResist[(int)StatusType.DefMagUp] = monster.re.resistance_mag_def_down;
            StatusResist[(int)StatusType.HealUp] = monster.re.resistance_heal_down;
            StatusResist[(int)StatusType.SpdUp] = monster.re.resistance_agi_down;
            StatusResist[(int)StatusType.DodgeUp] = monster.re.resistance_dod_down;
            StatusResist[(int)StatusType.AccuUp] = monster.re.resistance_accu_down;
            StatusResist[(int)StatusType.CritUp] = monster.re.resistance_crit_down;
            // These zeros match the array's default values, so a new object's neutral boost
            // entries read the same either way.
            StatusResist[(int)StatusType.BoostElemFireNeutral] =  0;
            StatusResist[(int)StatusType.BoostElemWaterNeutral] = 0;
            StatusResist[(int)StatusType.BoostElemEarthNeutral] = 0;
            StatusResist[(int)StatusType.BoostElemWindNeutral] =  0;
            StatusResist[(int)StatusType.BoostElemColdNeutral] = 0;
            StatusResist[(int)StatusType.BoostElemThunderNeutral] = 0;
            StatusResist[(int)StatusType.BoostElemLightNeutral] =  0;
            StatusResist[(int)StatusType.BoostElemDarkNeutral] = 0;
            
            // The master value is cast directly into the RaceType flags, so its bits must line up
            // with the enum's members.
            Race = (RaceType)monster.race;
            VoiceId = monster.voice_id;
            DeadType = (MonsterDeadType)monster.deadType;
        }

        // パラメータ更新
        public void UpdateByBasicParamater(BasicParameter param)
        {
            // Null input leaves the object unchanged rather than resetting it.
            if(param == null){
                return;
            }
            UserID = param.UserID;
            Name = param.Name;
            JobId = param.JobId;
            Lv = param.Lv;
            MaxHp = param.MaxHp;
            MaxMp = param.MaxMp;
            Element = param.Element;
            Accu = param.Accu;
            Dodge = param.Dodge;
            Crit = param.Crit;
            Atk = param.Atk;
            MAtk = param.MAtk;
            Def = param.Def;
            MDef = param.MDef;
            MHeal = param.MHeal;
            Speed = param.Speed;
            // Clone gives this object its own arrays, so changing a copied resistance does not
            // change the source; a null array on the source would throw here.
            StatusResist = (float[]) param.StatusResist.Clone();
            StatusResistNeutral = (float[]) param.StatusResistNeutral.Clone();
            Race = param.Race;
            Role = param.Role;
            VoiceId = param.VoiceId;
            FirstAtk = param.FirstAtk;
            FirstMAtk = param.FirstMAtk;
            SecondAtk = param.SecondAtk;
            SecondMAtk = param.SecondMAtk;
            DeadType = param.DeadType;
        }

        // 経験値追加
        public virtual int AddExp( int value ){
            return 0;
        }

        // レベルアップ
        public virtual void LevelUp(int upLv){
        }

        // クローン
        public object Clone()
        {
            // The default constructor draws a random UserID first, which the copy then overwrites.
            // The result is always a plain BasicParameter, so fields of a subclass are not carried
            // over.
            var basicParamater = new BasicParameter();
            
            basicParamater.UpdateByBasicParamater(this);

            return basicParamater;
        }

        /// <summary>
        /// Returns each RaceType member sharing at least one bit with Race; for example if Race
        /// combines two single-bit races, both come back. A zero-valued member never passes,
        /// because the AND is 0.
        /// </summary>
        public RaceType[] GetRaceTypes()
        {
            var result = new List<RaceType>();
            
            foreach (RaceType value in Enum.GetValues(typeof(RaceType)))
            {
                if ((value & Race) == 0)
                {
                    continue;
                }

                result.Add(value);
            }

            return result.ToArray();
        }
        protected StatusType GetStatusTypeByRaceType(RaceType race)
        {
            // Races with no mapped status yield StatusType.None, so callers can test for None
            // instead of catching a missing key.
            if (!Const.RaceStatusTypes.ContainsKey(race)) {
                return StatusType.None;
            }
            return Const.RaceStatusTypes[race];
        }
    }

    // ----------------------------------------------------------------
    // プラズマ
    // ----------------------------------------------------------------
    public class PlasmaParam{
        public PlasmaType Type;
        public float LifeTime;
        public float TimeLimit;
        /// <summary>
        /// Attack, magic, heal and crit plasma read their duration from multi-link config.
        /// SpCharge, MpHeal and HpHeal use a fixed 10 seconds. Any other type leaves both times at
        /// 0, so it starts already expired.
        /// </summary>
        public PlasmaParam(PlasmaType type){
            Type = type;
            switch (type) {
                case PlasmaType.AtkPhy:
                    LifeTime = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.attackPhysical.time;
                    break;
                case PlasmaType.AtkMag:
                    LifeTime = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.attackMagic.time;
                    break;
                case PlasmaType.Heal:
                    LifeTime = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.healMagic.time;
                    break;
                case PlasmaType.Crit:
                    LifeTime = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.multiLinkConfig.critical.time;
                    break;
                case PlasmaType.SpCharge:
                    LifeTime = 10.0f;
                    break;
                case PlasmaType.MpHeal:
                case PlasmaType.HpHeal:
                    LifeTime = 10.0f;
                    break;
            }
            TimeLimit = LifeTime;
        }
    }

    // ----------------------------------------------------------------
    // スキルトークン
    // ----------------------------------------------------------------
    public class SkillTokenParam{
        public SkillTokenParam( float time ){
            InitTime(time);
        }
        public SkillTokenParam(){
            // Without an explicit time, the lifetime comes from the configured skill token
            // lifetime.
            InitTime( SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.skillTokenConfig.lifeTime );

        }
        public float LifeTime { get; set; }
        public float TimeLimit { get; set; }
        void InitTime( float time ){
            // LifeTime keeps the starting length while TimeLimit counts down from the same value.
            TimeLimit = LifeTime = time;
        }
        public bool IsDead{
            get{return TimeLimit <= 0.0f;}
        }
        /// <summary>
        /// Returns false for a token that was already dead or that dies on this tick. For example
        /// TimeLimit 0.5 with deltaTime 1 becomes -0.5 and returns false, so only surviving ticks
        /// return true.
        /// </summary>
        public bool Update( float deltaTime ){
            if (IsDead)
            {
                return false;
            }

            if (TimeLimit > 0){
                TimeLimit -= deltaTime;
            }

            return !IsDead;
        }
    }

    // ----------------------------------------------------------------
    // スキルトークン
    // ----------------------------------------------------------------
    public class SkillTokenParams{
        /// <summary>
        /// Tokens keyed by slot index; at most one token per index.
        /// </summary>
        Dictionary<int, SkillTokenParam> tokens = new Dictionary<int, SkillTokenParam>();
        public void Add( int index, SkillTokenParam token ){
            // Replacing is deliberate: a token already at this index is dropped, not kept
            // alongside.
            Remove(index);
            tokens.Add(index, token);
        }
        /// <summary>
        /// とりあえず無いインデックスの中で低い値を入れてみる
        /// </summary>
        /// <param name="token"></param>
        /// <returns>インデックス</returns>
        public int Add( SkillTokenParam token ){
            // Picks the lowest free index counting up from 0; for example with keys 0, 1 and 3 the
            // new token gets 2.
            byte index = 0;
            while (tokens.ContainsKey(index)){
                ++index;
            }
            Add(index, token);
            return index;
        }
        /// <summary>
        /// Returns the removed token, or null when the index is empty, so callers can tell whether
        /// anything was there.
        /// </summary>
        public SkillTokenParam Remove( int index ){
            if( !tokens.ContainsKey( index )){
                return null;
            }
            SkillTokenParam token = tokens[index];
            tokens.Remove(index);
            return token;
        }
        public int GetLeastTimeLimitTokenIndex(){
            if (Count <= 0){
                return -1;
            }
            // With equal TimeLimits, OrderBy is stable, so the token met first in dictionary
            // enumeration wins.
            return tokens.OrderBy( a => a.Value.TimeLimit ).First().Key;
        }
        public void RemoveAll(){
            tokens.Clear();
        }
        public int Count {
            get{return tokens.Count;}
        }
        /// <summary>
        /// Threshold callbacks fire only for tokens still alive after this tick, so a token that
        /// expires gets no threshold call; expired tokens also stay in the dictionary. If the
        /// callback adds or removes tokens, the enumerator throws InvalidOperationException.
        /// </summary>
        public void Update( float deltaTime, Action<int, SkillTokenParam, SkillTokenViewConfig> thresholdCallback ){
            foreach( var e in tokens ){
                var oldTimeLimit = e.Value.TimeLimit;
                // 更新に成功したら
                if ( e.Value.Update( deltaTime )){
                    
                    if (thresholdCallback != null){
                        // 更新前と更新後で閾値を越えた場合といなかった場合
                        var timelimit = e.Value.TimeLimit;
                        var viewConfigs = new List<SkillTokenViewConfig>();
                        var master = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.skillTokenConfig;
                        
                        for (int i = 0; i < master.viewConfig.Length; i++)
                        {
                            // A threshold counts as crossed when the old time was above it and the
                            // new time is at or below it. For example, with thresholds 5 and 3,
                            // going from 5.2 to 4.9 reports only 5.
                            if ((oldTimeLimit > master.viewConfig[i].time)
                                && (timelimit <= master.viewConfig[i].time))
                            {
                                viewConfigs.Add(master.viewConfig[i]);
                            }
                        }

                        // When more than one threshold is crossed in a single tick, they are
                        // reported in ascending time order.
                        viewConfigs = viewConfigs.OrderBy(a => a.time).ToList();
                        // 閾値を越えている場合は通知（１秒間に２つ以上閾値を超えることはない設定）

                        foreach (var viewConfig in viewConfigs)
                        {
                            thresholdCallback(e.Key, e.Value, viewConfig);
                        }
                    }
                }
            }
        }
        // 死んでるスキルトークンの削除( 毎フレーム呼び出すはず )
        public void CleanDeadSkillToken( Action<int, SkillTokenParam> callback ){
            // 死んでるスキルトークンを削除
            var dead = tokens.Where( a => a.Value.TimeLimit <= 0).ToList();
            foreach( var e in dead ){
                if (callback != null)
                {
                    // The callback sees each dead token before it leaves the collection, so it can
                    // still read the token's index and state.
                    callback(e.Key, e.Value);
                }
                tokens.Remove(e.Key);
            }
        }
    }
}
