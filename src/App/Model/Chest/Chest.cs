/*
 * Chest extends Salary with an open status and a master record that is resolved lazily. The Master
 * getter looks up the Chest master by chestId through MasterCacher, and fetches it again whenever
 * the cached record's id no longer matches chestId.
 */
using App.Model.Master;
using BattleServer.Shared.Logic;

namespace App.Model.Chest
{
    public class Chest : Salary //宝箱情報
    {
        // XLSのシートのリソースID
        public const string resourceId = "oibnd00601";

        public enum ChestStatus
        {
            init = 0,             //未開封
            open = 1,            //開封済
        };

        public ChestStatus status;

        private App.Model.Master.Chest master;

        [JsonFx.JsonIgnore]
        public Master.Chest Master
        {
            get
            {
                if (master == null || master.id != chestId)
                {
                    master = MasterCacher<ChestCacher, Master.Chest>.Instance().FindFromID(chestId);
                }
                return master;
            }
            set
            {
                master = value;
            }
        }
    }
}
