/*
 * Data holder that pairs a path string with an integer capacity.
 */
namespace App.Model.Update
{
    public class UpdateStatus : ModelBase
    {
        public string path;

        public int capacity;
    }
}
