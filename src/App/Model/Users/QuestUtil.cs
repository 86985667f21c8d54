/*
 * Navigates the quest hierarchy of world, area group by grade, area and stage, using the stage
 * master to learn each stage's area, world and grade. The lookup helpers resolve a single stage,
 * world or area by stage id and return null when a level is missing. FindLatestWorld picks the
 * highest normal world id. FindNewestStage searches from the end of each array for the last world,
 * area and stage that pass the mode and closable filters in the private helpers.
 */
using System;
using System.Linq;

using BattleServer.Shared.Logic;

using App.Model.Quest;

using BattleServer.Shared.Model;

using BattleServer.Shared.UnityWrap;

namespace App.Model.Users
{
    public static class QuestUtil
    {
        /// <summary>
        /// Gets the stage's area and grade from the master, matches the world by the area's
        /// world_id, and then delegates to the overload below.
        /// </summary>
        public static Quest.Stage FindStage(int stageId, World[] worlds)
        {
            var master = MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(stageId);

            var area = master.area;
            var grade = master.grade;

            //ワールド
            var world = Array.Find(worlds, a => a.world_id == area.world_id);

            //データがない場合は死ぬ
            if (world == null)
            {
                return null;
            }

            return FindStage(stageId, grade, area.id, world);
        }

        /// <summary>
        /// Missing groups and areas are logged and return null. A missing stage in a found area
        /// returns null without logging.
        /// </summary>
        public static Quest.Stage FindStage(int stageId, Master.StageGradeType grade, int areaId, World world)
        {
            //難度
            var areaGroup = Array.Find(world.area_groups, a => a.grade == grade);
            //データがない場合は死ぬ
            if (areaGroup == null)
            {
                DebugWrap.LogError(string.Format("group not fount\nstageId={0}\ngrage={1}\nareaId={2}", stageId, grade.ToString(), areaId));
                return null;
            }

            //マップ
            var area = Array.Find(areaGroup.areas, a => a.area_id == areaId);
            if (area == null)
            {
                DebugWrap.LogError(string.Format("area not fount\nstageId={0}\ngrage={1}\nareaId={2}", stageId, grade.ToString(), areaId));
                return null;
            }

            return Array.Find(area.stages, a => a.stage_id == stageId);
        }

        /// <summary>
        /// Guards both a missing master and a missing area before matching world_id.
        /// </summary>
        public static World FindWorldWithStageId(int stageId, World[] worlds)
        {
            var master = MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(stageId);
            if (master == null)
            {
                return null;
            }
            var area = master.area;
            if (area == null)
            {
                return null;
            }
            var areaId = master.area.world_id;

            return worlds.FirstOrDefault(a => a.world_id == areaId);
        }

        /// <summary>
        /// Flattens every area of every grade in every world. The first match in world and group
        /// order wins when an area id appears under more than one grade.
        /// </summary>
        public static Area FindAreaWithStageId(int stageId, World[] worlds)
        {
            var master = MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(stageId);
            var areaId = master.area_id;

            var areaGroups = worlds.SelectMany(world => world.area_groups).ToArray();
            var areas = areaGroups.SelectMany(group => group.areas).ToArray();
            
            return areas.FirstOrDefault(area => area.area_id == areaId);
        }

        /// <summary>
        /// Excludes event, adventure, weekly and labyrinth worlds. Max throws when no world is
        /// left, and First then returns the world with that id.
        /// </summary>
        public static World FindLatestWorld(World[] worlds)
        {
            var max = worlds.Where(world => 
                !world.IsEventWorld && 
                !world.IsAdventureMap && 
                !world.IsWeekWorld &&
                !world.IsLabyrinthWorld
                ).Select(world => world.world_id).Max();

            return worlds.First(a => a.world_id == max);
        }

        /// <summary>
        /// true maps to only closable stages and false to only non-closable ones.
        /// </summary>
        public static Stage FindNewestStage(QuestMode[] modes, World[] worlds, bool canClose)
        {
            return FindNewestStage(modes, worlds, canClose ? CloseMatchSelectType.yes : CloseMatchSelectType.no);
        }

        /// <summary>
        /// The last world with a qualifying area wins. FindNewestArea runs again on that world to
        /// get the area, whose last qualifying stage is returned.
        /// </summary>
        public static Stage FindNewestStage(QuestMode[] modes, World[] worlds, CloseMatchSelectType canClose = CloseMatchSelectType.whichever)
        {
            //ワールド
            var world = Array.FindLast(worlds, a => FindNewestArea(a.area_groups, modes, canClose) != null);
            if (world == null)
            {
                return null;
            }
            //難度
            var group = FindNewestArea(world.area_groups, modes, canClose);
            if (group == null)
            {
                return null;
            }

            //マップ
            var area = FindNewestStage(group.stages, modes, canClose);
            if (area == null)
            {
                return null;
            }
            return area;
        }

        /// <summary>
        /// Only the last area group is searched, and the last area in it with a qualifying stage is
        /// returned. An empty array makes Last throw, and the null check covers only a null last
        /// element.
        /// </summary>
        static Area FindNewestArea(AreaGroup[] areaGroups, QuestMode[] modes = null, CloseMatchSelectType canClose = CloseMatchSelectType.whichever)
        {
            //難度
            var group = areaGroups.Last();
            if (group == null)
            {
                return null;
            }

            //マップ
            return Array.FindLast(group.areas, a => FindNewestStage(a.stages, modes, canClose) != null);
        }

        /// <summary>
        /// no rejects closable stages, yes rejects non-closable ones, and whichever accepts both.
        /// With a non-empty modes array, the stage's mode must be in it; otherwise scenario and
        /// closed modes are excluded. The last stage that passes is returned.
        /// </summary>
        static Quest.Stage FindNewestStage(Quest.Stage[] stages, QuestMode[] modes = null, CloseMatchSelectType canClose = CloseMatchSelectType.whichever)
        {
            var stage = Array.FindLast(stages, _stage =>
            {
                var macterStage = MasterCacher<StageCacher, Master.Stage>.Instance().FindFromID(_stage.stage_id);
                if (macterStage.can_closed && canClose == CloseMatchSelectType.no)
                {
                    return false;
                }
                if (!macterStage.can_closed && canClose == CloseMatchSelectType.yes)
                {
                    return false;
                }

                if (modes != null && modes.Length > 0)
                {
                    return Array.IndexOf(modes, macterStage.mode) >= 0;
                }

                return (macterStage.mode != QuestMode.scenario) && !(macterStage.mode == QuestMode.closed);
            });//最近のクエスト
            return stage;
        }

    }
}
