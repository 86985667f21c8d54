/*
 * A Unity asset of transform offsets for artifacts, looked up either by artifact sub type or by a
 * combination of position and size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Model.Master;

namespace App.Model
{
    public class GachaArtifactOffset : ScriptableObject
    {
        [Serializable]
        public class OffsetBySubType
        {
            public Master.Artifact.SubType subType;
            public Offset offset;
        }

        [Serializable]
        public class OffsetByPosition
        {
            public Master.Artifact.Position position;
            public Master.Artifact.ArtifactSize size;
            public Offset offset;
        }

        /// <summary>
        /// The defaults set position and rotation to zero and scale to one.
        /// </summary>
        [Serializable]
        public class Offset
        {
            public Vector3 localPosition = Vector3.zero;
            public Vector3 localRotation = Vector3.zero;
            public Vector3 localScale = Vector3.one;
        }

        public List<OffsetBySubType> subTypes = new List<OffsetBySubType>();
        public List<OffsetByPosition> positions = new List<OffsetByPosition>();
    }
}
