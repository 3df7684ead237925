/*
 * Plays keyframed skeletal animation clips on a skinned model and cross-fades from one clip to the
 * next. Init starts a clip. Play takes a new one and, depending on blendMode, captures the
 * outgoing and incoming poses. Update then either advances the current clip's keyframe cursor or
 * raises the blend factor until it passes 1, at which point the target becomes current.
 * FinishAnimation runs after Update: it chains the local bone transforms through the skeleton
 * hierarchy into worldTransforms and skinTransforms, which the bone query methods read. The
 * per-bone arrays are allocated in the constructor and reused from frame to frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GriffonPipelineObjects;

namespace Griffon
{
    /// <summary>
    /// Provides a way to animate a model that has any number of dependent bones, 
    /// when loaded through XNA and comes from a fbx
    /// This animator has the facilities for blending between two animations at the desired time
    /// Supports many different blending modes
    /// </summary>
    internal class Animator : IDeletable
    {
        private bool d6Immortal;
        internal Matrix worldMatrix = Matrix.Identity;
        internal float blendSpeed = 2.0f;
        // graphics data & others
        internal Animation currentAnimation;
        /// <summary>
        /// Chooses which pose capture Play performs and which blend routine Update runs; it is read
        /// at both times, so changing it between Play and the end of a blend mixes the two
        /// behaviours.
        /// </summary>
        internal BlendMode blendMode = BlendMode.Simple;
        /// <summary>
        /// Playback position inside currentAnimation, advanced by UpdateLinearAnimation and wrapped
        /// or clamped at the clip length.
        /// </summary>
        internal TimeSpan currentTime;
        internal TimeSpan oldTime;
        /// <summary>
        /// Cursor into currentAnimation.keyframes: every keyframe before it has already been
        /// written into boneTransforms, so each update only applies the keyframes newly reached.
        /// </summary>
        internal int currentKeyNum=0;
        internal Animation targetAnimation;
        /// <summary>
        /// Position inside targetAnimation; Play sets it to currentTime in the sync modes and to
        /// zero otherwise.
        /// </summary>
        internal TimeSpan targetTime;
        internal int targetKeyNum;
        internal Dictionary<string,Animation> animSet = new Dictionary<string,Animation>();
        // bone modelation data
        internal Matrix[] boneTransforms;
        /// <summary>
        /// Per-bone InverseBindPose times world matrix, rebuilt by FinishAnimation.
        /// </summary>
        internal Matrix[] skinTransforms;
        /// <summary>
        /// Per-bone world matrices from FinishAnimation; GetBonePosition, GetBoneRotation and
        /// GetBoneMatrix read these, so they reflect the last FinishAnimation call rather than the
        /// last Update.
        /// </summary>
        internal Matrix[] worldTransforms;
        internal Matrix[] boneMatrixBase;
        internal Matrix[] mountTransforms;

        /// <summary>
        /// Incoming pose captured by Play, already corrected by the target clip's inverse bind pose
        /// and the model's bind pose; in ProgessiveTo mode it keeps advancing during the blend.
        /// </summary>
        internal Matrix[] targetBoneTransforms;
        /// <summary>
        /// Outgoing pose copied from boneTransforms when Play is called, then given the same
        /// bind-pose correction using the outgoing clip.
        /// </summary>
        internal Matrix[] oldBoneTransforms;
        // access data
        internal SkinningData skinData;
        internal Dictionary<string,int> boneNames = new Dictionary<string,int>();
        /// <summary>
        /// Number of bones in the bind pose; it bounds every per-bone loop and sizes the blend
        /// arrays.
        /// </summary>
        internal int boneCount;
        internal bool boneMatrixBaseGot = false;

        /// <summary>
        /// When set, Play decomposes the two captured poses once into the blend arrays below, so
        /// the baked blend routines do not decompose them again every frame.
        /// </summary>
        internal bool bakeFrames = false;
        /// <summary>
        /// Decides how the new clip starts when the blend ends: true restarts it at time zero,
        /// false keeps targetTime and targetKeyNum so it continues in step.
        /// </summary>
        internal bool resetKeyframe;
        // blendTransform arrays
        internal Vector3[] translationBlend1, scaleBlend1;
        internal Quaternion[] quaternionBlend1;
        internal Vector3[] translationBlend2, scaleBlend2;
        internal Quaternion[] quaternionBlend2;

        /// <summary>
        /// Frame rate that GetBoneTransforms assumes when it turns a time into a keyframe index.
        /// </summary>
        internal float fps;
        /// <summary>
        /// Applies to every clip advanced through UpdateLinearAnimation, including the target clip
        /// during a ProgessiveTo blend.
        /// </summary>
        internal bool loop;
        /// <summary>
        /// Blend factor, elapsed blend time divided by blendTotalTime; the switch to the target
        /// happens on the first update where it exceeds 1.
        /// </summary>
        internal float blend;
        internal TimeSpan blendCurrentTime;
        /// <summary>
        /// Length of a cross-fade; zero makes Play switch to the new clip at once without entering
        /// the Blend state.
        /// </summary>
        internal TimeSpan blendTotalTime;

        internal AnimationState animState;
        /// <summary>
        /// Scratch array that GetLocalQuaternion refills with a full hierarchy chain on each call.
        /// </summary>
        internal Matrix[] boneGetList;

        public bool immortal
        {
            get
            {
                return d6Immortal;
            }
            set
            {
                d6Immortal = value;
            }
        }

        /// <summary>
        /// Sizes every per-bone array from the bind-pose count and seeds the pose arrays with the
        /// bind pose, so every bone starts at its rest transform before any clip runs.
        /// </summary>
        internal Animator(SkinningData skinningData)
        {
            fps = 60;
            skinData = skinningData;
            skinTransforms = new Matrix[skinningData.BindPose.Count];
            worldTransforms = new Matrix[skinningData.BindPose.Count];
            mountTransforms = new Matrix[skinningData.BindPose.Count];
            skinningData.BindPose.CopyTo(mountTransforms, 0);
            boneTransforms = new Matrix[skinningData.BindPose.Count];
            skinningData.BindPose.CopyTo(boneTransforms, 0);
            targetBoneTransforms = new Matrix[skinningData.BindPose.Count];
            skinningData.BindPose.CopyTo(targetBoneTransforms, 0);
            oldBoneTransforms = new Matrix[skinningData.BindPose.Count];
            skinningData.BindPose.CopyTo(oldBoneTransforms, 0);
            boneMatrixBase = new Matrix[skinningData.BindPose.Count];
            skinningData.BindPose.CopyTo(boneMatrixBase, 0);
            boneGetList = new Matrix[skinningData.BindPose.Count];
            skinningData.BindPose.CopyTo(boneGetList, 0);
            // The dictionary object is shared with skinningData, not copied, so changes to one
            // show in the other.
            boneNames = skinningData.BoneIndices;
            boneCount = skinningData.BindPose.Count;
            scaleBlend1 = new Vector3[boneCount];
            translationBlend1 = new Vector3[boneCount];
            quaternionBlend1 = new Quaternion[boneCount];
            scaleBlend2 = new Vector3[boneCount];
            translationBlend2 = new Vector3[boneCount];
            quaternionBlend2 = new Quaternion[boneCount];
        }

        /// <summary>
        /// Starts a clip at once with no blend: time zero, looping on, and every callback re-armed
        /// so it can fire again.
        /// </summary>
        internal void Init(Animation clip)
        {
            currentAnimation = clip;
            currentTime = TimeSpan.Zero;
            animState = AnimationState.PlayLinear;
            loop = true;
            foreach (AnimationCallback item in currentAnimation.callbackSet)
            {
                item.done = false;
            }
        }

        /// <summary>
        /// Switches to nextAnimation. It captures the outgoing and incoming poses according to
        /// blendMode, then either enters the Blend state or, when blendTotalTime is zero, makes the
        /// new clip current straight away.
        /// </summary>
        internal void Play(Animation nextAnimation)
        {
            // A Play during a running blend treats the half-reached target as the outgoing clip
            // and restarts the blend factor; the partly blended pose in boneTransforms becomes the
            // start pose.
            if (animState == AnimationState.Blend)
            {
                currentAnimation = targetAnimation;
                blend = 0f;
            }
            // The outgoing clip's endCallback runs on every Play, whether or not the clip reached
            // its end.
            if (currentAnimation.endCallback != null)
                currentAnimation.endCallback();
            targetAnimation = nextAnimation;
            targetKeyNum = 0;
            // Sync modes start the incoming clip at the outgoing clip's position, so 0.4 s into
            // one clip starts the next at 0.4 s; the other modes restart both clocks at zero.
            if (blendMode == BlendMode.ProgressiveSync||blendMode==BlendMode.SimpleSync)
            {
                targetTime = currentTime;
            }
            else
            {
                currentTime = TimeSpan.Zero;
                targetTime = TimeSpan.Zero;
            }
            foreach (AnimationCallback item in currentAnimation.callbackSet)
            {
                item.done = false;
            }
            foreach (AnimationCallback item in targetAnimation.callbackSet)
            {
                item.done = false;
            }
            // Simple and ProgessiveFrom blend toward the incoming clip's first frame and restart
            // it at zero once the blend ends.
            if (blendMode == BlendMode.Simple||blendMode==BlendMode.ProgessiveFrom)
            {
                // first do stock transformations
                boneTransforms.CopyTo(oldBoneTransforms, 0);
                // The incoming pose is the clip's first frame, taken from its first boneCount
                // keyframes.
                GetFirstBoneTransforms(ref targetBoneTransforms, targetAnimation.keyframes);

                // now do correct ones
                for (int bone = 0; bone < targetBoneTransforms.Length; bone++)
                {
                    // Retargets each bone from the clip's bind pose onto the model's: the clip's
                    // inverse bind pose undoes its own rest pose and skinData.BindPose applies the
                    // model's. FinishAnimation applies this correction only in PlayLinear, so the
                    // poses used for blending must already carry it.
                    targetBoneTransforms[bone] *= targetAnimation.inverseBindPose[bone] * skinData.BindPose[bone];
                }
                for (int bone = 0; bone < targetBoneTransforms.Length; bone++)
                {
                    // The outgoing pose is corrected with the outgoing clip's own inverse bind
                    // pose, since it came from that clip.
                    oldBoneTransforms[bone] *= currentAnimation.inverseBindPose[bone] * skinData.BindPose[bone];
                }
                bakeFrames = true;
                resetKeyframe = true;
            }
            else if (blendMode == BlendMode.SimpleSync||blendMode==BlendMode.ProgessiveTo)
            {
                // first do stock transform
                boneTransforms.CopyTo(oldBoneTransforms, 0);
                // Sync modes sample the incoming clip at targetTime instead of at its first frame,
                // and they keep that time when the blend ends.
                GetBoneTransforms(targetTime, ref targetBoneTransforms, targetAnimation.keyframes);

                // now do correct ones
                for (int bone = 0; bone < targetBoneTransforms.Length; bone++)
                {
                    targetBoneTransforms[bone] *= targetAnimation.inverseBindPose[bone] * skinData.BindPose[bone];
                }
                for (int bone = 0; bone < targetBoneTransforms.Length; bone++)
                {
                    oldBoneTransforms[bone] *= currentAnimation.inverseBindPose[bone] * skinData.BindPose[bone];
                }
                bakeFrames = true;
                resetKeyframe = false;
            }
            else if (blendMode == BlendMode.Instant)
            {
                // first do stock transformations
                boneTransforms.CopyTo(oldBoneTransforms, 0);
                GetFirstBoneTransforms(ref targetBoneTransforms, targetAnimation.keyframes);

                // now do correct ones
                for (int bone = 0; bone < targetBoneTransforms.Length; bone++)
                {
                    targetBoneTransforms[bone] *= targetAnimation.inverseBindPose[bone] * skinData.BindPose[bone];
                }
                for (int bone = 0; bone < targetBoneTransforms.Length; bone++)
                {
                    oldBoneTransforms[bone] *= currentAnimation.inverseBindPose[bone] * skinData.BindPose[bone];
                }
                // Instant captures the poses but skips decomposition, because Update copies the
                // target pose over in a single step.
                bakeFrames = false;
                resetKeyframe = true;
            }
            // With no blend time nothing is interpolated, so decomposition is skipped in every
            // mode.
            if (blendTotalTime == TimeSpan.Zero)
            {
                bakeFrames = false;
            }
            // Decomposes each captured pose once into scale, rotation and translation, so the
            // baked blend routines only interpolate each frame.
            if (bakeFrames)
            {
                for (int i = 0; i < boneCount; i++)
                {
                    oldBoneTransforms[i].Decompose(out scaleBlend1[i], out quaternionBlend1[i], out translationBlend1[i]);
                    targetBoneTransforms[i].Decompose(out scaleBlend2[i], out quaternionBlend2[i], out translationBlend2[i]);
                }
            }
            // The Blend state is entered only with a nonzero blendTotalTime, which keeps Update's
            // blend factor from dividing by zero.
            if (blendTotalTime != TimeSpan.Zero)
            {
                animState = AnimationState.Blend;
            }
            else
            {
                // Immediate switch that mirrors the end of a blend in Update: the new clip's first
                // pose is loaded, then its start time is chosen by resetKeyframe.
                currentAnimation = targetAnimation;
                animState = AnimationState.PlayLinear;
                GetFirstBoneTransforms(ref boneTransforms, currentAnimation.keyframes);
                if (resetKeyframe)
                {
                    currentTime = TimeSpan.Zero;
                    currentKeyNum = 0;
                }
                else
                {
                    currentKeyNum = targetKeyNum;
                    currentTime = targetTime;
                }
                blendCurrentTime = TimeSpan.Zero;
                blend = 0f;
            }
        }

        /// <summary>
        /// Looks a bone name up in the skeleton's index table. An unknown name gives -1 rather than
        /// an exception, so callers must check the result before indexing the bone arrays.
        /// </summary>
        internal int GetBoneIndex(string nom)
        {
            if (boneNames.ContainsKey(nom))
            {
                return boneNames[nom];
            }
            return -1;
        }

        /// <summary>
        /// Returns the world position of a bone at the current animation frame
        /// </summary>
        /// <param name="boneIndex">The bone whose position we are extracting</param>
        internal Vector3 GetBonePosition(int boneIndex)
        {
            // Reads the translation of the bone's world matrix from the last FinishAnimation call,
            // which already includes worldMatrix.
            return worldTransforms[boneIndex].Translation;
        }

        /// <summary>
        /// Returns the bone's world rotation as Euler angles and, through rotMatrix, as a matrix
        /// rebuilt from the quaternion alone, which carries no translation.
        /// </summary>
        internal Vector3 GetBoneRotation(int boneIndex, out Matrix rotMatrix)
        {
            Quaternion qua = Quaternion.CreateFromRotationMatrix(worldTransforms[boneIndex]);
            rotMatrix = Matrix.CreateFromQuaternion(qua);
            Vector3 euler = d6.QuaternionToEuler(qua);
            // Each component goes through MathHelper.ToDegrees, so the returned vector is in
            // degrees.
            euler.X = MathHelper.ToDegrees(euler.X);
            euler.Y = MathHelper.ToDegrees(euler.Y);
            euler.Z = MathHelper.ToDegrees(euler.Z);
            return euler;
        }

        internal Matrix GetBoneMatrix(int boneIndex)
        {
            return worldTransforms[boneIndex];
        }

        internal Matrix GetBoneMatrixBindPose(int boneIndex, Matrix world)
        {
            // Recovers the bone's bind-pose matrix by inverting the stored inverse bind pose.
            return Matrix.Invert(skinData.InverseBindPose[boneIndex]);
        }

        /// <summary>
        /// Builds a fresh hierarchy chain from the raw local transforms into boneGetList, with the
        /// root multiplied by world and each child by its parent's result, then returns the
        /// rotation part of the requested bone. Each parent index must be lower than its child's,
        /// since the loop reads the parent's entry from this same pass. Unlike FinishAnimation it
        /// applies no bind-pose correction.
        /// </summary>
        internal Quaternion GetLocalQuaternion(int boneIndex, Matrix world)
        {
            int parentBone;
            boneGetList[0] = boneTransforms[0] * world;
            for (int i = 1, m = boneGetList.Length; i < m; i++)
            {
                parentBone = skinData.SkeletonHierarchy[i];
                boneGetList[i] = boneTransforms[i] * boneGetList[parentBone];
            }
            Vector3 getScale;
            Vector3 getTranslation;
            Quaternion getQuaternion;
            boneGetList[boneIndex].Decompose(out getScale, out getQuaternion, out getTranslation);
            return getQuaternion;
        }

        /// <summary>
        /// Interpolates each bone between two arbitrary poses by decomposing both on every call:
        /// linear for scale and translation, spherical for rotation, recomposed as scale, then
        /// rotation, then translation. With blend 0.25, translations (0,0,0) and (4,0,0) give
        /// (1,0,0).
        /// </summary>
        internal void BlendTransforms(Matrix[] fromTransforms, Matrix[] toTransforms)
        {
            Vector3 ascale, atranslation, bscale, btranslation, cscale, ctranslation;
            Quaternion aquaternion, bquaternion, cquaternion;
            // The loop starts at 1, so bone 0 is never blended and keeps whatever
            // boneTransforms[0] already held.
            for (int i = 1; i < boneCount; i++)
            {
                fromTransforms[i].Decompose(out ascale, out aquaternion, out atranslation);
                toTransforms[i].Decompose(out bscale, out bquaternion, out btranslation);
                cscale = Vector3.Lerp(ascale, bscale, blend);
                ctranslation = Vector3.Lerp(atranslation, btranslation, blend);
                cquaternion = Quaternion.Slerp(aquaternion, bquaternion, blend);
                boneTransforms[i] = Matrix.CreateScale(cscale) * Matrix.CreateFromQuaternion(cquaternion) *
                    Matrix.CreateTranslation(ctranslation);
            }
        }

        /// <summary>
        /// Same interpolation as BlendTransforms, but it reads the two poses that Play decomposed
        /// once, so each frame only the lerp, slerp and recomposition remain.
        /// </summary>
        internal void BlendTransformsSimple()
        {
            for (int i = 1; i < boneCount; i++)
            {
                Vector3 ctranslation = Vector3.Lerp(translationBlend1[i], translationBlend2[i], blend);
                Vector3 cscale = Vector3.Lerp(scaleBlend1[i], scaleBlend2[i], blend);
                Quaternion cquaternion = Quaternion.Slerp(quaternionBlend1[i], quaternionBlend2[i], blend);
                boneTransforms[i] = Matrix.CreateScale(cscale) * Matrix.CreateFromQuaternion(cquaternion) *
                    Matrix.CreateTranslation(ctranslation);
            }
        }

        /// <summary>
        /// Interpolates the sixteen matrix elements directly. This is the cheapest mode, but the
        /// in-between rotation parts are not kept orthonormal.
        /// </summary>
        internal void BlendTransformsQuick(Matrix[] fromTransforms, Matrix[] toTransforms)
        {
            for (int i = 1; i < boneCount; i++)
            {
                boneTransforms[i] = Matrix.Lerp(fromTransforms[i], toTransforms[i], blend);
            }
        }

        /// <summary>
        /// Live outgoing pose, baked incoming pose: fromTransforms keeps animating and is
        /// decomposed each frame, while the incoming side uses the arrays ending in 2 that Play
        /// filled.
        /// </summary>
        internal void BlendTransformsProgressiveFrom(Matrix[] fromTransforms)
        {
            Vector3 ascale, atranslation;
            Quaternion aquaternion;
            for (int i = 1; i < boneCount; i++)
            {
                fromTransforms[i].Decompose(out ascale, out aquaternion, out atranslation);
                Vector3 ctranslation = Vector3.Lerp(atranslation, translationBlend2[i], blend);
                Vector3 cscale = Vector3.Lerp(ascale, scaleBlend2[i], blend);
                Quaternion cquaternion = Quaternion.Slerp(aquaternion, quaternionBlend2[i], blend);
                boneTransforms[i] = Matrix.CreateScale(cscale) * Matrix.CreateFromQuaternion(cquaternion) *
                    Matrix.CreateTranslation(ctranslation);
            }
        }

        /// <summary>
        /// Mirror of BlendTransformsProgressiveFrom: a baked outgoing pose from the arrays ending
        /// in 1 and a live incoming pose decomposed each frame.
        /// </summary>
        internal void BlendTransformsProgressiveTo(Matrix[] toTransforms)
        {
            Vector3 bscale, btranslation;
            Quaternion bquaternion;
            for (int i = 1; i < boneCount; i++)
            {
                toTransforms[i].Decompose(out bscale, out bquaternion, out btranslation);
                Vector3 ctranslation = Vector3.Lerp(translationBlend1[i], btranslation, blend);
                Vector3 cscale = Vector3.Lerp(scaleBlend1[i], bscale, blend);
                Quaternion cquaternion = Quaternion.Slerp(quaternionBlend1[i], bquaternion, blend);
                boneTransforms[i] = Matrix.CreateScale(cscale) * Matrix.CreateFromQuaternion(cquaternion) *
                    Matrix.CreateTranslation(ctranslation);
            }
        }

        /// <summary>
        /// Writes the first boneCount keyframes into their bones' slots, so a clip's keyframe list
        /// must begin with one key per bone; a list shorter than boneCount throws when it is
        /// indexed.
        /// </summary>
        internal void GetFirstBoneTransforms(ref Matrix[] transforms, List<Keyframe> keyframeList)
        {
            for (int i = 0; i < boneCount; i++)
            {
                Keyframe keyframe = keyframeList[i];
                transforms[keyframe.Bone] = keyframe.Transform;
            }
        }

        internal void GetBoneTransforms(TimeSpan time, ref Matrix[] transforms, List<Keyframe> keyframeList)
        {
            // Jumps straight to the keyframe block for the requested time, assuming boneCount keys
            // per frame at fps frames per second: 0.5 s at 60 fps with 20 bones starts at key 30 *
            // 20 = 600. It then applies keys until one lies after time; a start index past the end
            // of the list applies nothing.
            for (int i = (int)((float)time.TotalSeconds * fps) * boneCount; i < keyframeList.Count; i++)
            {
                Keyframe keyframe = keyframeList[i];
                if (keyframe.Time > time) break;
                transforms[keyframe.Bone] = keyframe.Transform;
            }
        }

        /// <summary>
        /// Advances one clip by time and brings transforms up to date. keyframeNum and timeCurrent
        /// are the caller's cursor and clock, passed by ref, so the same routine can drive the
        /// current clip or either captured pose during a progressive blend.
        /// </summary>
        internal void UpdateLinearAnimation(TimeSpan time, ref TimeSpan timeCurrent, Animation clip, ref int keyframeNum, ref Matrix[] transforms)
        {
            List<Keyframe> keyframeList = clip.keyframes;
            timeCurrent += time;
            // A looping clip wraps once by subtracting the length: with a 1 s clip, 0.95 s plus
            // 0.1 s gives 0.05 s and the cursor returns to 0. Callbacks not yet fired in the
            // finished lap fire now, then all are re-armed. Without looping the clock is held at
            // the length.
            if (timeCurrent >= clip.length)
            {
                if (loop)
                {
                    timeCurrent -= clip.length;
                    keyframeNum = 0;
                    foreach (AnimationCallback anim in clip.callbackSet)
                    {
                        if (!anim.done)
                            anim.Callback();
                        anim.done = false;
                    }
                }
                else timeCurrent = clip.length;
            }

            // transform to new
            while (keyframeNum < keyframeList.Count)
            {
                Keyframe keyframe = keyframeList[keyframeNum];

                // Keyframes are in time order, so the first one later than the clock ends the
                // pass, and the cursor keeps its place for the next call.
                if (keyframe.Time > timeCurrent) break;

                transforms[keyframe.Bone] = keyframe.Transform;
                keyframeNum++;
            }
        }

        /// <summary>
        /// Advances the animator by one frame's time; the new pose reaches the query methods only
        /// after FinishAnimation.
        /// </summary>
        internal void Update(TimeSpan time)
        {
            boneMatrixBaseGot = false;
            // After Delete, or before Init, there is no clip and nothing advances.
            if (currentAnimation == null)
                return;

            switch (animState)
            {
                case AnimationState.PlayLinear:
                    UpdateLinearAnimation(time, ref currentTime, currentAnimation, ref currentKeyNum, ref boneTransforms);

                    // At the clip end, reached without looping or when one wrap still leaves the
                    // clock at or past the length, every pending callback fires once and stays
                    // marked done; otherwise each callback fires on the first update after its
                    // time has passed.
                    if (currentAnimation.callbackSet.Count > 0)
                    {
                        if (currentTime >= currentAnimation.length)
                        {
                            foreach (AnimationCallback anim in currentAnimation.callbackSet)
                            {
                                if (!anim.done)
                                    anim.Callback();
                                anim.done = true;
                            }
                        }
                        else
                        {
                            foreach (AnimationCallback anim in currentAnimation.callbackSet)
                            {
                                if (!anim.done && currentTime > anim.time)
                                {
                                    anim.Callback();
                                    anim.done = true;
                                }
                            }
                        }
                    }
                    oldTime = currentTime;
                    break;

                case AnimationState.Blend:
                    blendCurrentTime += time;
                    // Blend factor as the fraction of blendTotalTime elapsed: 0.1 s into a 0.25 s
                    // blend gives 0.4.
                    blend = (float)(blendCurrentTime.TotalSeconds / blendTotalTime.TotalSeconds);

                    if (blendMode == BlendMode.Simple||blendMode==BlendMode.SimpleSync)
                        BlendTransformsSimple();

                    else if (blendMode == BlendMode.Quick)
                        BlendTransformsQuick(oldBoneTransforms, targetBoneTransforms);

                    else if (blendMode == BlendMode.ProgessiveFrom)
                    {
                        // ProgessiveFrom keeps the outgoing clip running underneath the blend,
                        // advancing currentTime and currentKeyNum.
                        UpdateLinearAnimation(time, ref currentTime, currentAnimation, ref currentKeyNum, ref oldBoneTransforms);
                        BlendTransformsProgressiveFrom(oldBoneTransforms);
                    }

                    else if (blendMode == BlendMode.ProgessiveTo)
                    {
                        // ProgessiveTo runs the incoming clip during the blend, so targetTime and
                        // targetKeyNum have already moved on by the time it becomes current.
                        UpdateLinearAnimation(time, ref targetTime, targetAnimation, ref targetKeyNum, ref targetBoneTransforms);
                        BlendTransformsProgressiveTo(targetBoneTransforms);
                    }

                    else if (blendMode == BlendMode.Instant)
                    {
                        targetBoneTransforms.CopyTo(boneTransforms, 0);
                        blend = 2f; // purposefully because we want to hit the condition so we dont have to duplicate code
                    }

                    // The blend ends on the first update where the factor passes 1; the target
                    // then becomes current in the same way as Play's immediate switch.
                    if (blend > 1f)
                    {
                        currentAnimation = targetAnimation;
                        animState = AnimationState.PlayLinear;
                        GetFirstBoneTransforms(ref boneTransforms, currentAnimation.keyframes);
                        if (resetKeyframe)
                        {
                            currentTime = TimeSpan.Zero;
                            currentKeyNum = 0;
                        }
                        else
                        {
                            currentKeyNum = targetKeyNum;
                            currentTime = targetTime;
                        }
                        blendCurrentTime = TimeSpan.Zero;
                        blend = 0f;
                    }
                    break;
            }
        }

        /// <summary>
        /// Turns the local bone transforms into world and skinning matrices. Every parent index
        /// must be lower than its child's, since each bone is multiplied by its parent's world
        /// matrix from this same pass.
        /// </summary>
        internal void FinishAnimation(Matrix worldmatrix)
        {
            int count = worldTransforms.Length;
            this.worldMatrix = worldmatrix;

            // In PlayLinear the clip-to-model bind-pose correction is applied here, bone by bone;
            // in the Blend state the poses were corrected in Play before blending, so they are
            // only chained.
            if (animState == AnimationState.PlayLinear)
            {
                worldTransforms[0] = boneTransforms[0] * currentAnimation.inverseBindPose[0] * skinData.BindPose[0];
                Matrix.Multiply(ref worldTransforms[0], ref worldMatrix, out worldTransforms[0]);

                for (int bone = 1; bone < count; bone++)
                {
                    int parentBone = skinData.SkeletonHierarchy[bone];
                    worldTransforms[bone] = boneTransforms[bone] * currentAnimation.inverseBindPose[bone] * skinData.BindPose[bone];
                    Matrix.Multiply(ref worldTransforms[bone], ref worldTransforms[parentBone], out worldTransforms[bone]);
                }
            }
            else
            {
                Matrix.Multiply(ref boneTransforms[0], ref worldMatrix, out worldTransforms[0]);

                for (int bone = 1; bone < count; bone++)
                {
                    int parentBone = skinData.SkeletonHierarchy[bone];
                    Matrix.Multiply(ref boneTransforms[bone], ref worldTransforms[parentBone], out worldTransforms[bone]);
                }
            }

            for (int bone = 0; bone < count; bone++)
            {
                // The inverse bind pose maps a vertex from bind-pose model space into the bone's
                // space, then the world matrix places it in the current pose.
                skinTransforms[bone] = skinData.InverseBindPose[bone] * worldTransforms[bone];
            }
        }

        #region IDeletable Members

        /// <summary>
        /// Drops both clip references, after which Update returns straight away.
        /// </summary>
        public void Delete()
        {
            this.targetAnimation = null;
            this.currentAnimation = null;
        }
        #endregion
    }
}
