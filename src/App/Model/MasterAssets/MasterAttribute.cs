/*
 * Class-only attribute storing a path string and a JSON class type, fixed in the constructor and
 * read-only afterwards.
 */
using UnityEngine;
using System;

namespace App.Model.MasterAssets
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MasterAttribute : Attribute
    {
        public readonly string Path = null;
        public readonly Type JsonClass = null;


        public MasterAttribute(string path, Type jsonClass)
        {
            this.Path = path;
            this.JsonClass = jsonClass;
        }
    }
}
