/*
 * Defines an interior scene object whose drawn model and collision model are separate. Assigning
 * ModeleColNom loads the collision model and builds an octree from it in world space at the
 * current transform; the octree also supplies the bounding box and switches collision on.
 * LoadModele picks basic or interior shading from the first mesh's first effect and collects the
 * meshes to draw. Each Update refreshes the world matrix when the position changes and, while
 * collision is on, registers the object in every scene zone cell its bounding box covers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Griffon;

namespace Griffon
{
    public class Interieur : SceneObjet3D
    {

        internal Model collisionModele;
        internal string collisionModeleNom;
        public string ModeleColNom
        {
            get { return collisionModeleNom; }
            // Setting the name loads the model through Content and rebuilds the octree at once, so
            // the octree reflects the scale, rotation and position in effect at that moment.
            set { collisionModele = Content.Load<Model>(value); collisionModeleNom = value; SetColModel(collisionModele); }
        }

        public Interieur()
        {
            shadowReceive = true;
        }

        internal void SetColModel(Model colModel)
        {
            OCTreeBuilder builder = new OCTreeBuilder(600, 15, false, 1e-5f, 0.005f);
            // worldMatrix is recomputed before the build because the octree stores the model
            // already transformed by it. Later moves in Update change worldMatrix but not the
            // octree or boundBox.
            worldMatrix = scaleMatrix * rotationMatrix * positionMatrix;
            colOctree = builder.Build(colModel, this.worldMatrix);
            // The octree joins the scene's cleanSet, and DeleteRefs later drops this object's own
            // reference to it.
            scenegraph.cleanSet.Add(colOctree);
            boundBox = colOctree.boundBox;
            boundSphere = BoundingSphere.CreateFromBoundingBox(boundBox);
            // With these flags on, Update runs the zone check whenever the object moves or
            // zoneActif is false.
            boundON = true;
            octON = true;
            collisionON = true;
        }

        internal override void LoadModele()
        {
            // Only the first effect of the first mesh decides the mode. In Basic mode the foreach
            // casts every effect of each shown mesh to BasicEffect, so a mix of effect types
            // raises InvalidCastException.
            if (this.Modele3D.Meshes[0].Effects[0] is BasicEffect)
            { this.shaderMode = ShaderMode.Basic; }
            else
            {
                this.shaderMode = ShaderMode.Interior;
            }

            this.transforms = new Matrix[Modele3D.Bones.Count];

            foreach (Microsoft.Xna.Framework.Graphics.ModelMesh modelMesh in this.Modele3D.Meshes)
            {

                bool showMesh = true;
                if (meshLoadCallback != null) { showMesh = meshLoadCallback(modelMesh); }
                // A mesh is kept only if the optional meshLoadCallback accepts it and its name
                // does not contain "noshow" in any letter case. Skipped meshes get no effect
                // setup.
                if (showMesh && !modelMesh.Name.ToLower().Contains("noshow"))
                {
                    if (this.shaderMode == ShaderMode.Basic)
                    {
                        foreach (BasicEffect effect in modelMesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.PreferPerPixelLighting = true;
                        }
                    }

                    if (this.shaderMode == ShaderMode.Interior)
                    {
                        foreach (Effect effect in modelMesh.Effects)
                        {
                            // The light map is set only when one exists, and every effect is then
                            // expected to expose a LightMapTexture parameter.
                            if (lightMapTexture != null)
                                effect.Parameters["LightMapTexture"].SetValue(lightMapTexture);
                        }
                    }

                    this.meshRenderList.Add(modelMesh);
                }
            }
        }

        internal override void Update()
        {
            // An interior never reports velocity, and isMoving is true only on frames where
            // d6Position differs from the last position seen.
            this.hasVelocity = false;

            if (this.oldPosition != this.d6Position)
            {
                this.worldMatrix = this.scaleMatrix * this.rotationMatrix * this.positionMatrix;
                this.oldPosition = this.d6Position;
                this.isMoving = true;
            }
            else { this.isMoving = false; }

            if (this.collisionON)
            {
                if (this.isMoving || !this.zoneActif)
                {
                    if (this.octON)
                    {
                        ZoneCheckOctree();
                    }
                }
            }
        }

        internal void ZoneCheckOctree()
        {
            // Bounds become zone cell coordinates by dividing by zoneSize and flooring each axis.
            // With zoneSize 100, a Min of (-150, 0, 20) becomes (-1.5, 0, 0.2) and then cell (-2,
            // 0, 0).
            this.posMin = this.boundBox.Min / this.scenegraph.zoneSize;
            this.posMin.X = (float)Math.Floor(this.posMin.X);
            this.posMin.Y = (float)Math.Floor(this.posMin.Y);
            this.posMin.Z = (float)Math.Floor(this.posMin.Z);

            this.posMax = this.boundBox.Max / this.scenegraph.zoneSize;
            this.posMax.X = (float)Math.Floor(this.posMax.X);
            this.posMax.Y = (float)Math.Floor(this.posMax.Y);
            this.posMax.Z = (float)Math.Floor(this.posMax.Z);

            // Compute Min/Max zone.
            if (this.posMin != this.posMinOld || this.posMax != this.posMaxOld)
            {
                // When the covered cell range changes, the object first leaves every zone list it
                // was in, so stale zones do not keep it.
                foreach (List<SceneObjet3D> list in zoneList)
                {
                    list.Remove(this);
                }

                this.zoneList.Clear();

                if (this.posMax != this.posMin)
                {
                    // Every cell from posMin to posMax inclusive on each axis is registered, keyed
                    // through CorrectionGrid. For example, cells (0,0,0) to (1,0,1) give four
                    // zones.
                    for (float i = this.posMin.X; i <= this.posMax.X; i++)
                    {
                        for (float j = this.posMin.Y; j <= this.posMax.Y; j++)
                        {
                            for (float k = this.posMin.Z; k <= this.posMax.Z; k++)
                            {
                                Vector3 key = this.CorrectionGrid(new Vector3(i, j, k));

                                this.zoneList.Add(this.scenegraph.sceneZoneDico[key]);
                                this.scenegraph.sceneZoneDico[key].Add(this);
                            }
                        }
                    }
                }
                else
                {
                    // When min and max fall in the same cell, only that one cell is registered.
                    this.zoneList.Add(this.scenegraph.sceneZoneDico[CorrectionGrid(this.posMin)]);
                    this.scenegraph.sceneZoneDico[CorrectionGrid(this.posMin)].Add(this);
                }
                this.posMinOld = this.posMin;
                this.posMaxOld = this.posMax;
            }

            // After the first placement zoneActif stays true, so later checks happen only on
            // frames where the object moves.
            if (!this.zoneActif)
                this.zoneActif = true;
        }

        internal override void DeleteRefs()
        {
            // This drops only this object's reference to the octree; the scene's cleanSet still
            // holds its own.
            this.colOctree = null;
            base.DeleteRefs();
        }
    }
}
