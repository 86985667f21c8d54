/*
 * Element-level boost and drop effects as timed abilities that shift a character's per-element
 * level in the final parameters. The base class fixes the shared behaviour: a 60-second limit, no
 * starting hate, and a resist type equal to the ability's own status. It also picks a start effect
 * from the sign and size of Value, and applies Value to one element slot in OnUpdateParam. Each
 * per-element subclass only supplies an icon name. Each Neutral subclass derives from its element
 * class, keeps that icon, and turns IsNeutral on, which sends the same Value into the
 * natural-element array instead.
 */
using UnityEngine;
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
    // ParamUp系Abilityのベース
    // ----------------------------------------------------------------
    public class AbilityBoostElemUpBase : AbilityParamUpBase
    {
        /// <summary>
        /// All arguments go straight to AbilityParamUpBase; the status decides which element slot
        /// OnUpdateParam touches, and the value is the signed level change.
        /// </summary>
        public AbilityBoostElemUpBase(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){
        }
        /// <summary>
        /// Reads and writes the base's backing field with no clamping, so any int, including zero
        /// or a large negative, reaches OnUpdateParam and the effect lookup unchanged.
        /// </summary>
        public override int Value {
            get{
                return _Value;
            }
            set {
                _Value = value;
            }
        }
        /// <summary>
        /// A fixed 60-second duration for every element boost, whatever the value or element.
        /// </summary>
        public override float TimeLimit {
            get{return 60.0f;}
        }
        public override int StartHate {
            get{return 0;}
        }
        /// <summary>
        /// Resistance is checked against the same status that was granted, so a target's
        /// StatusResist entry for that boost status governs it.
        /// </summary>
        public override StatusType ResistType {
            get{return Status;}
        }
        public override int StartBalloonPriority {
            get{return 2;}
        }
        public override string IconEffectSpriteName {
            get{return string.Empty;}
        }
        /// <summary>
        /// Only magnitudes 1 and 2 have an effect; for example Value 2 gives the second up effect,
        /// Value -1 the first down effect, and Value 3 or 0 gives an empty name.
        /// </summary>
        public override string StartEffectName {
            get{
                switch (Value){
                    case 1: return "status_up_ver_1";
                    case 2: return "status_up_ver_2";
                    case -1: return "status_down_ver_1";
                    case -2: return "status_down_ver_2";
                    default: return string.Empty;
                }
            }
        }
        /// <summary>
        /// Adds Value to one element's level on the final parameters; it runs on each parameter
        /// rebuild, so the change does not accumulate across rebuilds unless the caller reuses the
        /// same FinalParameter.
        /// </summary>
        public override void OnUpdateParam(FinalParameter param){
            // Statuses missing from the status-to-element map do nothing, so a subclass built with
            // an unrelated status type applies no change.
            if (!Const.BoostElemStatusTypes.ContainsKey(Status)){
                return;
            }
            ElementType elemType = Const.BoostElemStatusTypes[Status];
            // The Neutral subclasses return true here; for example a neutral fire boost with Value
            // -1 lowers the fire slot of BoostNaturalElementLevel by 1 and leaves
            // BoostElementLevel alone.
            if (IsNeutral){
                param.BoostNaturalElementLevel[(int)elemType] += Value;
            }
            else{
                param.BoostElementLevel[(int)elemType] += Value;
            }
        }
    }

    // 火
    public class AbilityBoostElemFireUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemFireUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_01";}
        }
    }
    /// <summary>
    /// Inherits the fire icon and everything else; only the target array in OnUpdateParam differs
    /// from the plain fire boost.
    /// </summary>
    public class AbilityBoostElemFireUpNeutral : AbilityBoostElemFireUp
    {
        public AbilityBoostElemFireUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
    // 水
    public class AbilityBoostElemWaterUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemWaterUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_06";}
        }
    }
    public class AbilityBoostElemWaterUpNeutral : AbilityBoostElemWaterUp
    {
        public AbilityBoostElemWaterUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
    // 土
    public class AbilityBoostElemEarthUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemEarthUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_05";}
        }
    }
    public class AbilityBoostElemEarthUpNeutral : AbilityBoostElemEarthUp
    {
        public AbilityBoostElemEarthUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
    // 風
    public class AbilityBoostElemWindUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemWindUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_04";}
        }
    }
    public class AbilityBoostElemWindUpNeutral : AbilityBoostElemWindUp
    {
        public AbilityBoostElemWindUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
    // 氷
    public class AbilityBoostElemColdUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemColdUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_02";}
        }
    }
    public class AbilityBoostElemColdUpNeutral : AbilityBoostElemColdUp
    {
        public AbilityBoostElemColdUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
    // 雷
    public class AbilityBoostElemThunderUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemThunderUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_03";}
        }
    }
    public class AbilityBoostElemThunderUpNeutral : AbilityBoostElemThunderUp
    {
        public AbilityBoostElemThunderUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
    // 光
    public class AbilityBoostElemLightUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemLightUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_07";}
        }
    }
    public class AbilityBoostElemLightUpNeutral : AbilityBoostElemLightUp
    {
        public AbilityBoostElemLightUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
    // 闇
    public class AbilityBoostElemDarkUp : AbilityBoostElemUpBase
    {
        public AbilityBoostElemDarkUp(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override string IconName {
            get{return "icon_mode_element_08";}
        }
    }
    public class AbilityBoostElemDarkUpNeutral : AbilityBoostElemDarkUp
    {
        public AbilityBoostElemDarkUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter ) 
            : base(status, value, sourceCharacter){}
        public override bool IsNeutral {
            get {return true;}
        }
    }
}
