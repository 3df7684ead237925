/*
 * Content readers that rebuild animation and skeleton data from the binary content stream. Each
 * reads its fields in a fixed order, and every list is an Int32 count followed by that many
 * entries. The order must therefore match whatever wrote the file. SkinningDataReader reuses
 * ReadAnimation for each clip before it reads the pose, hierarchy and bone-name tables.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace GriffonPipelineObjects
{
    // Reader strings: "GriffonPipelineObjects.<Name>Reader, Griffon"
    internal class AnimationDataReader : ContentTypeReader<AnimationData>
    {
        /// <summary>
        /// Like the other two readers, this one ignores existingInstance and builds a new object on
        /// every call.
        /// </summary>
        protected override AnimationData Read(ContentReader input, AnimationData existingInstance)
        {
            return ReadAnimation(input);
        }

        internal static AnimationData ReadAnimation(ContentReader input)
        {
            AnimationData data = new AnimationData();
            // Durations and key times are stored as Int64 tick counts and turned back into
            // TimeSpan values.
            data.Duration = new TimeSpan(input.ReadInt64());
            data.BoneCount = input.ReadInt32();
            int n = input.ReadInt32();
            data.Keyframes = new List<Keyframe>(n);
            for (int i = 0; i < n; i++)
                data.Keyframes.Add(new Keyframe() { Bone = input.ReadInt32(), Time = new TimeSpan(input.ReadInt64()), Transform = input.ReadMatrix() });
            return data;
        }
    }

    internal class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            SkinningData data = new SkinningData();
            int n = input.ReadInt32();
            data.AnimationClips = new Dictionary<string, AnimationData>(n);
            for (int i = 0; i < n; i++)
            {
                string nom = input.ReadString();
                // A repeated clip name does not throw, because the indexer keeps the last value
                // read. Repeated bone names below behave the same way.
                data.AnimationClips[nom] = AnimationDataReader.ReadAnimation(input);
            }
            data.BindPose = ReadMatrices(input);
            data.InverseBindPose = ReadMatrices(input);
            n = input.ReadInt32();
            data.SkeletonHierarchy = new List<int>(n);
            for (int i = 0; i < n; i++)
                data.SkeletonHierarchy.Add(input.ReadInt32());
            n = input.ReadInt32();
            data.BoneIndices = new Dictionary<string, int>(n);
            for (int i = 0; i < n; i++)
            {
                string nom = input.ReadString();
                data.BoneIndices[nom] = input.ReadInt32();
            }
            return data;
        }

        /// <summary>
        /// Used for both pose lists. A count of 0 gives an empty list.
        /// </summary>
        private static List<Matrix> ReadMatrices(ContentReader input)
        {
            int n = input.ReadInt32();
            List<Matrix> list = new List<Matrix>(n);
            for (int i = 0; i < n; i++)
                list.Add(input.ReadMatrix());
            return list;
        }
    }

    internal class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            CustomAvatarAnimationData data = new CustomAvatarAnimationData();
            // Each keyframe has the same layout as in ReadAnimation, but this data has no bone
            // count.
            data.Length = new TimeSpan(input.ReadInt64());
            int n = input.ReadInt32();
            data.Keyframes = new List<AvatarKeyFrame>(n);
            for (int i = 0; i < n; i++)
                data.Keyframes.Add(new AvatarKeyFrame() { Bone = input.ReadInt32(), Time = new TimeSpan(input.ReadInt64()), Transform = input.ReadMatrix() });
            return data;
        }
    }
}
