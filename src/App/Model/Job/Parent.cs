/*
 * Serializable pair of a parent job id and level, with no behavior.
 */
using System;

namespace App.Model.Job
{
    [Serializable]
    public class Parent : ModelBase
    {
        public Int32 parent_id;
        public Int32 parent_level;

        public Parent()
        {
        }
    }
}
