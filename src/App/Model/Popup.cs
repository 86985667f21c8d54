/*
 * Model of a popup with a resource id and a link.
 */
namespace App.Model
{
    public class Popup : ModelBase
    {
        public string resource_id;
        public string url;
    }
}
