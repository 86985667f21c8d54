/*
 * Base for views that read several values, one for each path listed in BindPaths.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App.View.Common.Bind
{
    public class BindMultiView :  ViewBase
    {
        public List<string> BindPaths;
    }
}
