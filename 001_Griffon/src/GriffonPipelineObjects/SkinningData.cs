/*
 * Plain data classes for skeletal animation, filled by SkinningDataReader. They hold named clips
 * of per-bone keyframes, plus the pose, hierarchy and bone-name tables.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GriffonPipelineObjects
{
    // Skeleton and clips of a skinned model, found in Model.Tag
    public class SkinningData
    {
        public Dictionary<string, AnimationData> AnimationClips;
        public List<Matrix> BindPose;
        public List<Matrix> InverseBindPose;
        public List<int> SkeletonHierarchy;
        public Dictionary<string, int> BoneIndices;
    }

    public class AnimationData
    {
        public TimeSpan Duration;
        public int BoneCount;
        // sorted by time
        public List<Keyframe> Keyframes;
    }

    public class Keyframe
    {
        /// <summary>
        /// Index of the bone that this transform applies to.
        /// </summary>
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }
}
