/*
 * Declares the shared enums for animation playback and blending, shader, anti-aliasing, glow and
 * octree intersection modes. It also declares the IAvatarAnim and IDeletable contracts and the
 * delegate types that the engine stores as callback fields.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using GriffonPipelineObjects;

namespace Griffon
{
    #region Animation Defintition
    //Used for Morph3D
    public enum AnimationState
    {
        PlayLinear = 0,
        PlayBlend = 1,
        Blend = 2
    }

    //Used in Morph3D
    public enum BlendMode
    {
        Instant = 0,
        Quick = 1,
        Simple = 2,
        //property sync timing, max playback rate equals to the minimum blend time
        SimpleSync = 3,
        ProgessiveFrom = 4,
        ProgessiveTo = 5,
        ProgessiveBoth = 6,
        ProgressiveSync = 7

    }


    //Used for Objet3D, Morph3D and SceneObjet3D
    public enum ShaderMode
    {
        Basic = 0,
        Skinned = 1,
        Interior = 2,
        Static = 3,
        Custom = 4
    }

    public enum AAmode
    {
        Speed = 0,
        Medium = 1,
        Ultra = 2,
        SmoothMedium = 3,
        SmoothUltra = 4,
    }

    public enum GlowMode
    {
        partialGlow = 0,
        fullGlow = 1,
        noGlow = 2,
    }

    public enum OCTreeIntersectionType
    {
        None = 0,
        Inside = 1,
        Edge = 2,
        Point = 3,
    }

    #endregion

    #region interface def
    public interface IAvatarAnim
    {
        String Nom { get; set; }
        List<AvatarKeyFrame> Keyframes { get; set; }
        IList<Matrix> bonetransforms { get; }
        AvatarExpression Expression { get; }
        TimeSpan CurrentPosition { get; set; }

        void Update(TimeSpan timeSpan, bool loop);

        //return true if we have to calculate the boneposeTranfrorm by code
        bool isCustom { get; }

        TimeSpan length { get; set; }

    }

    /// <summary>
    /// In GUI and Map, Delete on an immortal object only calls ReInit and returns. Otherwise it
    /// runs OnDelete, then DeleteRefs, then Cleanup, in that order, so OnDelete still sees every
    /// reference intact.
    /// </summary>
    public interface IDeletable
    {
        //mark as immortal
        bool immortal { get; set; }

        void Delete();
    }
    #endregion

    //Defintion of call backs
    #region Callbacks

    #region mods
    public delegate void voidModBaseObjet(BaseObjet objet);
    public delegate void voidModCamera3D(Camera3D objet);
    public delegate void voidModObjet3D(SceneObjet3D objet);
    public delegate void voidModObjet3DListIntersect(SceneObjet3D objet, List<OCTreeIntersection> list);
    public delegate ParticleEmitter3D partEmitterModScenegraph(SceneGraph objet);

    public delegate void voidModBool(bool val);
    /// <summary>
    /// boolMod, boolModMesh, floatMod and stringMod return values, so a delegate with several
    /// subscribers yields only the last subscriber's result.
    /// </summary>
    public delegate bool boolMod();
    public delegate bool boolModMesh(ModelMesh mesh);

    /// <summary>
    /// An unassigned delegate field is null, so AnimationCallback.Callback and Map.LoadCallbacks
    /// check for null before invoking fields of this type.
    /// </summary>
    public delegate void voidMod();
    public delegate void voidModMapLoad(SceneGraph scene, Map map);
    public delegate float floatMod();
    public delegate string stringMod();
    public delegate void voidModCustomDrawFunc(SceneObjet3D objet, List<ModelMesh> meshRenderList, Matrix view, Matrix projection);

    public delegate void voidModFloat(float val);

    public delegate void voidModObject(object val);

    public delegate void voidModObjetColsphere(ColSphere actionSphere, ColSphere hitSphere);

    #endregion
    #endregion
}
