/*
 * Tests skeletal animation on a skinned body with a hand-built three-bone skeleton (Root, Spine1,
 * Head) and two generated clips: idle keeps Spine1 still and lean moves it along X. Assets is a
 * ContentManager that serves objects from a dictionary, so Animation can load clips and bind poses
 * by name without a content pipeline. Body wires the skeleton, scene and assets together and
 * places the body at x 1000. Each test then switches clips with different blend modes, speeds and
 * blend times, and checks where the Head bone ends up.
 */
using System;
using System.Collections.Generic;
using Griffon;
using GriffonPipelineObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class AnimatorTests
{
    // assets handed out by name, as the content pipeline would load them
    class Assets : ContentManager
    {
        /// <summary>
        /// Load&lt;T&gt; casts whatever is stored under the name, so a missing name throws
        /// KeyNotFoundException and a stored object of another type throws InvalidCastException.
        /// </summary>
        public Dictionary<string, object> set = new Dictionary<string, object>();
        public Assets() : base(d6.ServiceProvider, "Content") { }
        public override T Load<T>(string assetName) { return (T)set[assetName]; }
    }

    /// <summary>
    /// Root is at the origin, Spine1 is 100 above it and Head is 70 above Spine1, so the chained
    /// Head sits at y 170; the skeleton's InverseBindPose entry of -170 undoes that.
    /// </summary>
    static readonly Matrix[] bindPose = { Matrix.Identity, Matrix.CreateTranslation(0, 100, 0), Matrix.CreateTranslation(0, 70, 0) };

    // one key per bone and frame at 60 fps, Spine1 placed by spine(frame)
    static AnimationData Clip(int frames, Func<int, Matrix> spine)
    {
        // 166667 ticks is one 60th of a second, so 30 frames last about 0.5 s and 60 frames about
        // 1 s. The loop runs f up to frames inclusive, so each bone gets frames + 1 keys, and the
        // last key lands on Duration.
        AnimationData clip = new AnimationData { BoneCount = 3, Duration = TimeSpan.FromTicks(frames * 166667L), Keyframes = new List<Keyframe>() };
        for (int f = 0; f <= frames; f++)
            for (int b = 0; b < 3; b++)
                clip.Keyframes.Add(new Keyframe { Bone = b, Time = TimeSpan.FromTicks(f * 166667L), Transform = b == 1 ? spine(f) : bindPose[b] });
        return clip;
    }

    // a skinned body at x 1000 with its idle (Spine1 still) and lean clips
    static SceneObjet3D Body(out Animation idle, out Animation lean)
    {
        SceneGraph scene = Ui.Scene();
        Assets assets = new Assets();
        scene.Content = assets;
        assets.set["Models/Body_bindpose"] = new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, -100, 0), Matrix.CreateTranslation(0, -70, 0) };
        assets.set["Models/idle"] = Clip(30, f => bindPose[1]);
        assets.set["Models/lean"] = Clip(60, f => Matrix.CreateTranslation(20 + f, 100, 0));   // Head at x 20 + frame
        SkinningData skeleton = new SkinningData
        {
            BindPose = new List<Matrix>(bindPose),
            InverseBindPose = new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, -100, 0), Matrix.CreateTranslation(0, -170, 0) },
            SkeletonHierarchy = new List<int> { -1, 0, 1 },
            BoneIndices = new Dictionary<string, int> { { "Root", 0 }, { "Spine1", 1 }, { "Head", 2 } },
            AnimationClips = new Dictionary<string, AnimationData>(),
        };
        SceneObjet3D body = new SceneObjet3D { scenegraph = scene, shaderMode = ShaderMode.Skinned };
        // Tag is set in the initializer, so the skeleton is already on the model when LoadAnim
        // runs. The model itself has no bones or meshes.
        body.Modele3D = new Model(d6.GraphicsDevice, new List<ModelBone>(), new List<ModelMesh>()) { Tag = skeleton };
        body.LoadAnim();
        idle = new Animation("Models/idle", "Models/Body_bindpose", scene, assets);
        lean = new Animation("Models/lean", "Models/Body_bindpose", scene, assets);
        // Every Head reading in the tests subtracts this 1000 on X to get a position relative to
        // the body.
        body.SetPosition(1000, 0, 0);
        return body;
    }

    [Fact]
    public void AnimatorBlendsLoopsAndFiresCallbacks() => Ui.Run(() =>
    {
        Animation idle, lean;
        SceneObjet3D body = Body(out idle, out lean);
        int steps = 0, ended = 0;
        lean.callbackSet.Add(new AnimationCallback(30, () => steps++));
        lean.endCallback = () => ended++;
        int head = body.GetBoneIndex("Head");
        Vector3 Head() => body.GetBonePosition(head) - new Vector3(1000, 0, 0);

        body.InitAnimation(idle);
        Ui.Frames(1);
        Assert.True(Vector3.Distance(new Vector3(0, 170, 0), Head()) < 1e-3f, "idle " + Head());

        // At speed 2 the 200 ms blend lasts 100 ms, which is six frames. The expected values show
        // lean fading in from its frame 0 (Head x 20): after 3 frames Head is halfway from idle's
        // 0, at x 10, and after 6 frames it reaches x 20.
        body.PlayAnimation(lean, true, 200, 2f);   // twice as fast: 100 ms of blend, 2 clip frames a frame
        Ui.Frames(3);
        Assert.True(Vector3.Distance(new Vector3(10, 170, 0), Head()) < 1e-2f, "half blended " + Head());
        Ui.Frames(3);
        Assert.True(Vector3.Distance(new Vector3(20, 170, 0), Head()) < 1e-3f, "blended " + Head());
        // Fourteen more frames at 2 clip frames each reach clip frame 28, which puts Head at x 20
        // + 28 = 48. The callback set for frame 30 is still one frame away.
        Ui.Frames(14);
        Assert.True(Vector3.Distance(new Vector3(48, 170, 0), Head()) < 1e-3f, "clip frame 28 " + Head());
        Assert.Equal(0, steps);
        Ui.Frames(1);
        Assert.Equal(1, steps);
        // Clip frame 30 plus 15 frames at 2 clip frames each gives 60, the end of the 60-frame
        // clip. The loop wraps to frame 0 without refiring the frame-30 callback.
        Ui.Frames(15);  // the clip's end: back to its start
        Assert.True(Vector3.Distance(new Vector3(20, 170, 0), Head()) < 1e-3f, "looped " + Head());
        Assert.Equal(1, steps);
        Ui.Frames(15);
        Assert.Equal(2, steps);

        // Leaving lean fires its endCallback straight away, before any frame runs. With no blend
        // time given, idle's pose shows after a single frame.
        body.PlayAnimation(idle, true);
        Assert.Equal(1, ended);
        Ui.Frames(1);
        Assert.True(Vector3.Distance(new Vector3(0, 170, 0), Head()) < 1e-3f, "back to idle " + Head());
    });

    [Fact]
    public void ProgressiveBlendsKeepTheirClipPlaying() => Ui.Run(() =>
    {
        Animation idle, lean;
        SceneObjet3D body = Body(out idle, out lean);
        int head = body.GetBoneIndex("Head");
        Vector3 Head() => body.GetBonePosition(head) - new Vector3(1000, 0, 0);

        body.InitAnimation(lean);
        Ui.Frames(1);
        body.SetBlendMode(BlendMode.ProgessiveFrom);    // lean goes on playing as it fades out
        body.PlayAnimation(idle, true, 200, 2f);
        Ui.Frames(3);
        // Lean keeps advancing while it fades out. Its frame 6 puts Head at x 26, and halfway to
        // idle's 0 that gives 13.
        Assert.True(Vector3.Distance(new Vector3(13, 170, 0), Head()) < 1e-2f, "half of lean's frame 6 " + Head());
        Ui.Frames(4);

        body.SetBlendMode(BlendMode.Instant);           // straight to lean's start
        body.PlayAnimation(lean, true, 200, 2f);
        Ui.Frames(1);
        Assert.True(Vector3.Distance(new Vector3(20, 170, 0), Head()) < 1e-3f, "lean's frame 0 " + Head());
        body.SetBlendMode(BlendMode.ProgessiveTo);      // lean again from its start as it fades in, at half speed: a key every other frame
        // At speed 0.5 the 200 ms blend stretches to 400 ms, which is 24 frames. After 10 frames
        // the expected pose is 10/24 of the way from x 20 to lean's frame 4 at x 24, about 21.67.
        body.PlayAnimation(lean, true, 200, 0.5f);
        Ui.Frames(10);
        Assert.True(Vector3.Distance(new Vector3(20 + 4 * 10 / 24f, 170, 0), Head()) < 1e-2f, "10/24 of the way to lean's frame 4 " + Head());
    });
}
