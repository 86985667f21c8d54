/*
 * Base for views that read a single value, from the path held in BindPath.
 */
using App.Util;
using App.Model;

namespace App.View.Common.Bind
{
    public class BindSingleView : ViewBase
    {
        public string BindPath;
    }
}
