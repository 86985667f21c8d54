/*
 * Serializable pair of a ratio and a colour, editable in the Unity inspector.
 */
using System;
using UnityEngine;

namespace App.View.Battle
{
    [System.Serializable]
    public class KeyColor
    {
        public float ratio;

        public Color color;
    }
}
