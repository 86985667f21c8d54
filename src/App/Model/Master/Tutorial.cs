/*
 * Tutorial master row linking a progress id and trigger type to a scenario id.
 */
namespace App.Model.Master
{
    [System.Serializable]
    public class Tutorial : ModelBase
    {
        public int progress_id;
        public string scenario_id;
        public TutorialTriggerType type;

        public void Dummy()// MiniJSON.DictionaryToObject
        {

        }
    }
}
