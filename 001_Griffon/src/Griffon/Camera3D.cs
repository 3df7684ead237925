using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Griffon
{
    /// <summary>
    /// In lock mode the camera orbits the target at orbitDistance. Otherwise it aims one unit
    /// straight ahead along its rotation.
    /// </summary>
    public class Camera3D : SceneObjet3D
    {
        public AudioListener audioListener = new AudioListener();
        /// <summary>
        /// Read once from the viewport at construction. After a resize, set it again and call
        /// UpdateProj.
        /// </summary>
        public float aspectRatio = d6.GraphicsDevice.Viewport.AspectRatio;
        /// <summary>
        /// Stored in radians; foV reads and writes degrees.
        /// </summary>
        internal float fovRad = MathHelper.ToRadians(70);
        internal float d6VisionMin = 1f;
        internal float d6VisionMax = 50000f;
        public float visionMinShadow1 = 1f;
        public float visionMaxShadow1 = 100;

        internal Vector3 RotateVue = Vector3.Up;
        internal Vector3 d6Cible = Vector3.Forward;
        internal Vector3 shakeOffset = Vector3.Zero;
        internal Vector3 ciblePos = Vector3.Zero;
        internal Vector3 transref = Vector3.Forward;
        internal Vector3 orbit = Vector3.Zero;

        public Vector3 orbitDistance = new Vector3(0, 0, 200);
        public Vector3 cameraOffset = new Vector3(0, 0, 0);
        public Matrix view, projection;

        internal BoundingFrustum d6Frustum = new BoundingFrustum(Matrix.Identity);
        /// <summary>
        /// Filled by ZoneCheckInterior as position, aim point, box min, box max. Update compares
        /// the first two to see whether the camera or its aim has moved.
        /// </summary>
        internal List<Vector3> boxList = new List<Vector3>(4);

        internal Ray rayTarget;
        internal OCTreeIntersection wallInterect;
        public float cameraSize = 25f;

        internal Vector3[] boxArray = new Vector3[2];

        internal SceneObjet3D d6CibleObjet3D;

        internal bool shakeON = false;
        internal float shakeTimer;
        internal float shakeDuration;
        internal float shakeMagnitude;
        internal BoundingFrustum frustumBound = new BoundingFrustum(Matrix.Identity);
        internal BoundingFrustum frustumCloseBound = new BoundingFrustum(Matrix.Identity);

        private bool goModeLock = false;
        internal List<Camera3D> camLinkList = new List<Camera3D>() ;
        internal bool linked;
        internal Camera3D camLink;

        internal BoundingBox rayBound;
        internal float interectDistance;
        internal Vector3 collisionOrbitDistance;


        public Camera3D(SceneGraph scene)
        {
            // The camera itself is never drawn.
            visible = false;

            d6Scenegraph = scene;
            scene.Set3D.Add(this);
            scene.cleanSet.Add(this);

            Content = scene.Content;

            // A cube of side 2 × cameraSize around the camera, -25..25 by default. A later change
            // to cameraSize does not rebuild it.
            boxOffSetmin = new Vector3(-cameraSize, -cameraSize, -cameraSize);
            boxOffSetmax = new Vector3(cameraSize, cameraSize, cameraSize);

            boxArray[0] = boxOffSetmin;
            boxArray[1] = boxOffSetmax;

            boundBox = BoundingBox.CreateFromPoints(boxArray);

            UpdateProj();
            // Runs after UpdateProj so the frustums are rebuilt with a real view matrix, not the
            // default one.
            UpdateView();
                       
        }

        internal override void Cleanup()
        {
            if(wallInterect.Node!=null)
            {
                wallInterect.Node.Vertices = null;
                wallInterect.Node.Indices = null;
                wallInterect.Node.Planes = null;
                wallInterect.Node.Children = null;
                wallInterect.Node = null;
            }
            // Followers are detached so they stop copying this camera's rotation.
            foreach(Camera3D cam in camLinkList)
            {
                cam.camLink = null;
                cam.linked = false;
            }
            camLinkList.Clear();
            camLinkList.TrimExcess();

            cibleObjet3D = null;
            modeLock = false;
            camLinkList = null;

            DeleteRefs();
        }

        internal override void ReInit()
        {
            if (wallInterect.Node != null)
            {
                wallInterect.Node.Vertices = null;
                wallInterect.Node.Indices = null;
                wallInterect.Node.Planes = null;
                wallInterect.Node.Children = null;
                wallInterect.Node = null;
            }

            foreach (Camera3D cam in camLinkList)
            {
                cam.camLink = null;
                cam.linked = false;
            }
            camLinkList.Clear();
            camLinkList.TrimExcess();
            cibleObjet3D = null;
            modeLock = false;

            // Unlike Cleanup, the emptied link list is kept so the camera can be reused.
            base.ReInit();
        }

        public void UpdateAllLinks(Boolean val)
        {
            foreach (Camera3D cam in camLinkList)
            {
                cam.UpdateLink(val);
            }
        }

        public void LinkToCam(Camera3D camlinkedto)
        {
            camLink = camlinkedto;
            linked = true;

            // Prevents a duplicate entry, which would run UpdateLink twice per change.
            if (!camLink.camLinkList.Contains(this))
            {
                camLink.camLinkList.Add(this);
            }
        }

        public void UpdateLink(bool val)
        {
            // Only reached through the leader's camLinkList, so camLink is set.
            rotation = camLink.rotation;
            rotateVue = camLink.rotateVue;
            // The leader passes true from UpdateProj to share its field of view, and false from
            // UpdateCamRotation.
            if(val)
            {
                foV = camLink.foV;
                UpdateProj();
            }
            
            UpdateCamRotation();
        }

        public float foV
        {
            get
            {
                return MathHelper.ToDegrees(fovRad);
            }
            
            set
            {
                fovRad = MathHelper.ToRadians(value);
                UpdateProj();
            }
        }

        public float visionMin
        {
            get
            {
                return d6VisionMin;
            }

            set
            {
                d6VisionMin = value;
                UpdateProj();
            }
        }

        public float visionMax
        {
            get
            {
                return d6VisionMax;
            }

            set
            {
                d6VisionMax = value;
                UpdateProj();
            }
        }

        public Vector3 rotateVue
        {
            get
            {
                return RotateVue;
            }

            set
            {
                RotateVue = value;
                UpdateView();
            }
        }

        public Vector3 cible
        {
            get
            {
                return d6Cible;
            }

            set
            {
                d6Cible = value;
                UpdateView();
            }
        }

        public SceneObjet3D cibleObjet3D
        {
            get
            {
                return d6CibleObjet3D;
            }

            set
            {
                if(d6CibleObjet3D != null)
                {
                    // The target notifies the cameras in its set when it moves, so the old target
                    // must drop this one first.
                    d6CibleObjet3D.camCallbackSet.Remove(this);
                }
                d6CibleObjet3D = value;
                if(value != null)
                {
                    value.camCallbackSet.Add(this);
                    OnCibleUpdate();
                }
            }
        }

        public bool modeLock
        {
            get
            {
                return goModeLock;
            }
            set
            {
                goModeLock = value;

                // Unlocking places the aim point in front of the camera. Locking moves the camera
                // onto its orbit around the aim point.
                if (!value)
                {
                    UpdateCamRotation();
                }
                else
                {
                    UpdateCamRotation();
                    if (cibleObjet3D != null)
                    {
                        OnCibleUpdate();
                    }
                }
            }
        }

        internal BoundingFrustum frustumShadow1
        {
            get
            {
                // Rebuilt into the shared d6Frustum on each read, so an earlier returned frustum
                // changes too. Near and far are 1 and 100 by default.
                d6Frustum.Matrix = view * Matrix.CreatePerspectiveFieldOfView(fovRad, aspectRatio,
                    visionMinShadow1, visionMaxShadow1);
                return d6Frustum;
            }
        }

        public override float rotationX
        {
            get
            {
                return base.rotationX;
            }

            set
            {
                base.rotationX = value;
                UpdateCamRotation();
            }
        }

        public override float rotationY
        {
            get
            {
                return base.rotationY;
            }

            set
            {
                base.rotationY = value;
                UpdateCamRotation();
            }
        }

        public override float rotationZ
        {
            get
            {
                return base.rotationZ;
            }

            set
            {
                // Roll does not call UpdateCamRotation, so the view is not rebuilt here.
                base.rotationZ = value;
            }
        }

        public override SceneGraph scenegraph
        {
            get
            {
                return base.scenegraph;
            }
            // Assignments are ignored; the camera stays in the scene given to the constructor.
            set
            {

            }
        }

        public override void SetPosition(float x, float y, float z)
        {
            base.SetPosition(x, y, z);
            UpdateView();
        }

        internal override void SetPositionMove(float x, float y, float z)
        {
            base.SetPositionMove(x, y, z);
            UpdateView();
        }

        public override void SetRotation(float x, float y, float z)
        {
            base.SetRotation(x, y, z);
            UpdateCamRotation();
        }

        internal override void SetRotationMove(float x, float y, float z)
        {
            base.SetRotationMove(x, y, z);
            UpdateCamRotation();
        }

        public void SetOrbitDistance(float x, float y, float z)
        {
            orbitDistance.X = x;
            orbitDistance.Y = y;
            orbitDistance.Z = z;
            UpdateCamRotation();
        }

        public Vector3 getRotationNormal()
        {
            // Unit vector from the aim point to the camera; NaN when both coincide.
            return Vector3.Normalize(position - cible);
        }

        internal override void ZoneCheck()
        {
            // When locked on a target, ZoneCheckInterior handles zones over the whole
            // camera-to-target span instead.
            if(cibleObjet3D!=null && goModeLock)
            {
                return;
            }
            base.ZoneCheck();
        }

        internal void OnCibleUpdate()
        {
            if (cibleObjet3D != null && goModeLock)
            {
                // cameraOffset shifts the aim point, e.g. (0, 50, 0) aims 50 units above the
                // target.
                d6Cible = cibleObjet3D.d6Position + cameraOffset;
                UpdateCamRotation();
                // Order matters: the camera is placed first, zones are then refreshed, and
                // RayCollision tests the objects in those zones.
                ZoneCheckInterior();
                RayCollision();
            }
        }

        internal override void Update()
        {
            // Audio uses scene units divided by 100, e.g. (500, 0, 0) becomes (5, 0, 0).
            audioListener.Position = position / 100f;
            base.Update();
            
            audioListener.Velocity = baseVelocity / 100f;
            audioListener.Forward = d6.RotationToDirection(rotationMatrix, Vector3.Forward);
            audioListener.Up = this.RotateVue;

            if (cibleObjet3D != null && goModeLock)
            {
                if (d6Position != boxList[0] || d6Cible != boxList[1])
                {
                    ZoneCheckInterior();
                    RayCollision();
                }
                
            }

            if(shakeON)
            {
                // shakeDuration uses the units of d6.updateTime. A zero duration ends on the first
                // frame, and the offset is reset to zero.
                shakeTimer += d6.updateTime;
                if(shakeTimer >= shakeDuration)
                {
                    shakeON = false;
                    shakeTimer = shakeDuration;
                }

                float progress = (shakeTimer / shakeDuration);
                // Quadratic falloff: at halfway the shake is 0.75 × magnitude, and at the end it
                // is 0.
                float magnitude = shakeMagnitude * (1f-progress*progress);

                // Each axis is uniform in [-1, 1) scaled by the current magnitude.
                shakeOffset = new Vector3((float)d6.random.NextDouble() * 2f - 1f, (float)d6.random.NextDouble() * 2f - 1f, (float)d6.random.NextDouble() * 2f - 1f)
                    * magnitude;

                if(!shakeON)
                {
                    shakeOffset = Vector3.Zero;
                }
            }
        }

        internal void boundSetPoint(ref List<Vector3> pointList, out Vector3 min, out Vector3 max)
        {
            // An empty list leaves both corners at zero.
            min = Vector3.Zero;
            max = Vector3.Zero;

            bool NotFirst = false;

            foreach (Vector3 p in pointList)
            {
                if (!NotFirst)
                {
                    min = p;
                    max = p;
                    NotFirst = true;
                }
                else
                {
                    if (p.X < min.X)
                    {
                        min.X = p.X;
                    }

                    if (p.Y < min.Y)
                    {
                        min.Y = p.Y;
                    }

                    if (p.Z < min.Z)
                    {
                        min.Z = p.Z;
                    }

                    if (p.X > max.X)
                    {
                        max.X = p.X;
                    }

                    if (p.Y > max.Y)
                    {
                        max.Y = p.Y;
                    }

                    if (p.Z > max.Z)
                    {
                        max.Z = p.Z;
                    }
                }
            }


        }

        internal virtual void ZoneCheckInterior()
        {
            // The box covers the camera, the aim point and the camera's cube, so every zone along
            // the line of sight is listed.
            boxList.Clear();

            boxList.Add(d6Position);
            boxList.Add(d6Cible);
            boxList.Add(boxOffSetmin + d6Position);
            boxList.Add(boxOffSetmax + d6Position);

            boundSetPoint(ref boxList, out rayBound.Min, out rayBound.Max);

            #region "bounding box calc 1"
            // Cell index = floor(coordinate / zoneSize), e.g. zoneSize 1000: x -250 gives -1 and x
            // 1500 gives 1.
            posMin = rayBound.Min / scenegraph.zoneSize;
            posMin.X = (float)Math.Floor(posMin.X);
            posMin.Y = (float)Math.Floor(posMin.Y);
            posMin.Z = (float)Math.Floor(posMin.Z);

            posMax = rayBound.Max / scenegraph.zoneSize;
            posMax.X = (float)Math.Floor(posMax.X);
            posMax.Y = (float)Math.Floor(posMax.Y);
            posMax.Z = (float)Math.Floor(posMax.Z);
            #endregion

                // Zone lists are rebuilt only when the covered cell range changes.
                if (posMin != posMinOld || posMax != posMaxOld)
                {
                    foreach (List<SceneObjet3D> setZone in zoneList)
                    {
                        setZone.Remove(this);
                    }
                    zoneList.Clear();

                    if (posMax != posMin)
                    {
                        for (float x = posMin.X; x <= posMax.X; x++)
                        {
                            for (float y = posMin.Y; y <= posMax.Y; y++)
                            {
                                for (float z = posMin.Z; z <= posMax.Z; z++)
                                {
                                    Vector3 v = new Vector3(x, y, z);
                                    v = CorrectionGrid(v);
                                    // The dictionary indexer throws if the corrected cell has no
                                    // entry.
                                    zoneList.Add(scenegraph.sceneZoneDico[v]);
                                    scenegraph.sceneZoneDico[v].Add(this);
                                }
                            }
                        }

                    }
                    else
                    {
                        zoneList.Add(scenegraph.sceneZoneDico[CorrectionGrid(posMin)]);
                        scenegraph.sceneZoneDico[CorrectionGrid(posMin)].Add(this);
                    }
                    posMinOld = posMin;
                    posMaxOld = posMax;
                }
            if(!zoneActif)
            {
                zoneActif = true;
            }
        }

        internal void RayCollision()
        {
            collideList.Clear();
            collideIDList.Clear();

            foreach (List<SceneObjet3D> zone in zoneList)
            {
                foreach (SceneObjet3D obj in zone)
                {
                    
                    if (obj.octON)
                    {
                        if (collisionGroups.Contains(obj.memberGroup))
                        {
                            if (obj.ID != ID)
                            {
                                // An object present in several zones is tested only once.
                                if (!collideIDList.Contains(obj.ID))
                                {
                                    if (rayBound.Intersects(obj.boundBox))
                                    {
                                        collideIDList.Add(obj.ID);
                                        collideList.Add(obj);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (collideList.Count > 0)
            {
                // Only hits closer than the orbit distance plus cameraSize pull the camera in.
                float nearest = orbitDistance.Z + cameraSize;
                foreach (SceneObjet3D obj in collideList)
                {
                                      
                    rayTarget.Position = cible;

                    
                    // The shake offsets cancel, so the ray runs from the aim point toward the
                    // camera.
                    rayTarget.Direction = Vector3.Normalize(d6Position + shakeOffset - (cible + shakeOffset));
                    worldSphereColliders.Clear();
                    obj.colOctree.GetIntersectingPolygon(ref rayTarget, out wallInterect);

                    // Vector3.Zero is read as no hit.
                    if (wallInterect.IntersectionPoint != Vector3.Zero)
                    {
                        interectDistance = (wallInterect.IntersectionPoint - cible).Length();
                        if(interectDistance < nearest)
                        {
                            nearest = interectDistance;
                            collisionOrbitDistance = orbitDistance;
                            // The camera stops cameraSize short of the wall, e.g. a hit 150 from
                            // the target with cameraSize 25 gives 125. The nearest hit over all
                            // objects wins.
                            collisionOrbitDistance.Z = interectDistance - cameraSize;
                            orbit = Vector3.Transform(collisionOrbitDistance, rotationMatrix);
                            position = orbit + cible;
                        }
                        
                        
                    }
                }
                
            }
            else
            {
                worldSphere.Center = worldSphereOffSet + position;
            }
        }

        public void Shake(float magnitude, float duration)
        {
            shakeON = true;
            shakeMagnitude = magnitude;
            shakeDuration = duration;
            shakeTimer = 0f;
        }

        public void UpdateMove(Vector3 velocity)
        {
            // velocity is per unit of update time.
            velocity *= d6.updateTime;

            if (goModeLock)
            {
                // When locked, movement changes the orbit offset rather than the world position.
                orbitDistance += velocity;
                UpdateCamRotation();
            }
            else
            {
                // In free mode velocity is in camera axes, so (0, 0, -10) moves forward along the
                // view.
                Vector3 v = Vector3.Transform(velocity, rotationMatrix);

                SetPosition(d6Position.X + v.X, d6Position.Y + v.Y, d6Position.Z + v.Z);

                if (!goModeLock)
                {
                    cible = d6Position + transref;
                }

                UpdateView();
            }
        }

        public void UpdateProj()
        {
            projection = Matrix.CreatePerspectiveFieldOfView(fovRad, aspectRatio, d6VisionMin, d6VisionMax);
            UpdateAllLinks(true);
            UpdateFrustrum();
        }

        public void UpdateView()
        {
            // Shaking both the eye and the aim point moves the view without turning it.
            view = Matrix.CreateLookAt(d6Position + shakeOffset, d6Cible + shakeOffset, RotateVue);

            UpdateFrustrum();
        }
        public void UpdateCamRotation()
        {
            
            if (goModeLock)
            {
                // Example: with no rotation and orbitDistance (0, 0, 200), the camera sits 200
                // units along +Z from the aim point.
                orbit = Vector3.Transform(orbitDistance, rotationMatrix);
                position = orbit + cible;
                
            }
            else
            {
                transref = Vector3.Transform(Vector3.Forward, rotationMatrix);
                cible = transref + d6Position;
            }
            UpdateView();
            UpdateAllLinks(false);
        }

        public void UpdateFrustrum()
        {
            frustumBound.Matrix = view * projection;
            // The close frustum always uses near 1 and far 700, whatever visionMin and visionMax
            // are.
            frustumCloseBound.Matrix = view * Matrix.CreatePerspectiveFieldOfView(fovRad, aspectRatio, 1, 700f);
        }
    }
}
