/*
 * Loads skeletal animation clips and drives avatar poses. Animation pulls keyframe data and an
 * inverse bind pose from a content manager and registers itself in the scene's cleanSet.
 * AvatarAnimator plays IAvatarAnim clips on a fixed 71-bone skeleton. Play snapshots the pose on
 * screen and the target clip's pose at that moment. Each Update then either advances the current
 * clip and fires time-based callbacks, or cross-fades between the two snapshots over
 * blendTotalTime. Bone matrices are composed parent-to-child when asked for and cached until the
 * next Update clears the flags, so Update runs before the frame's bone queries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using GriffonPipelineObjects;
using Griffon;

namespace Griffon
{
    public class Animation : IDeletable
    {
        private bool d6Immortal;
        internal AnimationData animData;
        public string path;
        public readonly int ID;
        public bool immortal
        {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }
        public IList<Matrix> inverseBindPose;
        public voidMod endCallback;
        /// <summary>
        /// keyframes, length and boneCount all read through animData, so once Delete has set it to
        /// null these properties throw NullReferenceException.
        /// </summary>
        public List<Keyframe> keyframes { get { return animData.Keyframes; } }
        public TimeSpan length { get { return animData.Duration; } }
        public int boneCount { get { return animData.BoneCount; } }
        public List<AnimationCallback> callbackSet = new List<AnimationCallback>();

        public Animation(string animDataPath, string bindposeDataPath, SceneGraph scene)
        {
            // Both assets come from the scene's own content manager; the second constructor
            // differs only in taking the manager as an argument.
            animData = scene.Content.Load<AnimationData>(animDataPath);
            inverseBindPose = scene.Content.Load<List<Matrix>>(bindposeDataPath);
            // The shared d6.objID counter is incremented before it is read, so two Animations
            // built one after the other get consecutive ids.
            d6.objID++;
            ID = d6.objID;
            path = animDataPath;
            // Adding the clip to the scene's cleanSet makes the scene hold a reference to it
            // alongside the other objects it tracks for cleanup.
            scene.cleanSet.Add(this);
        }
        public Animation(string animDataPath, string bindposeDataPath, SceneGraph scene, ContentManager content)
        {
            animData = content.Load<AnimationData>(animDataPath);
            inverseBindPose = content.Load<List<Matrix>>(bindposeDataPath);
            d6.objID++;
            ID = d6.objID;
            path = animDataPath;
            scene.cleanSet.Add(this);
        }
        public void Delete()
        {
            // After this, keyframes, length, boneCount and anything that uses callbackSet fail
            // with null references, while path, ID and inverseBindPose keep their values.
            animData = null;
            endCallback = null;
            callbackSet.Clear();
            callbackSet.TrimExcess();
            callbackSet = null;
        }
    }

    internal class AvatarAnimator :IDeletable
    {
        // Convertir Boneindex vers nom de bone
        internal int GetBoneIndex(string nom)
        {
            // Each test lowercases nom, so matching ignores case: "Head" and "HEAD" both give 19,
            // an unknown name gives -1, and a null name throws on ToLower. Every returned index
            // lies between 0 and 70, matching the 71-entry bone arrays.
            if (nom.ToLower() == "ankleleft")
                return 11;
            if (nom.ToLower() == "ankleright")
                return 15;
            if (nom.ToLower() == "backlower")
                return 1;
            if (nom.ToLower() == "backupper")
                return 5;
            if (nom.ToLower() == "collarleft")
                return 12;
            if (nom.ToLower() == "collarright")
                return 16;
            if (nom.ToLower() == "elbowleft")
                return 25;
            if (nom.ToLower() == "fingerindex2left")
                return 51;
            if (nom.ToLower() == "fingerindex2right")
                return 56;
            if (nom.ToLower() == "fingerindex3left")
                return 61;
            if (nom.ToLower() == "fingerindex3right")
                return 66;
            if (nom.ToLower() == "fingerindexleft")
                return 37;
            if (nom.ToLower() == "fingerindexright")
                return 44;
            if (nom.ToLower() == "fingermiddle2left")
                return 52;
            if (nom.ToLower() == "fingermiddle2right")
                return 57;
            if (nom.ToLower() == "fingermiddle3left")
                return 62;
            if (nom.ToLower() == "fingermiddle3right")
                return 67;
            if (nom.ToLower() == "fingermiddleleft")
                return 38;
            if (nom.ToLower() == "fingermiddleright")
                return 45;
            if (nom.ToLower() == "fingerring2left")
                return 53;
            if (nom.ToLower() == "fingerring2right")
                return 58;
            if (nom.ToLower() == "fingerring3left")
                return 63;
            if (nom.ToLower() == "fingerring3right")
                return 68;
            if (nom.ToLower() == "fingerringleft")
                return 39;
            if (nom.ToLower() == "fingerringright")
                return 46;
            if (nom.ToLower() == "fingersmall2left")
                return 54;
            if (nom.ToLower() == "fingersmall2right")
                return 59;
            if (nom.ToLower() == "fingersmall3left")
                return 64;
            if (nom.ToLower() == "fingersmall3right")
                return 69;
            if (nom.ToLower() == "fingersmallleft")
                return 40;
            if (nom.ToLower() == "fingersmallright")
                return 47;
            if (nom.ToLower() == "fingerthumb2left")
                return 55;
            if (nom.ToLower() == "fingerthumb2right")
                return 60;
            if (nom.ToLower() == "fingerthumb3left")
                return 65;
            if (nom.ToLower() == "fingerthumb3right")
                return 70;
            if (nom.ToLower() == "fingerthumbleft")
                return 43;
            if (nom.ToLower() == "fingerthumbright")
                return 50;
            if (nom.ToLower() == "head")
                return 19;
            if (nom.ToLower() == "hipleft")
                return 2;
            if (nom.ToLower() == "hipright")
                return 3;
            if (nom.ToLower() == "kneeleft")
                return 6;
            if (nom.ToLower() == "kneeright")
                return 8;
            if (nom.ToLower() == "neck")
                return 14;
            if (nom.ToLower() == "propleft")
                return 41;
            if (nom.ToLower() == "propright")
                return 48;
            if (nom.ToLower() == "root")
                return 0;
            if (nom.ToLower() == "shoulderleft")
                return 20;
            if (nom.ToLower() == "shoulderright")
                return 22;
            if (nom.ToLower() == "specialleft")
                return 42;
            if (nom.ToLower() == "specialright")
                return 49;
            if (nom.ToLower() == "toeleft")
                return 21;
            if (nom.ToLower() == "toeright")
                return 23;
            if (nom.ToLower() == "wristleft")
                return 33;
            if (nom.ToLower() == "wristright")
                return 36;
            return -1;
        }

        private bool d6Immortal;
        public bool immortal
        {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }

        internal List<AnimationCallback> callbackSet = new List<AnimationCallback>();

        internal AvatarAnimator(IAvatarAnim startingAnimation)
        {
            // avatarBones is already allocated by its field initializer, so the starting pose can
            // be copied in here. targetAnimation stays null, so the first Update does plain
            // playback with no blend.
            currentAnimation = startingAnimation;
            currentAnimation.bonetransforms.CopyTo(avatarBones, 0);
            currentBoneTransforms = new Matrix[71];
            targetBoneTransforms = new Matrix[71];
        }

        // AvatarAnim player
        internal void Play(IAvatarAnim nextAnimation)
        {
            // sameAnim only records whether the clip being played is already current; the rewind
            // and blend below still happen in that case.
            if (currentAnimation==nextAnimation)
                sameAnim = true;
            else
                sameAnim = false;

            // Custom clips are copied into the single shared customTargetAnimation instead of
            // being used directly, so a later Play with another custom clip overwrites the
            // target's keyframes, length and name in place.
            if (nextAnimation.isCustom)
            {
                customTargetAnimation.Keyframes = nextAnimation.Keyframes;
                customTargetAnimation.length = nextAnimation.length;
                customTargetAnimation.Nom = nextAnimation.Nom;
                targetAnimation = customTargetAnimation;
            }
            else
                targetAnimation = nextAnimation;
            // Rewinding the target and oldTimePosition, and clearing every callback's done flag,
            // starts the new clip at zero with all callbacks armed again.
            targetAnimation.CurrentPosition = TimeSpan.Zero;
            oldTimePosition = TimeSpan.Zero;

            foreach (AnimationCallback callB in callbackSet)
                callB.done = false;

            // The blend runs between two snapshots: the pose on screen now, which may itself be
            // mid-blend, and the target's bone transforms at this moment. Neither array changes
            // until the next Play.
            avatarBones.CopyTo(currentBoneTransforms, 0);
            targetAnimation.bonetransforms.CopyTo(targetBoneTransforms, 0);
            blendCurrentTime = TimeSpan.Zero;
        }

        internal string GetAnimationName()
        {
            // While a blend is in progress the target's name is reported, so callers see the new
            // clip straight away.
            if (targetAnimation == null)
                return currentAnimation.Nom;
            return targetAnimation.Nom;
        }

        internal Matrix GetBoneMatrix(int boneIndex, AvatarRenderer renderer, Matrix world)
        {
            // Until the renderer's skeleton is ready, identity is returned and the cache flag
            // stays unset.
            if (renderer.State != AvatarRendererState.Ready)
                return Matrix.Identity;

            // Only Update clears this flag, so within one frame every call returns matrices built
            // with the world passed by the first call, whatever world later calls pass.
            if (boneMatrixGot)
                return boneMatrix[boneIndex];

            boneMatrixGot = true;

            IList<Matrix> bindPose = renderer.BindPose;
            IList<int> parentBones = renderer.ParentBones;

            // Bones are composed parent-first. The root uses world, and for bone b with parent p,
            // boneMatrix[b] = avatarBones[b] * bindPose[b] * boneMatrix[p]. This relies on
            // boneMatrix[p] already being filled, so every parent index must be lower than its
            // child's.
            boneMatrix[0] = avatarBones[0] * bindPose[0] * world;
            for (int bone = 1; bone < 71; bone++)
                boneMatrix[bone] = avatarBones[bone] * bindPose[bone] * boneMatrix[parentBones[bone]];

            return boneMatrix[boneIndex];
        }

        /// <summary>
        /// Same walk as GetBoneMatrix but without avatarBones, which gives each bone's bind-pose
        /// placement under world. It is cached separately through boneMatrixBaseGot.
        /// </summary>
        internal Matrix GetBoneMatrixBase(int boneIndex, AvatarRenderer renderer, Matrix world)
        {
            if (renderer.State != AvatarRendererState.Ready)
                return Matrix.Identity;

            if (boneMatrixBaseGot)
                return boneMatrixBase[boneIndex];

            boneMatrixBaseGot = true;

            IList<Matrix> bindPose = renderer.BindPose;
            IList<int> parentBones = renderer.ParentBones;

            boneMatrixBase[0] = Matrix.Multiply(bindPose[0], world);
            for (int bone = 1; bone < 71; bone++)
                boneMatrixBase[bone] = Matrix.Multiply(bindPose[bone], boneMatrixBase[parentBones[bone]]);
            return boneMatrixBase[boneIndex];
        }

        internal Quaternion getLocalQuaternion(int boneIndex, AvatarRenderer renderer)
        {
            // This passes identity as world, but if GetBoneMatrix already ran this frame, the
            // cached matrices carry that earlier call's world. Decompose returns the rotation of
            // the bone's accumulated matrix, which includes every parent's rotation, and discards
            // scale and translation.
            Matrix matrix = GetBoneMatrix(boneIndex, renderer, Matrix.Identity);
            Vector3 scale;
            Vector3 translation;
            Quaternion rotation;
            matrix.Decompose(out scale, out rotation, out translation);
            return rotation;
        }

        private void BonesToWorldSpace(AvatarRenderer renderer, Matrix[] boneToUpdate, Matrix world)
        {
            IList<Matrix> rests;
            IList<int> parentBones;

            rests = renderer.BindPose;
            parentBones = renderer.ParentBones;


            for (int i = 0; i < 71; ++i)
            {
                // Writes into the caller's array instead of the caches. A parent index of -1 makes
                // world the parent, and bones are filled in index order, as in the cached methods.
                Matrix parent = parentBones[i] != -1 ? boneToUpdate[parentBones[i]] : world;
                boneToUpdate[i] = avatarBones[i] * rests[i] * parent;
            }
        }
        /// <summary>
        /// Holds the local pose shown this frame, one matrix per bone. BoneTransforms hands out
        /// this same array, so callers see it change after each Update.
        /// </summary>
        private Matrix[] avatarBones = new Matrix[71];
        internal IList<Matrix> BoneTransforms
        {
            get
            {
                return avatarBones;
            }
        }

        private Matrix[] boneMatrix = new Matrix[71];
        private Matrix[] boneMatrixBase = new Matrix[71];
        /// <summary>
        /// Clip position at the end of the previous plain-playback Update, compared against the new
        /// position to detect a loop wrap.
        /// </summary>
        internal TimeSpan oldTimePosition = TimeSpan.Zero;
        internal bool boneMatrixGot;
        internal bool boneMatrixBaseGot;
        internal int boneMatrixGotNum;
        internal int boneMatrixBaseGotNum;

        internal AvatarAnime customTargetAnimation = new AvatarAnime() { customTarget = true };
        internal IAvatarAnim currentAnimation;
        internal IAvatarAnim targetAnimation;
        internal Matrix[] currentBoneTransforms;
        internal Matrix[] targetBoneTransforms;
        internal bool loop = true;
        /// <summary>
        /// Cross-fade length of 250 ms.
        /// </summary>
        internal TimeSpan blendTotalTime = new TimeSpan(0, 0, 0, 0, 250);
        internal BlendMode blendMode = BlendMode.Simple;
        private TimeSpan blendCurrentTime = TimeSpan.Zero;

        internal bool sameAnim = false;

        internal void Update(TimeSpan elapsedAnimationTime)
        {
            // Clearing both cache flags makes the next bone query this frame rebuild its matrices
            // from the new pose.
            boneMatrixGot = false;
            boneMatrixBaseGot = false;

            if (targetAnimation == null)
            {
                // No target means no blend is running: the current clip advances, wrapping when
                // loop is set, and its pose is copied in.
                currentAnimation.Update(elapsedAnimationTime, loop);
                currentAnimation.bonetransforms.CopyTo(avatarBones, 0);

                // Checking callback
                if (callbackSet.Count > 0)
                {
                    // Loop
                    if (oldTimePosition>currentAnimation.CurrentPosition)
                        {
                            // A position lower than last frame's means the clip wrapped, for
                            // example 1.9 s then 0.05 s on a 2 s loop. Callbacks not yet fired in
                            // the old pass fire now, and then all are re-armed for the new pass.
                            foreach (AnimationCallback callB in callbackSet)
                            {
                                if (!callB.done)
                                    callB.Callback();
                                callB.done = false;
                            }
                        }
                    //One anim (simple)
                        else if (currentAnimation.CurrentPosition>=currentAnimation.length)
                        {
                            // Without a wrap, reaching length marks the end of a non-looping play.
                            // Pending callbacks fire once and all stay done, so they do not repeat
                            // while the clip rests at its end.
                            foreach (AnimationCallback callB in callbackSet)
                            {
                                if (!callB.done)
                                    callB.Callback();
                                callB.done = true;
                            }
                        }
                    //Selected time position
                    foreach (AnimationCallback callB in callbackSet)
                        if (!callB.done && currentAnimation.CurrentPosition>callB.time)
                        {
                            // An armed callback fires once its time is strictly below the current
                            // position and is then disarmed, so a callback at time zero waits
                            // until the position has moved past zero.
                            callB.Callback();
                            callB.done = true;
                        }
                }
                oldTimePosition = currentAnimation.CurrentPosition;
                return;
            }

            // If we are blending.
            blendCurrentTime += elapsedAnimationTime;
            // The blend weight is the fraction of blendTotalTime elapsed since Play. With 250 ms
            // total, 100 ms gives 0.4, and from 250 ms onward it is clamped to 1, which ends the
            // blend.
            float blendValue = (float)(blendCurrentTime.TotalSeconds / blendTotalTime.TotalSeconds);
            if (blendValue >= 1)
            {
                // Finishing makes the target current, so the next Update returns to plain playback
                // and advances it from the zero position set in Play. This final frame still draws
                // the full target snapshot.
                currentAnimation = targetAnimation;
                targetAnimation = null;
                blendValue = 1;
                blendCurrentTime=TimeSpan.Zero;
            }
            // Blending.
                for (int bone = 0; bone < 71; bone++)
                {
                    // Each bone's rotation is slerped and its translation lerped separately, then
                    // rebuilt as rotation times translation, so any scale in the source matrices
                    // is dropped. The target side is the snapshot from Play, so the target clip
                    // does not advance during the blend.
                    Quaternion currentQuat = Quaternion.CreateFromRotationMatrix(currentBoneTransforms[bone]);
                    Quaternion targetQuat = Quaternion.CreateFromRotationMatrix(targetBoneTransforms[bone]);
                    Quaternion slerped = Quaternion.Slerp(currentQuat, targetQuat, blendValue);
                    Vector3 currentT = currentBoneTransforms[bone].Translation;
                    Vector3 targetT = targetBoneTransforms[bone].Translation;
                    Vector3 lerped;
                    Vector3.Lerp(ref currentT, ref targetT, blendValue, out lerped);

                    avatarBones[bone] = Matrix.CreateFromQuaternion(slerped) *
                        Matrix.CreateTranslation(lerped);
                }
        }

         internal AvatarExpression GetExpression()
        {
            // During a blend this still returns the previous clip's expression, because
            // currentAnimation switches only when the blend completes.
            return currentAnimation.Expression;
        }

         public void Delete()
         {
         }
    }
}
