using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Griffon
{
    // Keyframed custom avatar animation (71 avatar bones)
    public class AvatarAnime : IAvatarAnim, IDeletable
    {
        /// <summary>
        /// Getter and setter only; no other code runs when immortal changes.
        /// </summary>
        private bool d6Immortal;
        public bool immortal
        {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }
        // the AvatarAnimator's own copy, playing the keyframes of the animation it was given
        public bool customTarget;
        public string Nom { get; set; }
        public TimeSpan length { get; set; }
        private List<AvatarKeyFrame> keyframes;
        /// <summary>
        /// Indexed by each keyframe's Bone, so a Bone outside 0..70 throws once playback reaches
        /// that key.
        /// </summary>
        private Matrix[] bones = new Matrix[71];
        private int keyNum;
        private TimeSpan position;

        public AvatarAnime()
        {
            Rewind();
        }
        /// <summary>
        /// The Keyframes setter calls Rewind, so a new animation starts at the rest pose at time
        /// zero.
        /// </summary>
        public AvatarAnime(TimeSpan length, List<AvatarKeyFrame> keyframes, string path)
        {
            this.length = length;
            Keyframes = keyframes;
            Nom = path;
        }

        public List<AvatarKeyFrame> Keyframes
        {
            get { return keyframes; }
            set
            {
                keyframes = value;
                Rewind();
            }
        }
        public IList<Matrix> bonetransforms { get { return bones; } }
        public AvatarExpression Expression { get { return new AvatarExpression(); } }
        public virtual bool isCustom { get { return true; } }

        // Setting the position plays the keyframes up to it (from the start when going back)
        public TimeSpan CurrentPosition
        {
            get { return position; }
            set
            {
                // Bones only move forward through the keys, so going back restarts from the rest
                // pose and replays up to the new time.
                if (value < position)
                    Rewind();
                position = value;
                if (keyframes == null)
                    return;
                // Assumes keyframes sorted by Time: playback stops at the first key later than
                // position, so a key stored after it waits even if its time has passed.
                while (keyNum < keyframes.Count && keyframes[keyNum].Time <= position)
                {
                    bones[keyframes[keyNum].Bone] = keyframes[keyNum].Transform;
                    keyNum++;
                }
            }
        }

        public void Update(TimeSpan timeSpan, bool loop)
        {
            TimeSpan time = position + timeSpan;
            if (time >= length)
            {
                // Example: length 2 s, position 1.5 s, step 1 s with loop gives 0.5 s. A zero
                // length would make the modulo divide by zero.
                if (loop && length > TimeSpan.Zero)
                    time = TimeSpan.FromTicks(time.Ticks % length.Ticks);
                else
                    time = length;
            }
            CurrentPosition = time;
        }

        private void Rewind()
        {
            for (int bone = 0; bone < bones.Length; bone++)
                bones[bone] = Matrix.Identity;
            keyNum = 0;
            position = TimeSpan.Zero;
        }

        public void Delete()
        {
            // Afterwards position still moves but the bones stay as they are.
            keyframes = null;
        }
    }

    // Preset avatar animation; the stand-in GamerServices holds no preset data, so it keeps the rest pose
    internal class AvatarBaseAnime : AvatarAnime
    {
        public AvatarBaseAnime(AvatarAnimationPreset preset)
            : base(TimeSpan.Zero, null, preset.ToString())
        {
        }

        public override bool isCustom { get { return false; } }
    }
}
