/*
 * Loads the sky backdrop into whatever scene it is given. Every mesh is accepted, since LoadObjets
 * always returns true. LoadMap clears the 2D scene, runs the base load, adds an unlit skydome at
 * the origin, applies alpha priority, and forces a garbage collection.
 */
using System;
using Microsoft.Xna.Framework;
using Griffon;

namespace LDgame
{
    public class Map_sky : Map
    {
        public Map_sky()
        {
            Chapter = "bleh";
        }
        protected override bool LoadObjets(Microsoft.Xna.Framework.Graphics.ModelMesh mesh)
        {
            return true;
        }
        protected override void LoadMap(SceneGraph scene)
        {
            d6.Unload2DScene();
            base.LoadMap(scene);
            SceneObjet3D skydome = new SceneObjet3D()
            {
                scenegraph = scene,
                ContentCustom = scenegraph.ChapterContent,
                nom = "skydome",
                modele = "Sky/sky",
                position = Vector3.Zero,
                scale = 1f,
                shaderTechnique = "NoLighting"
            };
            scene.AlphaPriorityApply();
            // Collect followed by WaitForPendingFinalizers lets finalizers of released objects
            // finish before loading continues.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        public override void OnDelete()
        {
        }
    }
}
