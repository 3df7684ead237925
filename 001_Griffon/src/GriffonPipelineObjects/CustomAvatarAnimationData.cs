/*
 * Plain holder for an avatar animation's length and keyframes, filled by its reader.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace GriffonPipelineObjects
{
    public class CustomAvatarAnimationData
    {
        public TimeSpan Length;
        public List<AvatarKeyFrame> Keyframes;
    }
}
