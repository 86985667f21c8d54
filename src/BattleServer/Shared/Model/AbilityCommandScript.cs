/*
 * Turns a list of space-separated text commands into command objects and runs them in order over
 * one float value and an argument array, so that an ability can check conditions, change
 * parameters and produce a number. The constructor picks a command class from the first word of
 * each line, and each command reads its own settings from the remaining words. Execute runs the
 * whole list in one of two modes: plain, or switch mode if any Case or Break command is present.
 * All commands share the owning Ability and a dictionary of named script variables. Across
 * commands, args[0] is the acting character or parameter set, args[1] the other character and
 * args[2] the skill.
 */
using System;
using System.Collections.Generic;
using BattleServer.Logic;
using BattleServer.Shared.Ai;
using System.Linq;

namespace BattleServer.Shared.Model
{
    /// <summary>
    /// Holds one parsed script. Parsing happens once in the constructor. Each Execute call walks
    /// the same command objects again, so any state a command stores in its own fields carries over
    /// to later calls.
    /// </summary>
    public class AbilityCommandScript
    {
        /// <summary>
        /// The ability that runs this script. Commands use its SourceCharacter as the "source"
        /// side, cast it to CustomAbility for the life HP commands, and ChangeMaxParam compares
        /// against it to leave it out of the recalculation.
        /// </summary>
        Ability owner;
        /// <summary>
        /// Commands in the same order as the input lines. Both execution modes depend on that
        /// order, because a failing check stops or skips the commands after it.
        /// </summary>
        List<CommandBase> commandList = new List<CommandBase>();
        /// <summary>
        /// Named script variables. Every variable command adds its key here with 0 while it is
        /// parsed, so the key exists before anything runs. Nothing in this class resets the values,
        /// so they keep their values from one Execute call to the next.
        /// </summary>
        Dictionary<string, float> scriptVariableList = new Dictionary<string, float>();

        /// <summary>
        /// Each string becomes at most one command. The first token is compared case-sensitively
        /// against the known names, and a line whose first token matches none of them is dropped
        /// without an error. An empty string splits to a single empty token and is dropped in the
        /// same way. A bad number or enum name in a matched line throws from that command's
        /// constructor.
        /// </summary>
        public AbilityCommandScript(Ability owner, List<string> commands)
        {
            this.owner = owner;
            foreach (var str in commands)
            {
                // Splits on single spaces only. For example, "AddValue 10" gives
                // ["AddValue","10"], but two spaces in a row produce an empty token that shifts
                // every later index the command reads.
                var tokens = str.Split(' ');

                if (tokens[0] == "Success")
                {
                    commandList.Add(new Success(this, tokens));
                }
                else if (tokens[0] == "Failure")
                {
                    commandList.Add(new Failure(this, tokens));
                }
                else if (tokens[0] == "SetValue")
                {
                    commandList.Add(new SetValue(this, tokens));
                }
                else if (tokens[0] == "AssignValueParam")
                {
                    commandList.Add(new AssignValueParam(this, tokens));
                }
                else if (tokens[0] == "AddValue")
                {
                    commandList.Add(new AddValue(this, tokens));
                }
                else if (tokens[0] == "MulValue")
                {
                    commandList.Add(new MulValue(this, tokens));
                }
                else if (tokens[0] == "Damage")
                {
                    commandList.Add(new Damage(this, tokens));
                }
                else if (tokens[0] == "Heal")
                {
                    commandList.Add(new Heal(this, tokens));
                }
                else if (tokens[0] == "MpHeal")
                {
                    commandList.Add(new MpHeal(this, tokens));
                }
                else if (tokens[0] == "IfParam")
                {
                    commandList.Add(new IfParam(this, tokens));
                }
                else if (tokens[0] == "IfValueParam")
                {
                    commandList.Add(new IfValueParam(this, tokens));
                }
                else if (tokens[0] == "IfDamageType")
                {
                    commandList.Add(new IfDamageType(this, tokens));
                }
                else if (tokens[0] == "IfStatus")
                {
                    commandList.Add(new IfStatus(this, tokens));
                }
                else if (tokens[0] == "AddStatus")
                {
                    commandList.Add(new AddStatus(this, tokens));
                }
                else if (tokens[0] == "IfNormalAttack")
                {
                    commandList.Add(new IfNormalAttack(this, tokens));
                }
                else if (tokens[0] == "InstantElement")
                {
                    commandList.Add(new InstantElement(this, tokens));
                }
                else if (tokens[0] == "InstantRace")
                {
                    commandList.Add(new InstantRace(this, tokens));
                }
                else if (tokens[0] == "ChangeMaxParam")
                {
                    commandList.Add(new ChangeMaxParam(this, tokens));
                }
                else if (tokens[0] == "CaseParam")
                {
                    commandList.Add(new CaseParam(this, tokens));
                }
                else if (tokens[0] == "CaseValueParam")
                {
                    commandList.Add(new CaseValueParam(this, tokens));
                }
                else if (tokens[0] == "CaseDamageType")
                {
                    commandList.Add(new CaseDamageType(this, tokens));
                }
                else if (tokens[0] == "CaseStatus")
                {
                    commandList.Add(new CaseStatus(this, tokens));
                }
                else if (tokens[0] == "CaseNormalAttack")
                {
                    commandList.Add(new CaseNormalAttack(this, tokens));
                }
                else if (tokens[0] == "Break")
                {
                    commandList.Add(new Break(this, tokens));
                }
                else if (tokens[0] == "AddValueParamRatio")
                {
                    commandList.Add(new AddValueParamRatio(this, tokens));
                }
                else if (tokens[0] == "MulValueParamRatio")
                {
                    commandList.Add(new MulValueParamRatio(this, tokens));
                }
                else if (tokens[0] == "SetParam")
                {
                    commandList.Add(new SetParam(this, tokens));
                }
                else if(tokens[0] == "SetVariable")
                {
                    commandList.Add(new SetVariable(this, tokens));
                }
                else if (tokens[0] == "SetVariableParam")
                {
                    commandList.Add(new SetVariableParam(this, tokens));
                }
                else if (tokens[0] == "SetVariableValue")
                {
                    commandList.Add(new SetVariableValue(this, tokens));
                }
                else if (tokens[0] == "SetVariables")
                {
                    commandList.Add(new SetVariables(this, tokens));
                }
                else if (tokens[0] == "SetValueVariable")
                {
                    commandList.Add(new SetValueVariable(this, tokens));
                }
                else if (tokens[0] == "IfVariable")
                {
                    commandList.Add(new IfVariable(this, tokens));
                }
                else if (tokens[0] == "SetLifeHpValueVariable")
                {
                    commandList.Add(new SetLifeHpValueVariable(this, tokens));
                }
                else if (tokens[0] == "DamageLifeHpValue")
                {
                    commandList.Add(new DamageLifeHpValue(this, tokens));
                }
            }
        }

        /// <summary>
        /// Decides the mode on every call by scanning for any command with IsSwitch set, which
        /// means Case* or Break. The result of the chosen runner is returned unchanged after the
        /// clean-up loop. The value and triggerCounter changes reach the caller through ref.
        /// </summary>
        public bool Execute(ref float value, ref int triggerCounter, params object[] args)
        {
            var isSwitch = commandList.Any(a => a.IsSwitch);
            var result = isSwitch ? ExecuteSwitch(ref value, ref triggerCounter, args) : ExecuteSingle(ref value, ref triggerCounter, args);

            // Clean-up after the script has run. For each argument that is a BattleCharacter, the
            // HP and MP clamp and the lock reset are applied to args[0]'s parameters, not to that
            // argument's own parameters.
            foreach(var c in args)
            {
                if(c is BattleCharacter)
                {
                    //Mpがはみ出してやばそう、盤面を放置していたら1000/800
                    var player = (BattleCharacter)args[0];
                    var param = player.Model.Param;

                    if(param.Mp > param.MaxMp)
                    {
                        // Max values can drop during the script, for example through
                        // ChangeMaxParam, so current MP is cut back down to the new maximum. With
                        // MP 1000 and MaxMp 800, MP becomes 800.
                        param.Mp = param.MaxMp;
                    }
                    if (param.Hp > param.MaxHp)
                    {
                        param.Hp = param.MaxHp;
                    }

                    // ChangeMaxParam's value mode sets this lock before it writes a new maximum.
                    // It is cleared here so the lock lasts only for this script run.
                    param.isLockMaxParamRounding = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Plain mode. Commands run in order, and the first one that returns false ends the run
        /// with false. Reaching Success returns true, and reaching the end of the list without
        /// Success returns false. For example, with an IfParam check, then "AddValue 5", then
        /// "Success": if the check fails the result is false, the value is unchanged and the
        /// counter is not touched. If it passes, the value grows by 5, the counter grows by 1 and
        /// the result is true.
        /// </summary>
        public bool ExecuteSingle(ref float value, ref int triggerCounter, params object[] args)
        {
            foreach (var command in commandList)
            {
                // Success and Failure are the trigger commands. The counter is raised before
                // Success returns, so it counts each trigger command that is reached. Failure also
                // counts, then its Execute returns false and the loop breaks.
                if (command.isTrigger)
                {
                    triggerCounter++;
                }

                if (command is Success)
                {
                    return true;
                }

                var ret = command.Execute(ref value, args);
                if (ret == false)
                {
                    //もしも途中でfalseを返したら終了させる
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Switch mode. A Case that returns false skips the commands after it until the next Case,
        /// and a Break skips everything after it except trigger commands. For example, take
        /// "CaseParam (false)", "AddValue 1", "Break", "CaseParam (true)", "AddValue 2", "Break",
        /// "CaseParam", "Success". The first Case fails, so "AddValue 1" and the first Break are
        /// skipped. The second Case matches and 2 is added. The second Break skips the third Case.
        /// Success then raises the counter and returns true.
        /// </summary>
        public bool ExecuteSwitch(ref float value, ref int triggerCounter, params object[] args)
        {
            // True while skipping after a failed command. Any command returning false sets it,
            // including plain checks inside a case body, and only the next Case command clears it.
            bool flag = false;
            // Once set by a Break this is never cleared, so no command after the first Break
            // reached outside a skipped branch is executed.
            bool isBreak = false;
            // Becomes true as soon as any Case command succeeds and never goes back to false
            // within the run.
            bool lastRet = false;

            foreach (var command in commandList)
            {
                // The first trigger command ends the run, even after a Break or inside a skipped
                // branch, because this check comes before both skip checks.
                if (command.isTrigger)
                {
                    triggerCounter++;

                    // Success yields true only if some Case matched earlier. Failure always yields
                    // false.
                    return lastRet && command is Success;
                }

                if (flag)
                {
                    // While skipping, plain commands and Break are passed over. Only a Case ends
                    // the skip, and that Case is then evaluated normally.
                    if(command.IsSwitch == false || command is Break)
                    {
                        continue;
                    }
                    else
                    {
                        flag = false;
                    }
                }

                // Reaching a Break marks the end of the taken branch. The Break's own Execute is
                // never called, because the continue below comes first.
                if (command is Break)
                {
                    isBreak = true;
                }
                
                if(isBreak)
                {
                    continue;
                }

                var ret = command.Execute(ref value, args);
                if (ret && command.IsSwitch)
                {
                    lastRet = true;
                }
                if (ret == false)
                {
                    flag = true;
                }
            }

            // Without a trigger command the counter still grows once per switch run. The result is
            // then just whether any Case matched.
            triggerCounter++;

            return lastRet;
        }

        /// <summary>
        /// Reads a parameter from args[0], choosing the lookup by its runtime type. For a
        /// BattleCharacter, args[1] is passed as the second character when present, and a non-null
        /// args[1] of another type throws InvalidCastException. Anything that is neither
        /// BattleCharacter nor BattleCharacterModel is cast to FinalParameter, so any other type
        /// also throws.
        /// </summary>
        static int GetParameter(ParameterOperandType operandType, params object[] args)
        {
            if (args[0] is BattleCharacter)
            {
                var param1 = (BattleCharacter)args[0];
                var param2 = args.Length >= 2 ? (BattleCharacter)args[1] : null;

                return BattleAiDefault.GetParameterOperand(operandType, param1, param2);
            }
            else if (args[0] is BattleCharacterModel)
            {
                var model = (BattleCharacterModel)args[0];

                return BattleAiDefault.GetParameterOperand(operandType, model);
            }
            else
            {
                var param1 = (FinalParameter)args[0];

                return BattleAiDefault.GetParameterOperand(operandType, param1);
            }
        }

        /// <summary>
        /// Same lookup as above, but for a character given by the caller, with args[1] as the
        /// optional second character.
        /// </summary>
        static int GetParameter(BattleCharacter character, ParameterOperandType operandType, params object[] args)
        {
            var target = args.Length >= 2 ? (BattleCharacter)args[1] : null;
            return BattleAiDefault.GetParameterOperand(operandType, character, target);
        }

        /// <summary>
        /// Base for every command. The constructor receives the whole token array, including the
        /// command name at index 0, and Execute returns true to let the script continue. In plain
        /// mode false stops the script; in switch mode it skips to the next Case.
        /// </summary>
        abstract class CommandBase
        {
            protected AbilityCommandScript owner;

            /// <summary>
            /// How a setting is combined with an existing number: add, percent multiply, replace or
            /// subtract. It is parsed from script tokens by its member name, which is
            /// case-sensitive.
            /// </summary>
            protected enum ChangeType
            {
                Add,
                Mul,
                Replace,
                Sub,
            }

            public abstract bool Execute(ref float value, params object[] args);

            public CommandBase(AbilityCommandScript owner, string[] tokens) 
            {
                this.owner = owner;
            }

            /// <summary>
            /// True only for Success and Failure. Both runners treat these as the end points that
            /// raise triggerCounter.
            /// </summary>
            public virtual bool isTrigger
            {
                get { return false; }
            }

            /// <summary>
            /// True for the Case* commands and Break. A single such command puts the whole script
            /// into switch mode.
            /// </summary>
            public virtual bool IsSwitch
            {
                get { return false; }
            }

            /// <summary>
            /// Integer version. It does the calculation in float, and Convert.ToInt32 then rounds
            /// to the nearest integer with ties to even. For example, Mul 7 by 50 gives 3.5, which
            /// becomes 4, and Mul 5 by 50 gives 2.5, which becomes 2.
            /// </summary>
            protected virtual int ChangeValue(ChangeType changeType, int baseValue, int value)
            {
                return Convert.ToInt32(ChangeValue(changeType, (float)baseValue, (float)value));
            }

            protected virtual float ChangeValue(ChangeType changeType, float baseValue, float value)
            {
                switch (changeType)
                {
                    case ChangeType.Add:
                        baseValue += value;
                        break;
                    case ChangeType.Mul:
                        // Mul is a percentage, unlike the MulValue command. For example, a base of
                        // 200 with Mul 150 gives 200 × 150 / 100 = 300.
                        baseValue = (baseValue * value) / 100f;
                        break;
                    case ChangeType.Replace:
                        baseValue = value;
                        break;
                    case ChangeType.Sub:
                        baseValue -= value;
                        break;
                }

                return baseValue;
            }

            /// <summary>
            /// With isSource set, the value comes from the owning ability's SourceCharacter alone.
            /// Otherwise it comes from the call arguments, using args[0]'s type as in GetParameter.
            /// </summary>
            protected int GetValueParam(bool isSource, ParameterOperandType operandType, params object[] args)
            {
                return isSource ? BattleAiDefault.GetParameterOperand(operandType, owner.owner.SourceCharacter) 
                    : AbilityCommandScript.GetParameter(operandType, args);
            }
        }
        /// <summary>
        /// Ends the script with success. In plain mode it returns before its Execute runs, and in
        /// switch mode the trigger check handles it, so its Execute result is not used by either
        /// runner.
        /// </summary>
        class Success : CommandBase
        {
            public Success(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool isTrigger
            {
                get { return true; }
            }

            public override bool Execute(ref float value, params object[] args)
            {
                return false;
            }
        }

        /// <summary>
        /// Ends the script with failure. In plain mode its false return breaks the loop, and in
        /// switch mode the trigger check returns false.
        /// </summary>
        class Failure : CommandBase
        {
            public Failure(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool isTrigger
            {
                get { return true; }
            }

            public override bool Execute(ref float value, params object[] args)
            {
                return false;
            }
        }

        /// <summary>
        /// Script form: "SetValue &lt;number&gt;". It replaces the running value. float.Parse
        /// follows the current culture's decimal separator, as do the other numeric tokens in this
        /// file.
        /// </summary>
        class SetValue : CommandBase
        {
            float setValue;

            public SetValue(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                setValue = float.Parse(tokens[1]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                value = setValue;

                return true;
            }
        }

        /// <summary>
        /// Script form: "AssignValueParam &lt;operand&gt; [source]". It replaces the value with the
        /// named parameter. The word "source" may appear at any position and in any letter case.
        /// </summary>
        class AssignValueParam : CommandBase
        {
            protected ParameterOperandType operandType;
            protected bool isSource;

            public AssignValueParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) 
            {
                operandType = (ParameterOperandType)Enum.Parse(typeof(ParameterOperandType), tokens[1]);
                isSource = Array.FindIndex(tokens, str => str.ToLower() == "source") >= 0;
            }

            public override bool Execute(ref float value, params object[] args)
            {
                value = GetValueParam(isSource, operandType, args);
                return true;
            }
        }

        /// <summary>
        /// Script form: "AddValueParamRatio &lt;operand&gt; &lt;ratio&gt; [source]". It adds
        /// parameter × ratio. For example, a value of 100, a parameter of 50 and a ratio of 0.5
        /// give 125.
        /// </summary>
        class AddValueParamRatio : AssignValueParam
        {
            float ratio = 1;

            public AddValueParamRatio(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                ratio = float.Parse(tokens[2]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                value += GetValueParam(isSource, operandType, args) * ratio;
                return true;
            }
        }

        /// <summary>
        /// Script form: "MulValueParamRatio &lt;operand&gt; &lt;ratio&gt; [source]". It multiplies
        /// the value by parameter × ratio as a plain factor, not a percentage. For example, a value
        /// of 10, a parameter of 20 and a ratio of 0.1 give 10 × 2 = 20.
        /// </summary>
        class MulValueParamRatio : AssignValueParam
        {
            float ratio = 1;

            public MulValueParamRatio(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                ratio = float.Parse(tokens[2]);
            }


            public override bool Execute(ref float value, params object[] args)
            {
                value *= (GetValueParam(isSource, operandType, args) * ratio );
                return true;
            }
        }

        /// <summary>
        /// Script form: "AddValue &lt;number&gt;". The number may be negative.
        /// </summary>
        class AddValue : CommandBase
        {
            float arg;

            public AddValue(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                arg = float.Parse(tokens[1]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                value += arg;
                return true;
            }
        }

        /// <summary>
        /// Script form: "MulValue &lt;number&gt;". This is a plain factor, so 1.5 raises 100 to
        /// 150. Compare this with ChangeType.Mul, which divides by 100.
        /// </summary>
        class MulValue : CommandBase
        {
            float arg;

            public MulValue(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                arg = float.Parse(tokens[1]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                value *= arg;
                return true;
            }
        }

        /// <summary>
        /// Deals the running value as damage to args[0], with args[0] also passed as the sender.
        /// The (int) cast truncates toward zero, so 12.9 deals 12.
        /// </summary>
        class Damage : CommandBase
        {
            public Damage(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool Execute(ref float value, params object[] args)
            {
                var player = (BattleCharacter)args[0];
                player.ExecDamageSend(player, (int)value);

                return true;
            }
        }

        /// <summary>
        /// Heals args[0] by the truncated running value, with args[0] as the sender.
        /// </summary>
        class Heal : CommandBase
        {
            public Heal(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool Execute(ref float value, params object[] args)
            {
                var player = (BattleCharacter)args[0];
                player.ExecHealSend(player, (int)value);

                return true;
            }
        }

        /// <summary>
        /// Restores MP to args[0] by the truncated running value, with args[0] as the sender.
        /// </summary>
        class MpHeal : CommandBase
        {
            public MpHeal(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool Execute(ref float value, params object[] args)
            {
                var player = (BattleCharacter)args[0];
                player.ExecHealMpSend(player, (int)value);

                return true;
            }
        }

        /// <summary>
        /// Script form: "IfParam &lt;operand&gt; &lt;operator&gt; &lt;integer&gt;". It compares a
        /// parameter read from the arguments with a fixed integer. A false result stops the script
        /// in plain mode and opens a skip in switch mode. The running value is left untouched.
        /// </summary>
        class IfParam : CommandBase
        {
            ParameterOperandType operandType;
            FilterOperatorType operatorType;
            int operand2;

            public IfParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                operandType = (ParameterOperandType)Enum.Parse(typeof(ParameterOperandType), tokens[1]);
                operatorType = (FilterOperatorType)Enum.Parse(typeof(FilterOperatorType), tokens[2]);
                operand2 = int.Parse(tokens[3]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                var operand1 = AbilityCommandScript.GetParameter(operandType, args);
                return BattleAiDefault.FilterOperatorFunction(operand1, operatorType, operand2);
            }
        }

        /// <summary>
        /// Script form: "IfValueParam &lt;operator&gt; &lt;operand&gt; [factor]". The operator
        /// comes before the operand here, the reverse of IfParam.
        /// </summary>
        class IfValueParam : CommandBase
        {
            FilterOperatorType operatorType;
            ParameterOperandType operandType;
            float mulValue = 1f;
           
            public IfValueParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                operatorType = (FilterOperatorType)Enum.Parse(typeof(FilterOperatorType), tokens[1]);
                operandType = (ParameterOperandType)Enum.Parse(typeof(ParameterOperandType), tokens[2]);

                //まれに倍率を指定したい時がある
                if (tokens.Length >= 4)
                {
                    mulValue = float.Parse(tokens[3]);
                }
            }

            public override bool Execute(ref float value, params object[] args)
            {
                var operand1 = AbilityCommandScript.GetParameter(operandType, args);
                // The running value is the left side of the comparison. Both sides are truncated
                // to int, so a value of 49.9 with a parameter of 100 and a factor of 0.5 compares
                // 49 against 50.
                return BattleAiDefault.FilterOperatorFunction((int)value, operatorType, (int)(operand1 * mulValue));
            }
        }

        /// <summary>
        /// Script form: "IfDamageType &lt;name&gt;". It matches the skill in args[2] by the enum
        /// name of its damage type. The comparison is case-sensitive, and args must have at least
        /// three entries.
        /// </summary>
        class IfDamageType : CommandBase
        {
            string type;

            public IfDamageType(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                type = tokens[1];
            }

            public override bool Execute(ref float value, params object[] args)
            {
                if (args[2] == null)
                {
                    return false;
                }

                BattleSkillModel skill;
                // Both a live BattleSkill and a bare BattleSkillModel are accepted. Any other type
                // fails the check.
                if (args[2] is BattleSkill)
                {
                    skill = ((BattleSkill)args[2]).Model;
                }
                else if(args[2] is BattleSkillModel)
                {
                    skill = (BattleSkillModel)args[2];
                }
                else
                {
                    return false;
                }

                return type == skill.Data.damage_type.ToString();
            }
        }

        /// <summary>
        /// Script form: "IfStatus &lt;status&gt; &lt;paramType&gt; &lt;a&gt; &lt;b&gt; &lt;n&gt;
        /// [self]". It rolls whether a status takes hold on a character. Tokens 3 to 5 must be
        /// present. TryParse writes 0 when one of them is not a number, so the initial values below
        /// are replaced in every case.
        /// </summary>
        class IfStatus : CommandBase
        {
            bool isSelf;
            SkillModule.ReferencedParameterType paramType;
            StatusType statusType;

            float a = 1.0f;
            float b = 750.0f;
            //pow
            float n = 0.5f;

            public IfStatus(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                statusType = (StatusType)Enum.Parse(typeof(StatusType), tokens[1]);
                paramType = (SkillModule.ReferencedParameterType)Enum.Parse(typeof(SkillModule.ReferencedParameterType), tokens[2]);
                float.TryParse(tokens[3], out a);
                float.TryParse(tokens[4], out b);
                float.TryParse(tokens[5], out n);

                isSelf = Array.FindIndex(tokens, str => str.ToLower() == "self") >= 0;
            }

            public override bool Execute(ref float value, params object[] args)
            {
                BattleCharacter param = null;
                // "self" checks args[0], otherwise args[1] is checked. A missing or non-character
                // target fails the check instead of throwing.
                if (isSelf)
                {
                    if (args.Length >= 1 && args[0] is BattleCharacter)
                    {
                        param = (BattleCharacter)args[0];
                    }
                }
                else
                {
                    if (args.Length >= 2 && args[1] is BattleCharacter)
                    {
                        param = (BattleCharacter)args[1];
                    }
                }
                if (param == null)
                {
                    return false;
                }

                // The chance is worked out from the target's own parameters, chosen by paramType
                // and shaped by a, b and n. It is then judged against that target's status
                // resistances and abilities.
                var successProbability = param.Model.Param.CalcStatusProbability(this.paramType, this.a, this.b, this.n);
                return param.Model.Param.JudgeStatus(statusType, successProbability, false, param.Model.AbilityList, param.Model.Param);
            }
        }

        /// <summary>
        /// Script form: "AddStatus &lt;status&gt; [self]". It gives the status, with value 1, to
        /// args[0] for self or args[1] otherwise, and marks the owning ability's SourceCharacter as
        /// its source. It returns true even when no target is found, so it never stops the script.
        /// </summary>
        class AddStatus : CommandBase
        {
            StatusType statusType;
            bool isSelf;

            public AddStatus(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                statusType = (StatusType)Enum.Parse(typeof(StatusType), tokens[1]);

                isSelf = Array.FindIndex(tokens, str => str.ToLower() == "self") >= 0;
            }

            public override bool Execute(ref float value, params object[] args)
            {
                BattleCharacter param = null;
                if(isSelf)
                {
                    if (args.Length >= 1 && args[0] is BattleCharacter)
                    {
                        param = (BattleCharacter)args[0];
                    }
                }
                else
                {
                    if (args.Length >= 2 && args[1] is BattleCharacter)
                    {
                        param = (BattleCharacter)args[1];
                    }
                }
                if (param != null)
                {
                    // The status is added before the Sanctuary test. When Sanctuary applies, only
                    // the OnSendAbility notification is skipped.
                    var ability = param.AbilityCollection.AddAbility(statusType, owner.owner.SourceCharacter, 1);

                    //GoodじゃなくてSanctuaryが付いていたら状態異常耐性発動
                    if (ability.isGood == false && ability.IsNeutral == false
                        && param.AbilityCollection.GetAbility(StatusType.Sanctuary) != null)
                    {
                        return true;
                    }
                    
                    if (param.OnSendAbility != null)
                    {
                        param.OnSendAbility(param, statusType, ability.GroupId, ability.Value);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Script form: "IfNormalAttack &lt;true|false&gt;". bool.TryParse ignores letter case and
        /// leaves the flag false for any other word. Only a BattleSkill in args[2] counts, and a
        /// bare skill model fails the check.
        /// </summary>
        class IfNormalAttack : CommandBase
        {
            bool flag;

            public IfNormalAttack(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                bool.TryParse(tokens[1], out flag);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                if (args[2] == null)
                {
                    return false;
                }

                BattleSkill skill;
                if (args[2] is BattleSkill)
                {
                    skill = (BattleSkill)args[2];
                }
                else
                {
                    return false;
                }

                return skill.IsNormal == flag;
            }
        }

        /// <summary>
        /// Script form: "InstantElement &lt;element&gt;". It sets the element override on args[0]'s
        /// parameters, and fails when args[0] is not a character.
        /// </summary>
        class InstantElement : CommandBase
        {
            ElementType element;

            public InstantElement(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                element = (ElementType)Enum.Parse(typeof(ElementType), tokens[1]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                if(args.Length < 1 || !(args[0] is BattleCharacter))
                {
                    return false;
                }

                BattleCharacter param = null;
                param = (BattleCharacter)args[0];
                param.Model.Param.InstantElement = element;

                return true;
            }
        }

        /// <summary>
        /// Script form: "InstantRace &lt;race&gt;". It sets the race override on args[0]'s
        /// parameters, and fails when args[0] is not a character.
        /// </summary>
        class InstantRace : CommandBase
        {
            RaceType race;

            public InstantRace(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                race = (RaceType)Enum.Parse(typeof(RaceType), tokens[1]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                if (args.Length < 1 || !(args[0] is BattleCharacter))
                {
                    return false;
                }

                BattleCharacter param = null;
                param = (BattleCharacter)args[0];
                param.Model.Param.InstantRace = race;

                return true;
            }
        }

        /// <summary>
        /// Script form: "ChangeMaxParam &lt;Hp|Mp&gt; [changeType] [number]". It has two modes.
        /// Without the number token, End mode rebuilds the maximum from the base value plus every
        /// other ability's effect. With it, Set mode applies changeType and the number to the
        /// current maximum. changeType defaults to Add when its token is missing.
        /// </summary>
        class ChangeMaxParam : CommandBase
        {
            Type type;
            ExecuteStatus executeStatus;
            ChangeType changeType;
            int targetValue;

            enum ExecuteStatus
            {
                Set,
                End,
            }

            enum Type
            {
                Hp,
                Mp,
            }

            public ChangeMaxParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                type = (Type)Enum.Parse(typeof(Type), tokens[1]);
                // End is the default. Only the presence of tokens[3] switches this command to Set
                // mode.
                executeStatus = ExecuteStatus.End;

                if (tokens.Length > 2)
                {
                    changeType = (ChangeType)Enum.Parse(typeof(ChangeType), tokens[2]);
                }
                if (tokens.Length > 3)
                {
                    //0だったら数式を反映してはいけないので
                    targetValue = int.Parse(tokens[3]);

                    //コマンドを最後までする場合はvalueを使ってやれるだけ、Scoreの補正タイミングで計算させる
                    executeStatus = ExecuteStatus.Set;
                }
            }

            public override bool Execute(ref float value, params object[] args)
            {
                BattleCharacter character = null;
                FinalParameter param = null;

                if (args[0] is BattleCharacter)
                {
                    character = (BattleCharacter)args[0];
                    param = character.Model.Param;
                }
                else
                {
                    param = (FinalParameter)args[0];
                }

                if (param == null)
                {
                    return false;
                }

                // A positive running value overrides the number from the script, truncated, so
                // 150.7 becomes 150. The override is stored in the field and is still in place on
                // later calls where the value is not positive.
                if (value > 0)
                {
                    targetValue = (int)value;
                }

                switch (type)
                {
                    case Type.Hp:
                        if (executeStatus == ExecuteStatus.End)
                        {
                            //パラメータをコピーして効果反映前にして。効果だけを他のABに反映する
                            if (character != null)
                            {
                                // Works on a copy whose maximum is put back to the fixed base.
                                // Every ability except the owner then applies its effect to the
                                // copy, which keeps this ability's own effect out of the rebuilt
                                // maximum. Only the result is written back to the real parameters.
                                var copy = new FinalParameter(param);
                                copy.MaxHp = param.fixedBaseParam.MaxHp;

                                for (int i = 0; i < character.AbilityCollection.AbilityList.Count; i++)
                                {
                                    var ab = character.AbilityCollection.AbilityList[i];
                                    if (ab != owner.owner)
                                    {
                                        ab.OnUpdateParam(copy);
                                    }
                                }

                                //必要ならば反映する
                                param.SetMaxHpBySkill(copy.MaxHp, false);
                            }
                            else
                            {
                                // With only a FinalParameter and no character there are no
                                // abilities to replay, so the skill-driven maximum is reset
                                // instead.
                                param.ResetMaxHpBySkill();
                            }
                        }
                        else
                        {
                            //効果反映しなくて値だけ欲しい場合はここ
                            param.isLockMaxParamRounding = true;
                            // Set mode locks rounding of the maximum until Execute clears the lock
                            // at the end of the script. The new maximum comes from the clamped
                            // ChangeValue below, so it is never below 1.
                            param.SetMaxHpBySkill(ChangeValue(changeType, param.MaxHp, targetValue), true);
                        }
                        break;
                    case Type.Mp:
                        if (executeStatus == ExecuteStatus.End)
                        {
                            //パラメータをコピーして効果反映前にして。効果だけを他のABに反映する
                            if (character != null)
                            {
                                var copy = new FinalParameter(param);
                                copy.MaxMp = param.fixedBaseParam.MaxMp;

                                for (int i = 0; i < character.AbilityCollection.AbilityList.Count; i++)
                                {
                                    var ab = character.AbilityCollection.AbilityList[i];
                                    if (ab != owner.owner)
                                    {
                                        ab.OnUpdateParam(copy);
                                    }
                                }

                                //必要ならば反映する
                                param.SetMaxMpBySkill(copy.MaxMp, false);
                            }
                            else
                            {
                                //キャラクター以外の関数で使われず問題ない
                                param.ResetMaxMpBySkill();
                            }
                        }
                        else
                        {
                            //効果反映しなくて値だけ欲しい場合はここ
                            param.isLockMaxParamRounding = true;
                            param.SetMaxMpBySkill(ChangeValue(changeType, param.MaxMp, targetValue), true);
                        }
                        break;
                    default:
                        return false;
                }

                if (character != null)
                {
                    // Only a live character is told to send its new maximum values. Parameter-only
                    // calls change the numbers and nothing else.
                    character.ExecUpdateMaxParamSend();
                }

                return true;
            }

            /// <summary>
            /// Keeps a maximum at 1 or more. For example, Sub 100 from 80 gives -20, which becomes
            /// 1, and Mul by 0 also gives 1.
            /// </summary>
            protected override int ChangeValue(ChangeType changeType, int baseValue, int value)
            {
                baseValue = base.ChangeValue(changeType, baseValue, value);
                if (baseValue < 1)
                {
                    baseValue = 1;
                }

                return baseValue;
            }
        }

        /// <summary>
        /// IfParam that also puts the script into switch mode and marks the start of a case branch.
        /// </summary>
        class CaseParam : IfParam
        {
            public CaseParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool IsSwitch
            {
                get { return true; }
            }
        }

        /// <summary>
        /// IfValueParam used as a switch case.
        /// </summary>
        class CaseValueParam : IfValueParam
        {
            public CaseValueParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool IsSwitch
            {
                get { return true; }
            }
        }

        /// <summary>
        /// IfDamageType used as a switch case.
        /// </summary>
        class CaseDamageType : IfDamageType
        {
            public CaseDamageType(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool IsSwitch
            {
                get { return true; }
            }
        }

        /// <summary>
        /// IfStatus used as a switch case, so the status roll happens again each time this case is
        /// reached.
        /// </summary>
        class CaseStatus : IfStatus
        {
            public CaseStatus(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool IsSwitch
            {
                get { return true; }
            }
        }

        /// <summary>
        /// IfNormalAttack used as a switch case.
        /// </summary>
        class CaseNormalAttack : IfNormalAttack
        {
            public CaseNormalAttack(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool IsSwitch
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Ends the current case branch in switch mode. Its presence alone turns on switch mode,
        /// and its Execute is not called by ExecuteSwitch.
        /// </summary>
        class Break : CommandBase
        {
            public override bool IsSwitch
            {
                get { return true; }
            }

            public Break(AbilityCommandScript owner, string[] tokens) : base(owner, tokens) { }

            public override bool Execute(ref float value, params object[] args)
            {
                return true;
            }
        }

        /// <summary>
        /// Script form: "SetParam &lt;stat&gt; [changeType] [number]". It changes one battle stat
        /// on args[0]'s parameters. The number is read only when tokens[3] is present and otherwise
        /// stays 0. Unlike ChangeMaxParam, no lower limit is applied. For example, Atk 120 with Mul
        /// 125 gives 150.
        /// </summary>
        class SetParam : CommandBase
        {
            Type type;
            ChangeType changeType;
            int targetValue;

            enum Type
            {
                Atk,
                MAtk,
                Def,
                MDef,
                Speed,
                Dodge,
                MHeal,
                Accuracy,
                Critical,
            }

            public SetParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                type = (Type)Enum.Parse(typeof(Type), tokens[1]);

                if (tokens.Length > 2)
                {
                    changeType = (ChangeType)Enum.Parse(typeof(ChangeType), tokens[2]);
                }
                if (tokens.Length > 3)
                {
                    targetValue = int.Parse(tokens[3]);
                }
            }

            public override bool Execute(ref float value, params object[] args)
            {
                BattleCharacter character = null;
                FinalParameter param = null;

                if (args[0] is BattleCharacter)
                {
                    character = (BattleCharacter)args[0];
                    param = character.Model.Param;
                }
                else
                {
                    param = (FinalParameter)args[0];
                }

                if(param == null)
                {
                    return false;
                }

                // A positive running value replaces the script number, truncated, and stays stored
                // for later calls, the same as in ChangeMaxParam.
                if (value > 0)
                {
                    targetValue = (int)value;
                }

                switch (type)
                {
                    case Type.Atk:
                        param.Atk = ChangeValue(changeType, param.Atk, targetValue);
                        break;
                    case Type.MAtk:
                        param.MAtk = ChangeValue(changeType, param.MAtk, targetValue);
                        break;
                    case Type.Def:
                        param.Def = ChangeValue(changeType, param.Def, targetValue);
                        break;
                    case Type.MDef:
                        param.MDef = ChangeValue(changeType, param.MDef, targetValue);
                        break;
                    case Type.Speed:
                        param.Speed = ChangeValue(changeType, param.Speed, targetValue);
                        break;
                    // The explicit float casts choose the float ChangeValue for Dodge, Accuracy
                    // and Critical, so these stats keep fractions. The other stats are passed as
                    // they are.
                    case Type.Dodge:
                        param.Dodge = ChangeValue(changeType, param.Dodge, (float)targetValue);
                        break;
                    case Type.MHeal:
                        param.MHeal = ChangeValue(changeType, param.MHeal, targetValue);
                        break;
                    case Type.Accuracy:
                        param.Accu = ChangeValue(changeType, param.Accu, (float)targetValue);
                        break;
                    case Type.Critical:
                        param.Crit = ChangeValue(changeType, param.Crit, (float)targetValue);
                        break;
                    default:
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Base for commands that name a script variable in tokens[1]. Registering the name at
        /// parse time means any two commands using the same name share one slot, starting at 0.
        /// </summary>
        abstract class VariableBase : CommandBase
        {
            protected string varKey;

            public VariableBase(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                varKey = tokens[1];

                if (!owner.scriptVariableList.ContainsKey(varKey))
                {
                    owner.scriptVariableList.Add(varKey, 0);
                }
            }
        }

        /// <summary>
        /// Adds the change type from tokens[2] (Add, Mul, Replace or Sub) for commands that write a
        /// variable or the value.
        /// </summary>
        abstract class SetVariableBase : VariableBase
        {
            protected ChangeType changeType;

            public SetVariableBase(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                changeType = (ChangeType)Enum.Parse(typeof(ChangeType), tokens[2]);
            }
        }

        /// <summary>
        /// Script form: "SetVariable &lt;name&gt; &lt;changeType&gt; &lt;number&gt;". For example,
        /// "SetVariable hits Add 1" raises hits by 1 on every run, and the total carries over
        /// between Execute calls.
        /// </summary>
        class SetVariable : SetVariableBase
        {
            float calValue;

            public SetVariable(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                calValue = float.Parse(tokens[3]);
            }

            public override bool Execute(ref float value, params object[] args)
            {
                owner.scriptVariableList[varKey] = ChangeValue(changeType, owner.scriptVariableList[varKey], calValue);
                return true;
            }
        }

        /// <summary>
        /// Script form: "SetVariableParam &lt;name&gt; &lt;changeType&gt; &lt;operand&gt;
        /// [source]". It combines the variable with a parameter read from the arguments, or from
        /// the source character.
        /// </summary>
        class SetVariableParam : SetVariableBase
        {
            ParameterOperandType operandType;
            bool isSource;

            public SetVariableParam(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                operandType = (ParameterOperandType)Enum.Parse(typeof(ParameterOperandType), tokens[3]);
                isSource = Array.FindIndex(tokens, str => str.ToLower() == "source") >= 0;
            }

            public override bool Execute(ref float value, params object[] args)
            {
                owner.scriptVariableList[varKey] = ChangeValue(changeType, owner.scriptVariableList[varKey], GetValueParam(isSource, operandType, args));
                return true;
            }
        }

        /// <summary>
        /// Script form: "SetVariableValue &lt;name&gt; &lt;changeType&gt;". It combines the
        /// variable with the current running value.
        /// </summary>
        class SetVariableValue : SetVariableBase
        {
            public SetVariableValue(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            { }

            public override bool Execute(ref float value, params object[] args)
            {
                owner.scriptVariableList[varKey] = ChangeValue(changeType, owner.scriptVariableList[varKey], value);
                return true;
            }
        }

        /// <summary>
        /// Script form: "SetVariables &lt;name&gt; &lt;changeType&gt; &lt;other&gt;". Only
        /// tokens[1] names are registered, so &lt;other&gt; must be declared as the first name of
        /// some variable command in this script, or the lookup throws KeyNotFoundException.
        /// </summary>
        class SetVariables : SetVariableBase
        {
            string targetVarKey;

            public SetVariables(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                targetVarKey = tokens[3];
            }

            public override bool Execute(ref float value, params object[] args)
            {
                owner.scriptVariableList[varKey] = ChangeValue(changeType, owner.scriptVariableList[varKey], owner.scriptVariableList[targetVarKey]);
                return true;
            }
        }

        /// <summary>
        /// Script form: "SetValueVariable &lt;name&gt; &lt;changeType&gt;". It applies the variable
        /// to the running value. For example, a value of 200 with Mul and a variable of 50 gives
        /// 100.
        /// </summary>
        class SetValueVariable : SetVariableBase
        {
            public SetValueVariable(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            { }

            public override bool Execute(ref float value, params object[] args)
            {
                value = ChangeValue(changeType, value, owner.scriptVariableList[varKey]);
                return true;
            }
        }

        /// <summary>
        /// Script form: "IfVariable &lt;name&gt; &lt;operator&gt; &lt;other&gt;". Both variables
        /// are truncated to int before the comparison, and &lt;other&gt; must be registered in the
        /// same way as for SetVariables.
        /// </summary>
        class IfVariable : VariableBase
        {
            FilterOperatorType operatorType;
            string operandKey;

            public IfVariable(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            {
                operatorType = (FilterOperatorType)Enum.Parse(typeof(FilterOperatorType), tokens[2]);
                operandKey = tokens[3];
            }

            public override bool Execute(ref float value, params object[] args)
            {
                return BattleAiDefault.FilterOperatorFunction((int)owner.scriptVariableList[varKey], operatorType, (int)owner.scriptVariableList[operandKey]);
            }
        }

        /// <summary>
        /// Copies a variable into the owning ability's life HP value. The owner must be a
        /// CustomAbility, or the cast throws.
        /// </summary>
        class SetLifeHpValueVariable : VariableBase
        {
            public SetLifeHpValueVariable(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            { }

            public override bool Execute(ref float value, params object[] args)
            {
                var ab = (CustomAbility)owner.owner;
                ab.life_hp_value = owner.scriptVariableList[varKey];
                return true;
            }
        }

        /// <summary>
        /// Replaces the running value with what the owning CustomAbility's DamageLifeHpValue
        /// returns for it. It takes no variable name, so tokens after the command name are ignored.
        /// </summary>
        class DamageLifeHpValue : CommandBase
        {
            public DamageLifeHpValue(AbilityCommandScript owner, string[] tokens) : base(owner, tokens)
            { }

            public override bool Execute(ref float value, params object[] args)
            {
                var ab = (CustomAbility)owner.owner;
                value = ab.DamageLifeHpValue(value);
                return true;
            }
        }
    }
}
