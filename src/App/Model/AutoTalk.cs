/*
 * Plain data record holding an id, a type, a name and text content.
 */
namespace App.Model
{
    public class AutoTalk : ModelBase
    {
        public string id;
        public AutoTalkType type;
        public string name;
        public string content;
    }
}
