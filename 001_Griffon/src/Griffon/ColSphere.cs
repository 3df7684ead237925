/*
 * Implements a collision sphere attached to a SceneObjet3D parent. The constructor copies the
 * radius and center from a shape's bounding sphere, and registers the sphere in the parent scene
 * graph's cleanSet. The flag properties keep the parent's sphere sets and its active-sphere
 * counter in step with this sphere. UpdatePosition and LastUpdatePosition place the sphere from
 * either the parent's rotation and position or an animated bone. TestSphereCollision then checks
 * overlap with another sphere, either directly or as a swept test from oldCenter in HighSpeedMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Griffon
{
    /// <summary>
    /// Objet de collision sphérique d'un SceneObjet3D
    /// </summary>
    public class ColSphere : IDeletable
    {
        private bool d6Immortal;
        /// <summary>
        /// Set from the parent's immortal value at construction; the sphere only stores it.
        /// </summary>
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
        /// Nom de l'objet de collision
        /// </summary>
        public string nom;
        /// <summary>
        /// Nom de la shape
        /// </summary>
        public string shapeNom;

        /// <summary>
        /// Fonction appelée lors du contact avec une célulle (appelée une seule fois par objet touché par cycle)
        /// </summary>
        public voidModObjetColsphere onContact;

        /// <summary>
        /// Groupe de célulles concernées par la collision
        /// </summary>
        public List<int> hitGroups;

        /// <summary>
        /// Active le mode grande vitesse détécte la collision précisemment (plus long)
        /// </summary>
        public bool HighSpeedMode;

        private bool d6ActivateAction = false;
        /// <summary>
        /// Active la recherche de collisions de cette sphère
        /// </summary>
        public bool activateAction
        {
            get { return d6ActivateAction; }
            // parent.collisionAction changes only on a real transition, so setting true twice
            // counts once. Either transition clears isMove and isUpdated, which lets
            // LastUpdatePosition recompute the center.
            set
            {
                if (value && !d6ActivateAction)
                {
                    parent.collisionAction++;
                    isMove = false;
                    isUpdated = false;
                }
                if (!value && d6ActivateAction)
                {
                    parent.collisionAction--;
                    isMove = false;
                    isUpdated = false;
                }
                d6ActivateAction = value;
            }
        }
        private bool d6Char = false;
        /// <summary>
        /// Sphere de personage ?
        /// </summary>
        public bool isCharSphere
        {
            get { return d6Char; }
            // The Contains check keeps the parent's set free of duplicates. Turning the flag off
            // removes the sphere but leaves parent.collisionWithChar as it was.
            set
            {
                d6Char = value;
                if (value && !parent.charSphereSet.Contains(this))
                {
                    parent.charSphereSet.Add(this);
                    parent.collisionWithChar = true;
                }
                if (!value && parent.charSphereSet.Contains(this))
                {
                    parent.charSphereSet.Remove(this);
                }
            }
        }
        private bool d6Hit = false;
        /// <summary>
        /// Sphere de hit du scéneobjet?
        /// </summary>
        public bool isHitSphere
        {
            get { return d6Hit; }
            // Same pattern as isCharSphere: enabling adds the sphere to parent.hitSphereSet once
            // and sets parent.collisionHit, and disabling only removes it.
            set
            {
                d6Hit = value;
                if (value && !parent.hitSphereSet.Contains(this))
                {
                    parent.hitSphereSet.Add(this);
                    parent.collisionHit = true;
                }
                if (!value && parent.hitSphereSet.Contains(this))
                {
                    parent.hitSphereSet.Remove(this);
                }
            }
        }
        private bool d6action = false;
        /// <summary>
        /// Sphere d'action du scéneobjet?
        /// </summary>
        public bool isActionSphere
        {
            get { return d6action; }
            // Same add and remove logic on parent.actionSphereSet, with no flag set on the parent.
            set
            {
                d6action = value;
                if (value && !parent.actionSphereSet.Contains(this))
                {
                    parent.actionSphereSet.Add(this);
                }
                if (!value && parent.actionSphereSet.Contains(this))
                {
                    parent.actionSphereSet.Remove(this);
                }
            }
        }

        /// <summary>
        /// Guards LastUpdatePosition so the center is computed at most once until this is reset to
        /// false.
        /// </summary>
        internal bool isUpdated = false;
        internal bool isMove = false;

        /// <summary>
        /// Its Radius normally equals radius; TestSphereCollision enlarges it briefly on the target
        /// sphere.
        /// </summary>
        internal BoundingSphere sphere;
        /// <summary>
        /// Rayon de la sphere de collision
        /// </summary>
        public float radius;
        /// <summary>
        /// Offset de départ de la sphère de collision
        /// </summary>
        public Vector3 offset;
        internal Vector3 baseOffset;
        internal Matrix matrixOffset;
        /// <summary>
        /// SceneObjet 3D parent
        /// </summary>
        public SceneObjet3D parent;
        /// <summary>
        /// Start point of the swept test in HighSpeedMode.
        /// </summary>
        internal Vector3 oldCenter;

        /// <summary>
        /// Mesh obtenue de la Shape
        /// </summary>
        internal ModelMesh mesh;

        /// <summary>
        /// Centre de la sphère de collision
        /// </summary>
        public Vector3 center
        {
            get { return sphere.Center; }
        }

        /// <summary>
        /// Bone attaché, -1 pour rien
        /// </summary>
        public int boneIndex=-1;
        #region Initialization
        /// <summary>
        /// hitGroups receives the parent's hitGroupsDefault list instance itself, not a copy, so
        /// changes made through either reference are seen by both.
        /// </summary>
        internal ColSphere(BoundingSphere shapeSphere, string Nom, string shapenom, SceneObjet3D Parent)
        {
            radius = shapeSphere.Radius;
            offset = shapeSphere.Center;
            sphere = shapeSphere;

            shapeNom = shapenom;

            nom = Nom;

            parent = Parent;
            hitGroups = parent.hitGroupsDefault;
            parent.d6Scenegraph.cleanSet.Add(this);
            immortal = parent.immortal;
        }
        #endregion
        #region Collision
        internal bool TestSphereCollision(ColSphere cible)
        {
            // Swept test: a ray runs from oldCenter toward the current center, against the target
            // grown by this sphere's radius. A hit counts only within the distance travelled.
            // Example: a move from (0,0,0) to (10,0,0), own radius 1, and a target of radius 2 at
            // (5,0.5,0). The grown radius is 3, and the ray enters it at about 2.04, which is at
            // most 10, so the result is true. The != check prevents normalizing a zero vector.
            if (HighSpeedMode && isMove && sphere.Center != oldCenter)
            {
                Ray ray= new Ray();
                ray.Position = oldCenter;
                ray.Direction = Vector3.Normalize(sphere.Center - oldCenter);

                float distance = Vector3.Distance(oldCenter, sphere.Center);
                cible.sphere.Radius = cible.radius + radius;

                float? intersects = ray.Intersects(cible.sphere);
                // Restores the target's real radius before returning, otherwise later tests
                // against it would use the enlarged sphere.
                cible.sphere.Radius = cible.radius;

                if (intersects != null && intersects <= distance)
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Plain overlap of the two current spheres, used when the swept test does not
                // apply.
                return sphere.Intersects(cible.sphere);
            }
        }
        /// <summary>
        /// Does nothing when no onContact handler is set.
        /// </summary>
        internal void Callback(ColSphere hitsphere)
        {
            if (onContact != null)
            {
                onContact(this, hitsphere);
            }
        }
        #endregion
        #region Secondary
        /// <summary>
        /// Mise à jour de la position de la sphère de collision en lui donnant l'offset
        /// </summary>
        public void UpdatePosition()
        {
            // Without a bone, offset is rotated by the parent's rotation and then moved to its
            // position. For example, offset (0,1,0) with no rotation and position (5,0,0) gives
            // center (5,1,0).
            if (boneIndex < 0)
            {
                Vector3 aVector = Vector3.Transform(offset, parent.rotationMatrix);
                sphere.Center = aVector + parent.position;
            }
            else
            {
                // For avatars the avatar world is refreshed first, so the bone matrix reflects the
                // current placement.
                Matrix objectAbsoluteTransform = Matrix.Identity;
                if (parent.isAvatar)
                {
                    parent.UpdateAvatarWorld();
                    objectAbsoluteTransform = parent.avatarAnimator.GetBoneMatrix(boneIndex, parent.avatarRenderer, parent.avatarRenderer.World);
                }
                else
                {
                    objectAbsoluteTransform = parent.animator.GetBoneMatrix(boneIndex);
                }

                // Only the bone's rotation is applied to offset and the decomposed scale is
                // discarded, so the offset keeps its length. A zero offset skips decomposition and
                // takes the bone's translation directly.
                if(offset!= Vector3.Zero)
                {
                    Vector3 scale;
                    Quaternion rotation = Quaternion.Identity;
                    Vector3 translation;
                    objectAbsoluteTransform.Decompose(out scale, out rotation, out translation);

                    Vector3 aVector = Vector3.Transform(offset, rotation);
                    sphere.Center = aVector + translation;
                }
                else
                {
                    sphere.Center = objectAbsoluteTransform.Translation;
                }
            }
        }
        /// <summary>
        /// Mise à jour de la position de la sphère de collision en lui donnant l'offset
        /// </summary>
        internal void LastUpdatePosition()
        {
            // Same placement as UpdatePosition, but skipped while isUpdated is true.
            if (isUpdated)
            {
                return;
            }
            isUpdated = true;

            if (boneIndex < 0)
            {
                Vector3 aVector = Vector3.Transform(offset, parent.rotationMatrix);
                sphere.Center = aVector + parent.position;
            }
            else
            {
                Matrix objectAbsoluteTransform = Matrix.Identity;

                if (parent.isAvatar)
                {
                    parent.UpdateAvatarWorld();
                    objectAbsoluteTransform = parent.avatarAnimator.GetBoneMatrix(boneIndex, parent.avatarRenderer, parent.avatarRenderer.World);
                }
                else
                {
                    objectAbsoluteTransform = parent.animator.GetBoneMatrix(boneIndex);
                }

                if (offset != Vector3.Zero)
                {
                    Vector3 scale;
                    Quaternion rotation = Quaternion.Identity;
                    Vector3 translation;
                    objectAbsoluteTransform.Decompose(out scale, out rotation, out translation);

                    Vector3 aVector = Vector3.Transform(offset, rotation);
                    sphere.Center = aVector + translation;
                }
                else
                {
                    sphere.Center = objectAbsoluteTransform.Translation;
                }
            }
        }
        #endregion
        #region IDeletable
        /// <summary>
        /// Releases the references; because parent becomes null, the flag setters and position
        /// updates would throw if used after this call.
        /// </summary>
        public void Delete()
        {
            onContact = null;
            mesh = null;
            parent = null;
            hitGroups.Clear();
            hitGroups.TrimExcess();
            hitGroups = null;
        }
        #endregion
    }
}
