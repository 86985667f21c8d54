/*
 * Bundles a format string, a localization key and a value string, which the constructor sets
 * together, for building a skill label.
 */
namespace App.Model
{
    //ステータスから、サブ/一緒に装備しているスキルの効果を表示するためのラベル情報（字）
    public class SkillLabelInfo:ModelBase
    {
        public string format;       //どういう風の表示にするか
        public string localizeKey;  //状態
        public string value;        //補正値やパラメータなど

        public SkillLabelInfo(string format, string localizeKey,string value)
        {
            this.format = format;
            this.localizeKey = localizeKey;
            this.value = value;
        }
    }
}
