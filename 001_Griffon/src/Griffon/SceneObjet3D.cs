/*
 * Holds a 3D scene object's model or avatar, transform, motion, collision spheres and mount links,
 * and draws it with one of several shader setups. The transform setters only store values and flag
 * the object as moving. Update then runs animation, the OnUpdate hook, the rotation, velocity and
 * gravity steps and zone assignment. It then places the object in the scene graph's move or finish
 * sets for the Collision, ActionCollision and FinishMouvement steps; the last one rebuilds
 * worldMatrix, notifies cameras and moves mounted children. Model loading reads mesh-name
 * conventions to build collision spheres, the world sphere, the bound volume and the render list,
 * so scene graph, content, scale and normal map should be set before the model.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GriffonPipelineObjects;

namespace Griffon {
    /// <summary>
    /// A scene-graph object that registers itself in its SceneGraph's Set3D and cleanSet when
    /// assigned. It implements IDeletable through Delete, which either reinitialises an immortal
    /// object or runs OnDelete, DeleteRefs and Cleanup in that order.
    /// </summary>
    public class SceneObjet3D : BaseObjet, IDeletable {

        // Initialisation
        // ----------------------------------------------        
        public SceneObjet3D() {
            // Builds the initial transform from the defaults (scale 1, zero rotation, origin), so
            // worldMatrix is valid before any setter or FinishMouvement runs.
            scaleMatrix = Matrix.CreateScale(this.scale);
            rotationMatrix = Matrix.CreateFromYawPitchRoll(rotationRad.Y, rotationRad.X, rotationRad.Z);
            positionMatrix = Matrix.CreateTranslation(this.d6Position);
            // The product order is scale, then rotation, then translation, so the model is scaled
            // and rotated about its own origin before being moved to d6Position; FinishMouvement
            // rebuilds worldMatrix with the same order.
            worldMatrix = scaleMatrix * rotationMatrix * positionMatrix;
            oldWorldViewProj = worldMatrix;
        }

        // Variables générales //////////////////////////////////////////////////////
        #region variables génerales
        public bool visible = true;
        /// <summary>
        /// An immortal object survives Delete: Delete calls ReInit instead of OnDelete, DeleteRefs
        /// and Cleanup.
        /// </summary>
        private bool d6Immortal = false;
        public bool immortal {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }

        public bool isOnScreen = false;
        internal bool isPaused = false;   //mise en pause automatique (IA, physique, collision et animation)
        /// <summary>
        /// Pause and disable share the same schedule pausing. The schedules are held whenever
        /// either flag is on, and they are resumed only when the last of the two flags is cleared.
        /// </summary>
        public bool pause {
            get { return isPaused; }
            set {
                // While disabled, the schedules were already paused by the disable setter, so only
                // the flag is stored here; clearing pause then leaves them paused until disable is
                // also cleared.
                if (isDisabled) {
                    isPaused = value;
                    return;
                }
                //unpause
                if (isPaused && !value) {
                    // Resumes schedules only on a true-to-false transition; setting false while
                    // already unpaused changes nothing.
                    foreach (ScheduleObjet sched in this.schedList)
                        sched.PauseSched(false);
                }
                //pause
                if (!isPaused) {
                    // Pauses schedules only on a false-to-true transition, so repeated pause =
                    // true calls do not pause them twice.
                    if (value) {
                        foreach (ScheduleObjet sched in this.schedList)
                            sched.PauseSched(true);
                    }
                }
                isPaused = value;
            }
        }

        internal bool isDisabled = false;   //mise en pause automatique (IA, physique, collision et animation)
        /// <summary>
        /// Mirror of pause: when the object is already paused, only the flag is stored because the
        /// schedules are already held.
        /// </summary>
        public bool disable {
            get { return isDisabled; }
            set {
                if (isPaused) {
                    isDisabled = value;
                    return;
                }
                //unpause
                if (isDisabled && !value) {
                    foreach (ScheduleObjet sched in this.schedList)
                        sched.PauseSched(false);
                }
                //pause
                if (!isDisabled) {
                    if (value) {
                        foreach (ScheduleObjet sched in this.schedList)
                            sched.PauseSched(true);
                    }
                }
                isDisabled = value;
            }
        }

        /// <summary>
        /// Every external list this object was added to through AddtoList. DeleteRefs walks it so
        /// that the object leaves all of them when deleted.
        /// </summary>
        public List<List<SceneObjet3D>> listSet = new List<List<SceneObjet3D>>();

        internal SceneGraph d6Scenegraph;
        /// <summary>
        /// Assigning a scene graph moves the object: it leaves the previous graph's Set3D and
        /// cleanSet and joins the new graph's. Unless a custom ContentManager was set, it also
        /// adopts the new graph's Content.
        /// </summary>
        public virtual SceneGraph scenegraph {
            get { return d6Scenegraph; }
            set {
                // Null and re-assigning the current graph are both ignored, so this setter can
                // never detach the object from a graph.
                if (value != null && value != d6Scenegraph) {
                    if (d6Scenegraph != null) {
                        d6Scenegraph.Set3D.Remove(this);
                        d6Scenegraph.cleanSet.Remove(this);
                    }
                    //if contentmanager is not custom, update it too
                    if (!customContent)
                        this.Content = value.Content;
                    // Set3D and cleanSet are kept together: the object is added to both here and
                    // removed from both when it moves to another graph.
                    value.Set3D.Add(this);
                    value.cleanSet.Add(this);
                    d6Scenegraph = value;
                }
            }
        }

        protected ContentManager Content;
        private bool customContent = false;
        /// <summary>
        /// A non-null value pins a custom ContentManager that later scene-graph changes won't
        /// replace. Null reverts to the current scene graph's Content, if there is one, and lets
        /// graph changes update it again.
        /// </summary>
        public ContentManager ContentCustom {
            get { return Content; }
            set {
                if (value != null) {
                    Content = value;
                    customContent = true;
                }
                else {
                    if (scenegraph != null)
                        Content = scenegraph.Content;
                    customContent = false;
                }
            }
        }

        /// <summary>
        /// Persistence is keyed by the object's nom in a shared list on d6. Setting true adds the
        /// name only if it is absent and setting false removes it, so the list never holds
        /// duplicates of one name.
        /// </summary>
        public bool persistantMainSwitch {
            get { return d6.persistanceMainList.Contains(this.nom); }
            set {
                if (value && !d6.persistanceMainList.Contains(this.nom))
                    d6.persistanceMainList.Add(this.nom);
                else if (!value && d6.persistanceMainList.Contains(this.nom))
                    d6.persistanceMainList.Remove(this.nom);
            }
        }

        /// <summary>
        /// Same membership toggle as persistantMainSwitch, but against the chapter-level list.
        /// </summary>
        public bool persistantChapterSwitch {
            get { return d6.persistanceChapterList.Contains(this.nom); }
            set {
                if (value && !d6.persistanceChapterList.Contains(this.nom))
                    d6.persistanceChapterList.Add(this.nom);
                else if (!value && d6.persistanceChapterList.Contains(this.nom))
                    d6.persistanceChapterList.Remove(this.nom);
            }
        }

        internal float d6Scale = 1;
        internal Vector3 d6ScaleVector = Vector3.One;
        internal Vector3 d6Position = Vector3.Zero;
        /// <summary>
        /// Rotation is stored in radians; every public rotation accessor takes and returns degrees
        /// and converts at the boundary.
        /// </summary>
        protected Vector3 rotationRad = Vector3.Zero;

        //WorldMatrix
        public Matrix scaleMatrix;
        public Matrix rotationMatrix;
        public Matrix positionMatrix;
        /// <summary>
        /// worldMatrix is not refreshed by the setters. It is recomputed from scaleMatrix,
        /// rotationMatrix and positionMatrix only in FinishMouvement, so it reflects the last
        /// finished frame.
        /// </summary>
        public Matrix worldMatrix;
        internal Matrix oldWorldViewProj;

        internal bool isNotInFrame = false;
        /// <summary>
        /// When true, Update stops copying the object's position into audioEmitter.Position,
        /// leaving the caller to position the emitter.
        /// </summary>
        public bool customAudioPosition = false;

        //SceneObjetManageur field access
        public float scale {
            get { return d6Scale; }
            // A uniform scale replaces scaleMatrix, overwriting any scaleVector set earlier;
            // whichever of the two setters ran last wins. LoadMeshes and Mount read this value, so
            // it must be set before loading the model or mounting.
            set {
                d6Scale = value;
                scaleMatrix = Matrix.CreateScale(d6Scale);
                UpdateWorldMatrix();
            }
        }
        public Vector3 scaleVector {
            get { return d6ScaleVector; }
            // A per-axis scale replaces scaleMatrix entirely; the scalar scale field is left
            // unchanged, so LoadMeshes and Mount still use the old scalar.
            set {
                d6ScaleVector = value;
                scaleMatrix = Matrix.CreateScale(d6ScaleVector);
                UpdateWorldMatrix();
            }
        }
        /// <summary>
        /// When present, Update copies position and per-frame displacement into the emitter, both
        /// divided by 100, and derives Forward from the rotation.
        /// </summary>
        public AudioEmitter audioEmitter;

        public bool isMounted = false;
        internal bool mountBone = false;
        internal bool mountAvatar = false;
        /// <summary>
        /// The object this one follows while isMounted; set by Mount and cleared by Unmount.
        /// </summary>
        internal SceneObjet3D mountCible = null;
        internal int mountBoneIndex = 0;
        public Vector3 rotationOffset = Vector3.Zero;
        public bool mountRotationFollow = true;
        /// <summary>
        /// Offset transform applied in front of the target's world or bone matrix. It is built by
        /// Mount as this object's scale times the rotation offset times the translation offset.
        /// </summary>
        internal Matrix matrixOffset;
        internal Matrix matrixCible;
        /// <summary>
        /// Objects mounted on this one. Each Mount adds itself here, and Unmount removes it, so
        /// FinishMouvement can reposition them after this object moves.
        /// </summary>
        internal List<SceneObjet3D> mountList = new List<SceneObjet3D>();
        public bool MountDirectMode = true;

        public Model Modele3D;
        internal string modelPath;
        /// <summary>
        /// Sized to the model's bone count by LoadMeshes.
        /// </summary>
        internal Matrix[] transforms;
        /// <summary>
        /// Cameras that follow this object. FinishMouvement calls OnCibleUpdate on each, and
        /// DeleteRefs clears their target reference.
        /// </summary>
        internal List<Camera3D> camCallbackSet = new List<Camera3D>();

               
        public bool noLighting = false;
        public bool shadowEmit = true;
        public bool shadowReceive = true;
        public float alphaAdd = 0;

        /// <summary>
        /// Changed only through Transparent, which keeps membership in the scene graph's alpha3DSet
        /// in step with this flag.
        /// </summary>
        internal bool d6Transparent = false;
        public bool alphaSortOnce = false;
        public bool alphaNoSort = false;
        public bool alphaUnderSorted = false;

        /// <summary>
        /// When set, Draw hands the render list and matrices to this delegate and skips all
        /// built-in effect setup.
        /// </summary>
        public voidModCustomDrawFunc customDraw = null;
        /// <summary>
        /// Meshes that passed the naming and callback filters in LoadMeshes; only these are drawn.
        /// </summary>
        public List<ModelMesh> meshRenderList = new List<ModelMesh>();
        /// <summary>
        /// Chosen by LoadModele from the model's first effect and decides which parameter set Draw,
        /// DrawWithShadow and DrawEmitShadow use.
        /// </summary>
        public ShaderMode shaderMode = ShaderMode.Basic;
        public float alphaIntensity = 1.0f;
        public Vector3 forceGlowColor = Vector3.Zero;
        public Vector3 light1Color = Vector3.Zero;
        public Vector3 light2Color = Vector3.Zero;
        public int alphaPriority = 100;
        /// <summary>
        /// Technique name selected in Draw for the Interior, Skinned and Static modes; the shadow
        /// passes use their own fixed technique names instead.
        /// </summary>
        public string shaderTechnique = "Technique1";
     
        internal Texture2D lightMapTexture;
        internal string lightMapPath;
        internal Texture2D normalMapTexture;
        internal string normalMapPath;

        /// <summary>
        /// Skin matrices sent to the skinned shader; refreshed from the animator at draw time
        /// unless DrawEmitShadow already did so this frame.
        /// </summary>
        public Matrix[] animBones;
        public SkinningData animSkinData;
        internal Animator animator;
        internal TimeSpan animTemps;
        public float animationSpeed = 1.0f;
        /// <summary>
        /// Set by DrawEmitShadow and cleared by Draw and DrawWithShadow. When set, the later pass
        /// in the same frame reuses animBones instead of fetching them again.
        /// </summary>
        internal bool animeDone = false;
        
        // Avatar //
        internal bool isAvatar = false;
        internal AvatarDescription avatarDescription;
        internal AvatarRenderer avatarRenderer;
        internal AvatarAnimator avatarAnimator;
        internal List<AvatarBaseAnime> avatarAnimations = new List<AvatarBaseAnime>();
        internal bool avatarLoaded = false;

        // Physique //
        // Movement vars
        public Vector3 velocity = Vector3.Zero;
        /// <summary>
        /// World-space velocity computed from a heading by VelocityYto or VelocityTo and applied
        /// like velocity.
        /// </summary>
        public Vector3 velocityTo = Vector3.Zero;
        public Vector3 velocityAngular = Vector3.Zero;
        /// <summary>
        /// Local-space velocity: UpdateVelocity rotates it by rotationMatrix each frame, so it
        /// follows the object's facing.
        /// </summary>
        public Vector3 velocityForward = Vector3.Zero;
        /// <summary>
        /// Non-zero for speed-based Moveto and zero for time-based Moveto; UpdateVelocity uses this
        /// to pick between the two interpolation schemes.
        /// </summary>
        public Vector3 velocityMoveto = Vector3.Zero;
        protected bool isMoving = false;                //movement has been updated from the previous frame
        protected bool isMoved = false;                 //tell if the object has been moved by another object
        protected bool hasVelocity = false;             //tell if the object has velocity or is moving
        /// <summary>
        /// Set by SetPosition; tells Update to skip the collision sweep for this move and
        /// UpdateGravity to ignore upward displacement.
        /// </summary>
        protected bool isTeleport = false;         
        /// <summary>
        /// Displacement between the last two FinishMouvement calls, used as the sweep vector in
        /// world collision and as the start value for progressive gravity.
        /// </summary>
        internal Vector3 totalVelocity = Vector3.Zero;
        /// <summary>
        /// Temporarily holds the start position in UpdateVelocity and ends as the displacement
        /// produced by that frame's velocity and move steps.
        /// </summary>
        public Vector3 baseVelocity = Vector3.Zero;

        public bool moveSmoothON = false;
        private Vector3 moveSmoothDestination;
        private float moveSmoothSpeed;
        /// <summary>
        /// Distance below which MoveSmooth stops easing.
        /// </summary>
        private float moveSmoothEnd;

        public bool rotateYsmoothON = false;
        private float rotateYsmoothDestination;
        private float rotateYsmoothSpeed;
        private float rotateYsmoothEnd;

        /// <summary>
        /// Downward pull used by UpdateGravity; zero disables falling and resets gravityCurrent.
        /// </summary>
        public float gravity = 0f;
        internal float gravityCurrent = 0;
        public bool gravProgressif = false;
        // Advanced Movement
        public bool moveToOn = false;
        public Vector3 moveToCible = Vector3.Zero;
        /// <summary>
        /// Elapsed time of a time-based Moveto, compared against moveToTime to get the
        /// interpolation fraction.
        /// </summary>
        internal TimeSpan moveToBaseTime;
        internal TimeSpan moveToTime;
        /// <summary>
        /// Start point of a time-based Moveto, kept fixed while moveToBaseTime advances.
        /// </summary>
        internal Vector3 moveToBasePosition;
        internal CallbackContainer movetoCallback;

        internal float angletargetY = 0;       // Target angle direction for Y axis;
        /// <summary>
        /// Degrees per second for a speed-based Y turn; zero means the turn is time-based and uses
        /// the base time and rotation fields instead.
        /// </summary>
        internal float angletargetYspeed = 0;
        protected bool angletargetYon = false;
        /// <summary>
        /// Starting angle of a time-based Y turn; SmoothStep interpolates from it towards
        /// angletargetY.
        /// </summary>
        internal float angletargetYBaseRotation = 0;
        internal TimeSpan angletargetYtime;
        internal TimeSpan angletargetYBaseTime;

        internal float angletargetX = 0;       // Target angle direction for X axis;
        protected bool angletargetXon = false;
        internal float angletargetXBaseRotation = 0;
        internal TimeSpan angletargetXtime;
        internal TimeSpan angletargetXBaseTime;

        internal float angletargetZ = 0;       // Target angle direction for Z axis;
        internal float angletargetZspeed = 0;
        protected bool angletargetZon = false;
        internal float angletargetZBaseRotation = 0;
        internal TimeSpan angletargetZtime;
        internal TimeSpan angletargetZBaseTime;

        /// <summary>
        /// Continuous Y spin in degrees per second; only positive values are applied by
        /// UpdateRotation.
        /// </summary>
        internal float RotationConstantY = 0;

        /// <summary>
        /// Scratch result reused by the CheckRay methods for each octree query.
        /// </summary>
        internal OCTreeIntersection rayIntersect = new OCTreeIntersection();

        // COLLISION ** //
        public bool CollisionSimple = false;
        /// <summary>
        /// When set, ZoneCheck stretches the bound sphere over the whole frame's motion and
        /// UpdateCollideList scans every object in Set3D rather than only those sharing a zone.
        /// </summary>
        public bool highSpeedCollision = false;

        /// <summary>
        /// Set by Collision and cleared by FinishMouvement, so the collision pass runs at most once
        /// between two finishes even if another object triggers it.
        /// </summary>
        internal bool collisionUpdated = false;
        /// <summary>
        /// Becomes true after the first ZoneCheck pass so the zone test runs at least once even for
        /// an object that never moves.
        /// </summary>
        internal bool zoneActif = false;

        public bool collisionON = false;                                        // Active le calcul des collisions
        /// <summary>
        /// Sphere used against world octrees; its center is worldSphereOffSet plus position,
        /// recomputed after each move.
        /// </summary>
        protected BoundingSphere worldSphere;
        internal Vector3 worldSphereOffSet = Vector3.Zero;
        public float worldSphereRadius = 0f;
        public float friction = 0.3f;
        /// <summary>
        /// Octree hits collected by the last MoveSphere pass and passed to
        /// onWorldCollisionCallback.
        /// </summary>
        internal List<OCTreeIntersection> worldSphereColliders = new List<OCTreeIntersection>();
        public bool collisionWithWorld = false;
        public bool collisionWithChar = false;
        public bool collisionHit = false;
        /// <summary>
        /// When above zero, Update enrols the object in action3DSet and skips the idle
        /// FinishAnimation branch.
        /// </summary>
        public int collisionAction = 0;

        /// <summary>
        /// Relative mass for character push-out in Collision; zero means this object is never
        /// pushed unless the other object also weighs zero.
        /// </summary>
        public float charWeight = 50f;

        /// <summary>
        /// All collision spheres built by LoadMeshes, in load order; colSphereIndexes maps each
        /// sphere's unique name to its index here.
        /// </summary>
        internal List<ColSphere> colSphereSet = new List<ColSphere>();
        internal Dictionary<string, int> colSphereIndexes = new Dictionary<string, int>();
        internal List<ColSphere> charSphereSet = new List<ColSphere>();
        internal List<ColSphere> hitSphereSet = new List<ColSphere>();
        internal List<ColSphere> actionSphereSet = new List<ColSphere>();


        /// <summary>
        /// Broad-phase volume used for frustum culling, zone tests and pair tests; its center is
        /// boundOffSet plus position.
        /// </summary>
        internal BoundingSphere boundSphere;
        internal float boundSphereRadius;
        internal bool boundON = false;
        internal BoundingBox boundBox;
        internal Vector3 boundOffSet = Vector3.Zero;
        internal Vector3 boxOffSetmin;
        internal Vector3 boxOffSetmax;
        /// <summary>
        /// Octree of this object's geometry, used by other objects' world collision and ray tests
        /// when octON is set.
        /// </summary>
        internal OCTree colOctree;
        internal bool octON = false;
        internal bool eventON = false;
        internal bool eventBoxON = false;

        // world bound
        internal Vector3 posMin = Vector3.Zero;
        internal Vector3 posMax = Vector3.Zero;
        internal Vector3 posMinOld;
        internal Vector3 posMaxOld;
        /// <summary>
        /// Zone lists this object currently sits in, kept so it can be removed from all of them
        /// when the covered cells change or on delete.
        /// </summary>
        internal List<List<SceneObjet3D>> zoneList = new List<List<SceneObjet3D>>();
        /// <summary>
        /// Candidates from the last UpdateCollideList; collideIDList holds their IDs to keep an
        /// object that appears in several zones from being listed twice.
        /// </summary>
        internal List<SceneObjet3D> collideList = new List<SceneObjet3D>();
        internal List<SceneObjet3D> collideCharList = new List<SceneObjet3D>();
        /// <summary>
        /// Subset of candidates that own an octree whose box meets this object's bound sphere;
        /// these are the only ones tested against world geometry or rays.
        /// </summary>
        internal List<SceneObjet3D> collideInterieurList = new List<SceneObjet3D>();
        internal List<int> collideIDList = new List<int>();

        //Custom collision attrib
        public int memberGroup = 0;
        /// <summary>
        /// An action sphere reacts to this object only when the sphere's hitGroups contains this
        /// memberHitGroup.
        /// </summary>
        public int memberHitGroup = 0;
        public List<int> collisionGroups = new List<int>() { 0 };
        public List<int> hitGroupsDefault = new List<int>() { 0 };

        /// <summary>
        /// Called by colliding objects; onEventCollisionCallback is used when this object is an
        /// event volume and runs through EventCallback.
        /// </summary>
        public voidModObjet3D onCollisionCallback;
        public voidModObjet3D onEventCollisionCallback;
        public voidModObjet3D onCharCollisionCallback;
        public voidModObjet3DListIntersect onWorldCollisionCallback;
        public boolModMesh meshLoadCallback;
        public CallbackContainer onAngleYCallback;

        /// <summary>
        /// Position at the last FinishMouvement; the difference from the current position is the
        /// motion that collision sweeps and bound stretching use.
        /// </summary>
        public Vector3 oldPosition = Vector3.Zero;
        /// <summary>
        /// Camera position saved by the previous draw and sent to the shaders as oldEyePosition.
        /// </summary>
        internal Vector3 oldCamPosition = Vector3.Zero;

        /// <summary>
        /// When set, the Static shader uses this texture instead of the model's own.
        /// </summary>
        public Texture2D manualtexture;
        #endregion

        #region variables fonction
        public virtual void OnMapLoaded() {
        }

        /// <summary>
        /// An immortal object is only reinitialised and stays alive. Otherwise OnDelete runs first,
        /// while the object is still fully linked, then DeleteRefs unlinks it and Cleanup releases
        /// its own data.
        /// </summary>
        public void Delete() {

            if (immortal) {
                ReInit();
                return;
            }
            OnDelete();
            DeleteRefs();
            Cleanup();
        }

        /// <summary>
        /// Unlinks the object from everything that references it: external lists, its collision
        /// spheres, objects mounted on it, zones, following cameras and every scene-graph set. The
        /// scene graph must still be assigned when this runs.
        /// </summary>
        internal override void DeleteRefs() {
            base.DeleteRefs();
            int i = listSet.Count;
            // j stays at 0 while i counts down: RemovefromList removes listSet[0] from listSet
            // each pass, so index 0 always holds the next list to process.
            for (int j = 0; j < i; i--) {
                List<SceneObjet3D> list = listSet[j];
                RemovefromList(list);
            }
            listSet.TrimExcess();

            i = colSphereSet.Count;
            for (int j = 0; j < i; j++) {
                ColSphere colS = colSphereSet[j];
                colS.parent = null;
            }

            i = mountList.Count;
            // Same pattern: each mounted object's Unmount removes it from this mountList, which
            // moves the next one to index 0.
            for (int j = 0; j < i; i--) {
                SceneObjet3D mounted = mountList[j];
                mounted.Unmount();
            }

            foreach (List<SceneObjet3D> zone in this.zoneList) {
                zone.Remove(this);
            }

            i = camCallbackSet.Count;
            for (int j = 0; j < i; j++) {
                // Cameras that target this object lose their target instead of keeping a reference
                // to a deleted object.
                camCallbackSet[j].cibleObjet3D = null;
            }

            // Each set is checked first so deleting an object that was never in a given set is
            // harmless.
            if (scenegraph.Set3D.Contains(this))
                scenegraph.Set3D.Remove(this);
            if (scenegraph.alpha3DSet.Contains(this))
                scenegraph.alpha3DSet.Remove(this);
            if (scenegraph.move3DSet.Contains(this))
                scenegraph.move3DSet.Remove(this);
            if (scenegraph.action3DSet.Contains(this))
                scenegraph.action3DSet.Remove(this);
            if (scenegraph.finishMove3DSet.Contains(this))
                scenegraph.finishMove3DSet.Remove(this);
        }
        /// <summary>
        /// Drops references to callbacks, models, textures, animators, avatar data and all
        /// collision lists, and sets most lists to null. Any later use of the object that walks
        /// these lists would hit a null reference, so this must be the last step of deletion.
        /// </summary>
        internal override void Cleanup() {
            this.scenegraph = null;
            this.Unmount();

            // The avatar renderer is disposed here, before its field is cleared; the later null
            // assignment alone would not release it.
            if (avatarRenderer != null) {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }

            this.onCollisionCallback = null;
            this.onEventCollisionCallback = null;
            this.onWorldCollisionCallback = null;
            this.meshLoadCallback = null;
            this.onAngleYCallback = null;

            this.mountList.Clear();
            this.mountList.TrimExcess();
            this.mountList = null;

            this.camCallbackSet.Clear();
            this.camCallbackSet.TrimExcess();
            this.camCallbackSet = null;

            this.Modele3D = null;
            this.meshRenderList.Clear();
            this.meshRenderList.TrimExcess();
            this.meshRenderList = null;
            this.lightMapTexture = null;
            this.normalMapTexture = null;
            this.animSkinData = null;
            this.animator = null;
            this.avatarDescription = null;
            this.avatarRenderer = null;
            this.avatarAnimator = null;
            this.avatarAnimations.Clear();
            this.avatarAnimations.TrimExcess();
            this.avatarAnimations = null;

            for (int i = 0; i < worldSphereColliders.Count; i++) {
                OCTreeIntersection inter = worldSphereColliders[i];
                inter.Node.Vertices = null;
                inter.Node.Indices = null;
                inter.Node.Planes = null;
                inter.Node.Children = null;
                inter.Node = null;
            }
            if (this.rayIntersect.Node != null) {
                rayIntersect.Node.Vertices = null;
                rayIntersect.Node.Indices = null;
                rayIntersect.Node.Planes = null;
                rayIntersect.Node.Children = null;
                rayIntersect.Node = null;
            }
            this.worldSphereColliders.Clear();
            this.worldSphereColliders.TrimExcess();
            this.worldSphereColliders = null;
            this.colSphereSet.Clear();
            this.colSphereSet.TrimExcess();
            this.colSphereSet = null;
            this.colSphereIndexes.Clear();
            this.colSphereIndexes = null;
            this.charSphereSet.Clear();
            this.charSphereSet.TrimExcess();
            this.charSphereSet = null;
            this.hitSphereSet.Clear();
            this.hitSphereSet.TrimExcess();
            this.hitSphereSet = null;
            this.actionSphereSet.Clear();
            this.actionSphereSet.TrimExcess();
            this.actionSphereSet = null;
            this.colOctree = null;
            this.zoneList.Clear();
            this.zoneList.TrimExcess();
            this.zoneList = null;
            this.collideList.Clear();
            this.collideList.TrimExcess();
            this.collideList = null;
            this.collideInterieurList.Clear();
            this.collideInterieurList.TrimExcess();
            this.collideInterieurList = null;
            this.collideIDList.Clear();
            this.collideIDList.TrimExcess();
            this.collideIDList = null;
            this.collideCharList.Clear();
            this.collideCharList.TrimExcess();
            this.collideCharList = null;
        }
        /// <summary>
        /// Used by Delete for immortal objects. It detaches the object from its mount target and
        /// frees every object mounted on it, then clears the per-frame collision lists, but keeps
        /// the lists themselves so the object stays usable.
        /// </summary>
        internal override void ReInit() {

            Unmount();
            int i = mountList.Count;
            // Same index-0 removal pattern as in DeleteRefs: each Unmount removes the child from
            // this mountList.
            for (int j = 0; j < i; i--) {
                SceneObjet3D mounted = mountList[j];
                mounted.Unmount();
            }
            mountList.Clear();
            mountList.TrimExcess();
            for (int k = 0; k < worldSphereColliders.Count; k++) {
                OCTreeIntersection inter = worldSphereColliders[k];
                inter.Node.Vertices = null;
                inter.Node.Indices = null;
                inter.Node.Planes = null;
                inter.Node.Children = null;
                inter.Node = null;
            }
            if (this.rayIntersect.Node != null) {
                rayIntersect.Node.Vertices = null;
                rayIntersect.Node.Indices = null;
                rayIntersect.Node.Planes = null;
                rayIntersect.Node.Children = null;
                rayIntersect.Node = null;
            }
            this.collideList.Clear();
            this.collideIDList.Clear();
            this.collideInterieurList.Clear();
            this.collideCharList.Clear();
            this.worldSphereColliders.Clear();
            base.ReInit();
        }

        /// <summary>
        /// Hook run by Delete before any references are removed, so overrides can still reach the
        /// scene graph and mounts.
        /// </summary>
        public virtual void OnDelete() {
        }
        #endregion

        #region set / get

        // Fonctions d'affectations de position ////////////////////////////////////////////////////////        
        public virtual void UpdateWorldMatrix()
        {
            // Only flags the object as moving; Update and FinishMouvement later decide whether it
            // goes through collision and when worldMatrix is rebuilt.
            isMoving = true;
            return;
        }

        /// <summary>
        /// Places the object directly: isTeleport makes the next Update skip the collision sweep
        /// and makes UpdateGravity ignore the upward jump.
        /// </summary>
        public virtual void SetPosition(float x, float y, float z) {
            d6Position.X = x;
            d6Position.Y = y;
            d6Position.Z = z;
            positionMatrix = Matrix.CreateTranslation(this.d6Position);
            UpdateWorldMatrix();
            isTeleport = true;
            return;
        }
        /// <summary>
        /// Used for motion steps: hasVelocity lets the next Update queue the object in move3DSet so
        /// the collision pass sweeps from oldPosition to here.
        /// </summary>
        internal virtual void SetPositionMove(float x, float y, float z) {
            d6Position.X = x;
            d6Position.Y = y;
            d6Position.Z = z;
            positionMatrix = Matrix.CreateTranslation(this.d6Position);
            UpdateWorldMatrix();
            hasVelocity = true;
            return;
        }

        /// <summary>
        /// Assigning position counts as a teleport, while positionMove below counts as movement
        /// that gets collision-tested.
        /// </summary>
        public Vector3 position {
            get { return d6Position; }
            set { this.SetPosition(value.X, value.Y, value.Z); }
        }
        //pour utilisation interne
        public Vector3 positionMove {
            // Reading gives the same value as position; writing goes through SetPositionMove and
            // so is collision-tested.
            get { return d6Position; }
            set { this.SetPositionMove(value.X, value.Y, value.Z); }
        }

        /// <summary>
        /// Angles in degrees for pitch (X), yaw (Y) and roll (Z); the matrix is built from them as
        /// yaw, pitch, roll.
        /// </summary>
        public virtual void SetRotation(float x, float y, float z) {
            rotationRad.X = MathHelper.ToRadians(x);
            rotationRad.Y = MathHelper.ToRadians(y);
            rotationRad.Z = MathHelper.ToRadians(z);
            rotationMatrix = Matrix.CreateFromYawPitchRoll(this.rotationRad.Y, this.rotationRad.X, this.rotationRad.Z);
            UpdateWorldMatrix();
            return;
        }
        /// <summary>
        /// Same conversion as SetRotation; rotation changes set no extra flag, so both versions
        /// behave identically.
        /// </summary>
        internal virtual void SetRotationMove(float x, float y, float z) {
            rotationRad.X = MathHelper.ToRadians(x);
            rotationRad.Y = MathHelper.ToRadians(y);
            rotationRad.Z = MathHelper.ToRadians(z);
            rotationMatrix = Matrix.CreateFromYawPitchRoll(this.rotationRad.Y, this.rotationRad.X, this.rotationRad.Z);
            UpdateWorldMatrix();
            return;
        }

        /// <summary>
        /// Returns degrees read back from the stored radians, so a round trip through this property
        /// rebuilds rotationMatrix from the stored angles; Unmount relies on that.
        /// </summary>
        public Vector3 rotation {
            get { return new Vector3(rotationX, rotationY, rotationZ); }
            set { this.SetRotation(value.X, value.Y, value.Z); }
        }

        /// <summary>
        /// The single-axis position setters only flag isMoving, setting neither isTeleport nor
        /// hasVelocity.
        /// </summary>
        public virtual float positionX {
            get { return position.X; }
            set {
                d6Position.X = value;
                positionMatrix = Matrix.CreateTranslation(d6Position);
                UpdateWorldMatrix();
                return;
            }
        }
        public virtual float positionY {
            get { return position.Y; }
            set {
                d6Position.Y = value;
                positionMatrix = Matrix.CreateTranslation(d6Position);
                UpdateWorldMatrix();
                return;
            }
        }
        public virtual float positionZ {
            get { return position.Z; }
            set {
                d6Position.Z = value;
                positionMatrix = Matrix.CreateTranslation(d6Position);
                UpdateWorldMatrix();
                return;
            }
        }
        /// <summary>
        /// The single-axis rotation properties read and write degrees and rebuild the whole
        /// rotation matrix from all three stored angles.
        /// </summary>
        public virtual float rotationX {
            get { return MathHelper.ToDegrees(rotationRad.X); }
            set {
                rotationRad.X = MathHelper.ToRadians(value);
                rotationMatrix = Matrix.CreateFromYawPitchRoll(this.rotationRad.Y, this.rotationRad.X, this.rotationRad.Z);
                UpdateWorldMatrix();
                return;
            }
        }
        public virtual float rotationY {
            get { return MathHelper.ToDegrees(rotationRad.Y); }
            set {
                rotationRad.Y = MathHelper.ToRadians(value);
                rotationMatrix = Matrix.CreateFromYawPitchRoll(this.rotationRad.Y, this.rotationRad.X, this.rotationRad.Z);
                UpdateWorldMatrix();
                return;
            }
        }
        public virtual float rotationZ {
            get { return MathHelper.ToDegrees(rotationRad.Z); }
            set {
                rotationRad.Z = MathHelper.ToRadians(value);
                rotationMatrix = Matrix.CreateFromYawPitchRoll(this.rotationRad.Y, this.rotationRad.X, this.rotationRad.Z);
                UpdateWorldMatrix();
                return;
            }
        }

        /// <summary>
        /// Loads the model through the current ContentManager and rebuilds shader mode, animation
        /// and meshes. Content and the scene graph must be set first, and normalMap and scale
        /// should already hold their final values, because LoadMeshes reads them.
        /// </summary>
        public virtual string modele {
            get { return modelPath; }
            set {
                modelPath = value;
                Modele3D = Content.Load<Model>(value);
                LoadModele();
            }
        }
        /// <summary>
        /// Adds or removes the object from the scene graph's alpha3DSet only when the value
        /// actually changes, so repeated assignments never duplicate the entry.
        /// </summary>
        public bool Transparent {
            get { return d6Transparent; }
            set {
                if (value && !d6Transparent) {
                    scenegraph.alpha3DSet.Add(this);
                }
                else if (!value && d6Transparent) {
                    scenegraph.alpha3DSet.Remove(this);
                }
                d6Transparent = value;
            }
        }

        /// <summary>
        /// Only loads and stores the texture; no shader parameter is set here.
        /// </summary>
        public string lightMap {
            get { return lightMapPath; }
            set {
                lightMapPath = value;
                lightMapTexture = Content.Load<Texture2D>(value);
            }
        }
        /// <summary>
        /// The normal map is pushed into each non-basic mesh effect ("NormalMap0") only during
        /// LoadMeshes, so it must be set before modele to have any effect.
        /// </summary>
        public string normalMap {
            get { return normalMapPath; }
            set {
                normalMapPath = value;
                normalMapTexture = Content.Load<Texture2D>(value);
            }
        }
        /// <summary>
        /// Picks the shader mode from the first effect of the first mesh: a BasicEffect, or a
        /// custom effect identified by the name of its first technique's first pass. Any other pass
        /// name becomes Custom. The model therefore needs at least one mesh with one effect.
        /// </summary>
        internal virtual void LoadModele() {

            // Determination du shader
            if (Modele3D.Meshes[0].Effects[0] is BasicEffect)
                this.shaderMode = ShaderMode.Basic;
            else if (Modele3D.Meshes[0].Effects[0].Techniques[0].Passes[0].Name == "LightMapPass1")
                this.shaderMode = ShaderMode.Interior;
            else if (Modele3D.Meshes[0].Effects[0].Techniques[0].Passes[0].Name == "StaticModelPass1")
                this.shaderMode = ShaderMode.Static;
            else if (Modele3D.Meshes[0].Effects[0].Techniques[0].Passes[0].Name == "SkinnedModelPass1")
                this.shaderMode = ShaderMode.Skinned;
            else
                this.shaderMode = ShaderMode.Custom;

            LoadAnim();
            LoadMeshes(Modele3D, true);
        }
        /// <summary>
        /// A model carrying SkinningData in its Tag gets an Animator, registered in the scene
        /// graph's cleanSet. A model marked skinned without a skeleton is reported with echo and
        /// downgraded to Static so the skinned draw path never runs without bones.
        /// </summary>
        internal virtual void LoadAnim() {
            animSkinData = Modele3D.Tag as SkinningData;
            if (animSkinData != null) {
                animator = new Animator(animSkinData);
                scenegraph.cleanSet.Add(this.animator);
            }
            else if (this.shaderMode == ShaderMode.Skinned) {
                echo("Echec - Absence de squelette d'un modele associé au shader skinned");
                this.shaderMode = ShaderMode.Static;
            }
        }

        #endregion

        // Fonctions d'affectations physique ////////////////////////////////////////////////////////        
        #region move fonctions
        public virtual void SetVelocity(float x, float y, float z) {
            // Sets only the constant velocity; velocityTo, velocityForward and velocityMoveto keep
            // their values and are added separately each frame.
            this.velocity.X = x;
            this.velocity.Y = y;
            this.velocity.Z = z;
            return;
        }

        /// <summary>
        /// Heading in degrees from this object to the target, measured in the XZ plane: atan2 of ΔX
        /// over ΔZ. A target straight along +Z gives 0 and one along +X gives 90, the same sense as
        /// rotationY.
        /// </summary>
        public float GetAngleYto(Vector3 target) {
            return MathHelper.ToDegrees((float)Math.Atan2(target.X - d6Position.X, target.Z - d6Position.Z));
        }

        /// <summary>
        /// Angle in degrees from atan2 of ΔZ over ΔY.
        /// </summary>
        public float GetAngleXto(Vector3 target) {
            return MathHelper.ToDegrees((float)Math.Atan2(target.Z - d6Position.Z, target.Y - d6Position.Y));
        }

        /// <summary>
        /// Angle in degrees from atan2 of ΔY over ΔX.
        /// </summary>
        public float GetAngleZto(Vector3 target) {
            return MathHelper.ToDegrees((float)Math.Atan2(target.Y - d6Position.Y, target.X - d6Position.X));
        }

        /// <summary>
        /// Delegates to d6.DirectionToRotation with this object's position as the origin.
        /// </summary>
        public Vector3 GetAngleTo(Vector3 target) {
            return d6.DirectionToRotation(d6Position, target, true);
        }

        /// <summary>
        /// Builds a world-space velocity of the given speed along +Z rotated by the given yaw in
        /// degrees, keeping the current pitch and roll. For example, angle 90 and speed 5 point the
        /// motion along +X. A speed of 0 clears velocityTo.
        /// </summary>
        public void VelocityYto(float angle, float vitesse) {
            if (vitesse == 0)
                velocityTo = Vector3.Zero;
            else {
                Single angleRad = MathHelper.ToRadians(angle);
                Matrix matPrevisionnelle = Matrix.CreateFromYawPitchRoll(angleRad, rotationRad.X, rotationRad.Z);
                Vector3 velo = new Vector3(0, 0, vitesse);
                velocityTo = Vector3.Transform(velo, matPrevisionnelle);
            }
        }
        /// <summary>
        /// Unlike VelocityYto, the angle components are passed straight to the matrix as radians
        /// and the base vector points along −Z, so the two methods use different conventions.
        /// </summary>
        public void VelocityTo(Vector3 angle, float vitesse) {
            if (vitesse == 0)
                velocityTo = Vector3.Zero;
            else {
                Matrix matPrevisionnelle = Matrix.CreateFromYawPitchRoll(angle.Y, angle.X, angle.Z);
                Vector3 velo = new Vector3(0, 0, -vitesse);
                velocityTo = Vector3.Transform(velo, matPrevisionnelle);
            }
        }

        /// <summary>
        /// Starts an ease-out move: each frame UpdateVelocity closes the fraction speed ×
        /// updateTime of the remaining gap. With speed 5 and 0.02 s frames that is 10% per frame,
        /// until the gap is under endStep. A speed of 0 or below, or a destination equal to the
        /// position, jumps at once.
        /// </summary>
        public void MoveSmooth(Vector3 destination, float vitesse, float endStep) {
            movetoCallback = null;
            if (vitesse <= 0 || destination == this.position) {
                this.positionMove = destination;
                moveSmoothON = false;
                return;
            }
            moveSmoothON = true;
            moveSmoothDestination = destination;
            moveSmoothSpeed = vitesse;
            moveSmoothEnd = endStep;
        }

        /// <summary>
        /// Turns rotationY towards the angle by the shortest way with the same easing as
        /// MoveSmooth. A speed of 0 or below, or an angle equal to the current one, sets the angle
        /// directly.
        /// </summary>
        public void RotateYsmooth(float angle, float vitesse, float endStep) {
            if (vitesse <= 0 || angle == this.rotationY) {
                this.rotationY = angle;
                rotateYsmoothON = false;
                return;
            }
            rotateYsmoothON = true;
            // The destination is kept next to the current angle rather than normalised. For
            // example, from 10 towards 350 the difference 340 wraps to −20, so the destination is
            // −10 and the turn goes through 0.
            rotateYsmoothDestination = this.rotationY + CorrectionAnglePerfect(angle - this.rotationY);
            rotateYsmoothSpeed = vitesse;
            rotateYsmoothEnd = endStep;
        }


        /// <summary>
        /// When the speed is 0 or the object is already at the target, the callback is invoked
        /// immediately; otherwise it is stored and invoked by UpdateVelocity on arrival.
        /// </summary>
        public void Moveto(Vector3 cible, float vitesse, CallbackContainer callback) {
            if (vitesse == 0 || cible == this.position) {
                callback.voidCallback();
            }
            Moveto(cible, vitesse);
            movetoCallback = callback;
        }
        /// <summary>
        /// Speed-based move: velocityMoveto holds a constant velocity towards the target, and
        /// arrival is detected in UpdateVelocity.
        /// </summary>
        public void Moveto(Vector3 cible, float vitesse) {
            movetoCallback = null;
            if (vitesse == 0 || cible == this.position) {
                moveToOn = false;
                return;
            }
            moveToCible = cible;
            // Normalising the direction makes the speed independent of distance. For example,
            // speed 10 towards a point 50 units away takes about 5 s.
            velocityMoveto = Vector3.Normalize(cible - this.position) * vitesse;
            moveToOn = true;
        }

        /// <summary>
        /// Time-based move: velocityMoveto is zeroed so UpdateVelocity uses SmoothStep from the
        /// start point to the target over the given duration. A duration of zero or less places the
        /// object at once through position, as a teleport.
        /// </summary>
        public void Moveto(Vector3 cible, TimeSpan time) {
            movetoCallback = null;
            if (time <= TimeSpan.Zero) {
                position = cible;
                moveToOn = false;
                return;
            }
            // A new target given while a move is running keeps the original start point and
            // elapsed time, so the motion continues from where it started.
            if (!moveToOn) {
                //nouveau
                moveToBaseTime = TimeSpan.Zero;
                moveToBasePosition = this.position;
            }
            moveToTime = time;
            moveToCible = cible;
            velocityMoveto = Vector3.Zero;
            moveToOn = true;
        }

        /// <summary>
        /// Speed-based turn to an absolute Y angle in degrees. The sign of the turn speed is chosen
        /// from the wrapped difference so the turn takes the shorter way. Any pending angle
        /// callback is dropped.
        /// </summary>
        public void RotateYto(float angle, float vitesse) {
            if (vitesse <= 0) {
                this.rotationY = angle;
                angletargetYon = false;
                this.onAngleYCallback = null;
                return;
            }
            else if (angle == this.rotationY) {
                angletargetYon = false;
                this.onAngleYCallback = null;
                return;
            }
            angletargetY = angle;
            angletargetYspeed = vitesse;
            // Example: from 170 to −170 the raw difference −340 wraps to 20, so the speed stays
            // positive and the object turns up through 180 instead of back through 0.
            if (CorrectionAngle(angle - this.rotationY) < 0) {
                angletargetYspeed = -vitesse;
            }
            angletargetYtime = TimeSpan.Zero;
            this.onAngleYCallback = null;
            angletargetYon = true;
        }

        /// <summary>
        /// Timed turn: both angles are normalised to compare them, and the target is stored as the
        /// current rotationY plus the shortest difference. SmoothStep in UpdateRotation therefore
        /// interpolates without a jump at ±180.
        /// </summary>
        public void RotateYto(float angle, TimeSpan time) {
            if (time <= TimeSpan.Zero) {
                this.rotationY = angle;
                angletargetYon = false;
                onAngleYCallback = null;
                return;
            }

            angle = CorrectionAnglePerfect(angle);
            float baseangle = CorrectionAnglePerfect(rotationY);

            if (angle == baseangle) {
                angletargetYon = false;
                onAngleYCallback = null;
                return;
            }
            float angleCorrected = CorrectionAngle(angle - baseangle);
            // Example: rotationY 350 normalises to −10; a target of 20 gives a difference of 30,
            // so angletargetY becomes 380 and the interpolation runs from 350 to 380.
            angletargetY = rotationY + angleCorrected;
            angletargetYtime = time;
            // A retarget during a running timed turn keeps the original start angle and elapsed
            // time.
            if (!angletargetYon) {
                angletargetYBaseTime = TimeSpan.Zero;
                angletargetYBaseRotation = rotationY;
            }
            angletargetYspeed = 0;
            onAngleYCallback = null;
            angletargetYon = true;
        }

        /// <summary>
        /// The callback is attached after RotateYto, because RotateYto clears onAngleYCallback;
        /// UpdateRotation invokes it when the timed turn completes.
        /// </summary>
        public void RotateYto(float angle, TimeSpan time, CallbackContainer callback) {
            RotateYto(angle, time);
            this.onAngleYCallback = callback;
        }

        /// <summary>
        /// Timed X turn using the same shortest-path normalisation as the timed Y turn, but without
        /// a callback.
        /// </summary>
        public void RotateXto(float angle, TimeSpan time) {
            if (time <= TimeSpan.Zero) {
                this.rotationX = angle;
                angletargetXon = false;
                return;
            }

            angle = CorrectionAnglePerfect(angle);
            float baseangle = CorrectionAnglePerfect(rotationX);

            if (angle == baseangle) {
                angletargetXon = false;
                return;
            }
            float angleCorrected = CorrectionAngle(angle - baseangle);
            angletargetX = rotationX + angleCorrected;
            angletargetXtime = time;
            if (!angletargetXon) {
                angletargetXBaseTime = TimeSpan.Zero;
                angletargetXBaseRotation = rotationX;
            }
            angletargetXon = true;
        }

        /// <summary>
        /// Speed-based Z turn with the sign chosen from the wrapped difference, as in the
        /// speed-based Y turn.
        /// </summary>
        public void RotateZto(float angle, float vitesse) {
            if (vitesse <= 0) {
                this.rotationZ = angle;
                angletargetZon = false;
                return;
            }
            else if (angle == this.rotationZ) {
                angletargetZon = false;
                return;
            }
            angletargetZ = angle;
            angletargetZspeed = vitesse;
            if (CorrectionAngle(angle - this.rotationZ) < 0) {
                angletargetZspeed = -vitesse;
            }
            angletargetZtime = TimeSpan.Zero;
            angletargetZon = true;
        }

        /// <summary>
        /// Spin rate in degrees per second added to rotationY every Update; only values above zero
        /// take effect.
        /// </summary>
        public void SetConstantRotationY(float vitesse) {
            this.RotationConstantY = vitesse;
        }

        public void SetGravity(Vector3 angle, float force) {
        }
        public void SetGravity(float x, float y, float z) {
        }

        /// <summary>
        /// Stops velocity, angular, forward and Moveto motion and cancels an active Moveto;
        /// velocityTo and gravity are left unchanged.
        /// </summary>
        public void NoVelocity() {
            velocity = Vector3.Zero;
            velocityAngular = Vector3.Zero;
            velocityForward = Vector3.Zero;
            velocityMoveto = Vector3.Zero;
            moveToOn = false;
            return;
        }

        //Correction du cercle (angle)
        protected virtual float CorrectionAngle(float angle) {
            // Wraps an angle by whole turns of 360 degrees. For example, 270 becomes −90 and −200
            // becomes 160. The lower loop limit is −179, so whole-degree inputs end in −179..180.
            while (angle > 180)
                angle -= 360;
            while (angle < -179)
                angle += 360;
            return angle;
        }
        /// <summary>
        /// Same wrapping with limits of ±180, so −180 is left as is rather than turned into 180.
        /// </summary>
        protected float CorrectionAnglePerfect(float angle) {
            //l'angle dit mathematiquement a 179.99 en précision
            while (angle > 180)
                angle -= 360;
            while (angle < -180)
                angle += 360;
            return angle;
        }
        #endregion

        #region avatarfonctions
        /// <summary>
        /// Starts fetching a gamer's avatar description asynchronously after releasing any current
        /// renderer; LoadAvatarDescription finishes the work when the request completes.
        /// </summary>
        internal void LoadAvatar(Gamer gamer) {
            // Throw out any existing avatar model
            UnloadAvatar();

            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }

        void LoadAvatarDescription(IAsyncResult result) {
            avatarDescription = AvatarDescription.EndGetFromGamer(result);

            // A gamer without a valid avatar still gets a random one, so the object always ends up
            // with an avatar.
            if (avatarDescription.IsValid) {
                this.SetAvatar(avatarDescription);
            }
            else {
                // Gamer doesn't have a valid avatar, so use a random one instead.
                avatarDescription = AvatarDescription.CreateRandom();
                this.SetAvatar(avatarDescription);
            }
        }

        void UnloadAvatar() {
            if (avatarRenderer != null) {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

        /// <summary>
        /// Avatar setup runs only when d6.XBOX is set; on other platforms every SetAvatar overload
        /// returns without changing the object.
        /// </summary>
        public void SetAvatar() {
            if (!d6.XBOX)
                return;
            this.SetAvatar(AvatarDescription.CreateRandom());
        }
        /// <summary>
        /// Loads the avatar of the signed-in gamer for that player slot.
        /// </summary>
        public void SetAvatar(PlayerIndex joueur) {
            if (!d6.XBOX)
                return;
            this.LoadAvatar(SignedInGamer.SignedInGamers[joueur]);
        }
        /// <summary>
        /// Builds one AvatarBaseAnime per preset, registers them and the animator with the scene
        /// graph's cleanSet, creates the renderer and starts on the first preset. A null
        /// description gives a random avatar.
        /// </summary>
        public void SetAvatar(AvatarDescription avatardescription) {
            if (!d6.XBOX)
                return;
            UnloadAvatar();
            this.avatarAnimations.Clear();
            //load la classe des animations
            if (avatardescription != null)
                this.avatarDescription = avatardescription;
            else
                this.avatarDescription = AvatarDescription.CreateRandom();

            // Presets 0 to 30 are created in order, so avatarAnimations[(int)preset] returns the
            // animation for that preset, which PlayAvatarAnimation relies on.
            for (int i = 0; i < 31; i++) {
                AvatarAnimationPreset preset = (AvatarAnimationPreset)i;
                AvatarBaseAnime newanim = new AvatarBaseAnime(preset);
                this.avatarAnimations.Add(newanim);
                scenegraph.cleanSet.Add(newanim);
            }
            this.avatarRenderer = new AvatarRenderer(this.avatarDescription);
            this.avatarAnimator = new AvatarAnimator(this.avatarAnimations[0]);
            scenegraph.cleanSet.Add(this.avatarAnimator);

            // Avatars are scaled to 100, the same factor by which the audio emitter divides world
            // positions.
            this.scale = 100;
            this.isAvatar = true;

            // Collision spheres named after an avatar bone are re-expressed relative to that
            // bone's base pose. The avatar is first turned 180 degrees in yaw to match the avatar
            // world matrix, and the offset is then divided by 100 to undo the avatar scale.
            foreach (ColSphere col in colSphereSet) {
                col.boneIndex = GetBoneIndex((col.shapeNom));
                if (col.boneIndex > 0) {
                    Matrix avatarWorld = this.scaleMatrix * Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(180), MathHelper.ToRadians(0), MathHelper.ToRadians(0));
                    Matrix boneMatrix = this.avatarAnimator.GetBoneMatrixBase(col.boneIndex, avatarRenderer, avatarWorld);

                    col.offset = (col.offset - boneMatrix.Translation) / 100;
                }
            }
        }

        /// <summary>
        /// Each PlayAvatarAnimation overload does nothing unless the object has been set up as an
        /// avatar.
        /// </summary>
        public void PlayAvatarAnimation(AvatarAnimationPreset preset, bool loop, int blendSpeedMiliseconds) {
            if (!this.isAvatar)
                return;
            this.PlayAvatarAnimation(preset, loop, blendSpeedMiliseconds, 1f);
        }
        public void PlayAvatarAnimation(AvatarAnimationPreset preset, bool loop, int blendSpeedMiliseconds, float animSpeed) {
            if (!this.isAvatar)
                return;
            // The preset's numeric value indexes the list built in SetAvatar.
            this.PlayAvatarAnimation(this.avatarAnimations[(int)preset], loop, blendSpeedMiliseconds, animSpeed);
        }

        public void PlayAvatarAnimation(IAvatarAnim animation, bool loop, int blendSpeedMiliseconds) {
            if (!this.isAvatar)
                return;
            this.PlayAvatarAnimation(animation, loop, blendSpeedMiliseconds, 1f);
        }
        /// <summary>
        /// Sets the playback speed used by UpdateAnimation, the blend duration and looping, then
        /// starts the animation.
        /// </summary>
        public void PlayAvatarAnimation(IAvatarAnim animation, bool loop, int blendSpeedMiliseconds, float animSpeed) {
            if (!this.isAvatar)
                return;
            this.animationSpeed = animSpeed;
            avatarAnimator.blendTotalTime = TimeSpan.FromMilliseconds(blendSpeedMiliseconds);
            avatarAnimator.loop = loop;
            avatarAnimator.Play(animation);
        }

        /// <summary>
        /// Returns an empty string for non-avatar objects.
        /// </summary>
        public string GetAvatarAnimationName() {
            if (this.isAvatar)
                return avatarAnimator.GetAnimationName();
            return "";
        }

        /// <summary>
        /// The avatar is yawed an extra 180 degrees and its pitch is negated relative to the
        /// object's rotation; DrawAvatar builds the same matrix.
        /// </summary>
        internal void UpdateAvatarWorld() {
            this.avatarRenderer.World = scaleMatrix * Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotationY + 180), -rotationRad.X, rotationRad.Z) * positionMatrix;
        }
        #endregion

        #region animationfonctions
        /// <summary>
        /// Returns null unless the model is skinned; an unknown clip name fails in the dictionary
        /// lookup.
        /// </summary>
        public AnimationData GetAnimationFromClip(string clipname) {
            if (this.shaderMode != ShaderMode.Skinned)
                return null;
            return this.animSkinData.AnimationClips[clipname];
        }

        public void InitAnimation(Animation animation) {
            animator.Init(animation);
        }

        /// <summary>
        /// The speed is stored before playing, so it also applies to any animation started later.
        /// </summary>
        public void PlayAnimation(Animation animation, bool loop, int blendMiliseconds, float speed) {
            animationSpeed = speed;
            PlayAnimation(animation, loop, blendMiliseconds);
        }

        public void PlayAnimation(Animation animation, bool loop) {
            PlayAnimation(animation, loop, 0);
        }

        /// <summary>
        /// Ignored for non-skinned models. Restarting the blend clock means each call blends from
        /// the current pose over blendMiliseconds; 0 switches instantly.
        /// </summary>
        public void PlayAnimation(Animation animation, bool loop, int blendMiliseconds) {
            if (this.shaderMode != ShaderMode.Skinned)
                return;
            this.animator.blendTotalTime = TimeSpan.FromMilliseconds(blendMiliseconds);
            this.animator.blendCurrentTime = TimeSpan.Zero;
            this.animator.loop = loop;
            this.animator.Play(animation);
        }
        /// <summary>
        /// Ignored for non-skinned models.
        /// </summary>
        public void SetBlendMode(BlendMode mode) {
            if (this.shaderMode == ShaderMode.Skinned)
                this.animator.blendMode = mode;
        }
        /// <summary>
        /// During a blend the ID of the animation being blended towards is reported; non-skinned
        /// models report 0.
        /// </summary>
        public int GetCurrentAnimationID() {
            if (this.shaderMode != ShaderMode.Skinned)
                return 0;
            if (this.animator.animState == AnimationState.Blend)
                return this.animator.targetAnimation.ID;
            else
                return this.animator.currentAnimation.ID;
        }
        #endregion

        #region collisionfonctions
        /// GESTION DES COLLISIONS ///
        ///////////////////////////
        internal virtual void LoadMeshes(Model modele, bool show) {

            // Load Bones
            transforms = new Matrix[modele.Bones.Count];

            // Walks the model's meshes and sorts each by name. Meshes named d6hit, d6action or
            // d6char become collision spheres, d6world sets the world-collision sphere and d6bound
            // the culling and zone volume. When show is true, any other mesh is added to the
            // render list. LoadCollisionModel calls it with show false, so a second model can add
            // collision data without adding drawn meshes.
            foreach (ModelMesh mesh in modele.Meshes) {
                bool showMesh = true;
                // The optional callback can hide a mesh from rendering; it does not stop the mesh
                // from being used for collision.
                if (meshLoadCallback != null) {
                    showMesh = meshLoadCallback(mesh);
                }
                // The name tests are lowercased, so the markers are found in any letter case.
                if (mesh.Name.ToLower().Contains("d6hit") || mesh.Name.ToLower().Contains("d6action") || mesh.Name.ToLower().Contains("d6char")) {
                    String nom = mesh.Name;
                    Boolean noOffset = false;
                    // Each marker is stripped in turn, keeping a bare marker name as the sphere
                    // name. For example, "d6hit_Head" becomes "Head" and "d6hit" stays "d6hit".
                    if (nom.ToLower() == "d6hit")
                        nom = "d6hit";
                    else if (nom.ToLower().Contains("d6hit_"))
                        nom = nom.Replace("d6hit_", "");
                    else
                        nom = nom.Replace("d6hit", "");

                    if (nom.ToLower() == "d6action")
                        nom = "d6action";
                    else if (nom.ToLower().Contains("d6action_"))
                        nom = nom.Replace("d6action_", "");
                    else
                        nom = nom.Replace("d6action", "");

                    if (nom.ToLower() == "d6char")
                        nom = "d6char";
                    else if (nom.ToLower().Contains("d6char_"))
                        nom = nom.Replace("d6char_", "");
                    else
                        nom = nom.Replace("d6char", "");

                    // The "_noffset" suffix is removed from the name and forces the sphere's
                    // offset to zero after scaling.
                    if (nom.ToLower().Contains("_noffset")) {
                        nom = nom.Replace("_noffset", "");
                        noOffset = true;
                    }

                    int num = 0;
                    string packNum = "";
                    // A "_d6num" suffix carries a number. For example, "Head_d6num12" loses
                    // "d6num" to become "Head_12"; characters are then peeled from the end until
                    // the underscore, giving packNum "12", name "Head" and myNom "Head_12".
                    if (nom.ToLower().Contains("_d6num")) {
                        nom = nom.Replace("d6num", "");
                        while (!nom.ToLower().EndsWith("_")) {
                            packNum = nom.Substring(nom.Length - 1) + packNum;
                            nom = nom.Remove(nom.Length - 1);
                        }
                        num = Convert.ToInt32(packNum);
                        nom = nom.Remove(nom.Length - 1);
                    }

                    string myNom = nom;
                    if (num > 0) {
                        myNom = myNom + "_" + num.ToString();
                    }

                    colSphereSet.Add(new ColSphere(mesh.BoundingSphere, myNom, nom, this)); // Create New ColSphere & add to collisionSet
                    // Sphere names must be unique per object: Dictionary.Add throws if two meshes
                    // resolve to the same name.
                    colSphereIndexes.Add(myNom, colSphereSet.Count - 1);

                    // The base name without its number is used as the bone name, so several
                    // numbered spheres can share one bone.
                    ColSphere col = colSphereSet[colSphereSet.Count - 1];
                    /// Get boneId
                    col.boneIndex = GetBoneIndex((nom));
                    col.mesh = mesh;
                    col.baseOffset = col.offset;
                    /// Calc mesh offset
                    if (col.boneIndex > 0) {
                        // For skinned models, a sphere tied to a bone has the bind-pose position
                        // of that bone subtracted. Only indices above zero are treated as bones
                        // here.
                        if (this.shaderMode == ShaderMode.Skinned) {
                            col.boneIndex = GetBoneIndex((col.shapeNom));
                            if (col.boneIndex > 0) {
                                /// Skinned mesh
                                Matrix world = Matrix.Identity;
                                Matrix bindPose = animator.GetBoneMatrixBindPose(col.boneIndex, world);
                                col.offset = col.offset - bindPose.Translation;
                            }
                        }
                    }
                    // The scale current at load time is baked into offsets and radii. For example,
                    // a sphere of radius 2 on an object of scale 3 gets radius 6, and changing
                    // scale afterwards leaves the spheres as they were.
                    col.offset = col.offset * scale;
                    col.radius = col.radius * scale;
                    col.sphere.Radius = col.sphere.Radius * scale;
                    col.sphere.Center = col.sphere.Center * scale;
                    if (noOffset)
                        col.offset = Vector3.Zero;
                    col.matrixOffset = Matrix.CreateTranslation(col.offset);

                    // A mesh name can carry several markers, and each one found sets its own flag
                    // on the same sphere.
                    if (mesh.Name.ToLower().Contains("d6hit")) {
                        this.collisionHit = true;
                        col.isHitSphere = true;
                    }
                    if (mesh.Name.ToLower().Contains("d6action")) {
                        col.HighSpeedMode = true;
                        col.isActionSphere = true;
                    }
                    if (mesh.Name.ToLower().Contains("d6char")) {
                        this.collisionWithChar = true;
                       col.isCharSphere = true;
                    }
                    this.collisionON = true;
                }
                else if (mesh.Name.ToLower().Contains("d6world")) {
                    // The world sphere is also scaled by the load-time scale; its scaled center
                    // becomes the offset added to position each frame.
                    worldSphere = mesh.BoundingSphere;
                    worldSphere.Center = worldSphere.Center * scale;
                    worldSphere.Radius = worldSphere.Radius * scale;
                    worldSphereOffSet = worldSphere.Center;
                    worldSphereRadius = worldSphere.Radius;
                    collisionWithWorld = true;
                    collisionON = true;
                    // The world sphere also serves as the bound volume only if no bound volume
                    // exists yet. A d6bound mesh always overwrites it, so d6bound wins regardless
                    // of mesh order.
                    if (!this.boundON) {
                        boundSphere = worldSphere;
                        boundON = true;
                        boundBox = BoundingBox.CreateFromSphere(worldSphere);
                        boundOffSet = worldSphere.Center;
                        boxOffSetmin = boundBox.Min;
                        boxOffSetmax = boundBox.Max;
                    }

                }
                else if (mesh.Name.ToLower().Contains("d6bound")) {
                    // The bound sphere and the box built around it are stored as offsets from the
                    // object's origin; ZoneCheck adds the current position to them.
                    boundSphere = mesh.BoundingSphere;
                    boundSphere.Center = boundSphere.Center * scale;
                    boundSphere.Radius = boundSphere.Radius * scale;
                    boundON = true;
                    boundSphereRadius = boundSphere.Radius;
                    boundBox = BoundingBox.CreateFromSphere(boundSphere);
                    boundOffSet = boundSphere.Center;
                    boxOffSetmin = boundBox.Min;
                    boxOffSetmax = boundBox.Max;
                }
                else if (show) {
                    // A name containing "noshow" or a false callback result keeps the mesh out of
                    // the render list.
                    if (showMesh && !mesh.Name.ToLower().Contains("noshow")) {
                        // Basic-effect meshes get default lighting with per-vertex lighting once,
                        // at load time.
                        if (this.shaderMode == ShaderMode.Basic) {
                            foreach (BasicEffect effect in mesh.Effects) {
                                effect.EnableDefaultLighting();
                                effect.PreferPerPixelLighting = false;
                            }
                        }
                        else {
                            // For custom shaders, the normal map is bound only if it was loaded
                            // before this call.
                            if (this.normalMapTexture != null) {
                                foreach (Effect effect in mesh.Effects) {
                                    effect.Parameters["NormalMap0"].SetValue(this.normalMapTexture);
                                }
                            }
                        }

                        meshRenderList.Add(mesh);
                    }
                }
            }
        }
        /// Load Model Collision from path
        public void LoadCollisionModel(string modelPath) {
            // Loads through the object's ContentManager; the collision meshes are scaled by the
            // current scale like those of the visible model.
            Model model = Content.Load<Model>(modelPath);
            LoadMeshes(model, false);
        }
        /// <summary>
        /// The string overloads throw KeyNotFoundException for a name not produced by LoadMeshes.
        /// </summary>
        public int GetColSphereIndex(string nom) {
            return colSphereIndexes[nom];
        }
        public ColSphere GetColSphere(int index) {
            return colSphereSet[index];
        }
        public ColSphere GetColSphere(string nom) {
            return colSphereSet[colSphereIndexes[nom]];
        }
        /// Activate Action
        public void ActivateActionSphere(int indexColSphere) {
            // Action spheres are tested in ActionCollision only while this flag is set.
            colSphereSet[indexColSphere].activateAction = true;
        }

        
        /// <summary>
        /// Looks up the bone name in the skinned animator first, then the avatar animator, and
        /// returns −1 when the object has neither.
        /// </summary>
        public int GetBoneIndex(String boneName) {
            if (this.shaderMode == ShaderMode.Skinned)
                return this.animator.GetBoneIndex(boneName);
            else if (this.isAvatar)
                return this.avatarAnimator.GetBoneIndex(boneName);
            return -1;
        }
        /// <summary>
        /// Requires a skinned model; the translation is taken from the animator's bone matrix.
        /// </summary>
        public Vector3 GetBonePosition(int boneIndex) {
            return animator.GetBoneMatrix(boneIndex).Translation;
        }

        /// Mounting
        /////////////
        public Vector3 GetMountRotationXY() {
            // Converts the current rotation matrix, which a bone mount may have set directly, back
            // to Euler degrees.
            return d6.QuaternionToEulerDegree(Quaternion.CreateFromRotationMatrix(this.rotationMatrix));
        }
        /// <summary>
        /// Reads the mounted bone's local rotation from the target's avatar or skinned animator and
        /// turns it into an angle in degrees. Unmount negates the result and adds 180, which leaves
        /// rotationZ equal to the atan2 term in degrees.
        /// </summary>
        public float GetMountZrot() {
            Quaternion quat = Quaternion.Identity;
            if (this.mountCible.isAvatar) {
                quat = mountCible.avatarAnimator.getLocalQuaternion(mountBoneIndex, mountCible.avatarRenderer);
            }
            else {
                quat = mountCible.animator.GetLocalQuaternion(mountBoneIndex, Matrix.Identity);
            }
            return MathHelper.ToDegrees(-(float)Math.Atan2(2 * (quat.X * quat.Y + quat.Z * quat.W), quat.X * quat.X - quat.Y * quat.Y - quat.Z * quat.Z + quat.W * quat.W)) + 180;
        }
        /// <summary>
        /// Attaches this object to a bone of a skinned or avatar target; for any other target the
        /// call returns and nothing changes. The offset uses this object's current scale, so a
        /// later scale change is not reflected until the next Mount.
        /// </summary>
        public void Mount(SceneObjet3D cible, int boneIndex, Vector3 TranslationOffset, Vector3 RotationOffset) {
            // skinned ou avatar requis
            if (cible.shaderMode != ShaderMode.Skinned && !cible.isAvatar)
                return;

            // Re-mounting first leaves the previous target's mountList so the object is never
            // listed under two targets.
            if (isMounted)
                mountCible.mountList.Remove(this);
            isMounted = true;
            mountBone = true;
            mountBoneIndex = boneIndex;
            mountCible = cible;
            this.rotationOffset = RotationOffset;
            Matrix translation = Matrix.CreateTranslation(TranslationOffset);
            Matrix rotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(RotationOffset.Y), MathHelper.ToRadians(RotationOffset.X), MathHelper.ToRadians(RotationOffset.Z));
            Matrix Mscale = Matrix.CreateScale(this.scale);
            // Scale, then offset rotation, then offset translation: the object is scaled and
            // turned in its own frame and then shifted within the target's or bone's frame.
            matrixOffset = Mscale * rotation * translation;
            if (cible.isAvatar)
                this.mountAvatar = true;
            else
                this.mountAvatar = false;
            mountCible.mountList.Add(this);
        }
        public void Mount(SceneObjet3D cible, int boneIndex) {
            Mount(cible, boneIndex, Vector3.Zero, Vector3.Zero);
        }
        /// <summary>
        /// Attaches to the target's world transform instead of a bone; no skinned or avatar target
        /// is required.
        /// </summary>
        public void Mount(SceneObjet3D cible, Vector3 TranslationOffset, Vector3 RotationOffset) {
            if (isMounted)
                mountCible.mountList.Remove(this);
            isMounted = true;
            mountBone = false;
            mountCible = cible;
            this.rotationOffset = RotationOffset;
            Matrix translation = Matrix.CreateTranslation(TranslationOffset);
            Matrix rotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(RotationOffset.Y), MathHelper.ToRadians(RotationOffset.X), MathHelper.ToRadians(RotationOffset.Z));
            Matrix Mscale = Matrix.CreateScale(this.scale);
            matrixOffset = Mscale * rotation * translation;
            mountCible.mountList.Add(this);
        }

        /// <summary>
        /// Assigning rotation to itself rebuilds rotationMatrix from the stored Euler angles,
        /// dropping any bone-derived rotation. Calling it on an object that isn't mounted does
        /// nothing.
        /// </summary>
        public void Unmount() {
            if (!isMounted)
                return;
            if (mountCible.mountList.Contains(this))
                mountCible.mountList.Remove(this);
            this.rotation = this.rotation;
            mountCible = null;
            isMounted = false;
        }

        /// <summary>
        /// keepXYrot keeps the current bone-driven orientation by converting it back to Euler
        /// angles. trytoKeepZrot then replaces the Z angle with the one taken from the mounted
        /// bone.
        /// </summary>
        public void Unmount(Boolean keepXYrot, Boolean trytoKeepZrot) {
            if (!isMounted)
                return;
            mountCible.mountList.Remove(this);
            if (!keepXYrot)
                this.rotation = this.rotation;
            else
                this.rotation = GetMountRotationXY();
            if (trytoKeepZrot) {
                rotationZ = -(GetMountZrot()) + 180;
            }
            mountCible = null;
            isMounted = false;
        }


        /// <summary>
        /// Repositions a mounted object from its target and runs FinishMouvement, which in turn
        /// updates anything mounted on this object, so mount chains update from parent to child.
        /// </summary>
        internal void UpdateMount() {
            if (isMounted) {
                // Update
                if (!mountBone) {
                    if (mountRotationFollow)
                        SetRotation(mountCible.rotation.X + rotationOffset.X, mountCible.rotation.Y + rotationOffset.Y, mountCible.rotation.Z + rotationOffset.Z);

                    // For a plain mount the offset is combined with the target's finished
                    // worldMatrix, so the child follows the target's last finished transform.
                    matrixCible = matrixOffset * mountCible.worldMatrix;
                    // Assigning position goes through SetPosition and counts as a teleport, so
                    // mounted objects are never swept for collision.
                    position = matrixCible.Translation;
                    FinishMouvement();
                }
                else {
                    Matrix matrix = Matrix.Identity;
                    if (mountCible.isAvatar) {
                        mountCible.UpdateAvatarWorld();
                        matrix = mountCible.avatarAnimator.GetBoneMatrix(mountBoneIndex, mountCible.avatarRenderer, mountCible.avatarRenderer.World);
                    }
                    else {
                        // Bone mounts use the skinned animator's current bone matrix; avatar
                        // targets first refresh the renderer's world matrix so their bone matrix
                        // is in world space.
                        matrix = mountCible.animator.GetBoneMatrix(mountBoneIndex);
                    }
                    matrixCible = matrixOffset * matrix;
                    Vector3 scale;
                    Vector3 translation;
                    Quaternion rotation = Quaternion.Identity;
                    matrixCible.Decompose(out scale, out rotation, out translation);
                    position = translation;
                    // The bone rotation is written straight into rotationMatrix and bypasses the
                    // stored Euler angles, so the rotation properties keep reporting the pre-mount
                    // angles.
                    rotationMatrix = Matrix.CreateFromQuaternion(rotation);
                    FinishMouvement();
                }
            }
        }

        /// <summary>
        /// Turns the object into a box-shaped trigger: the collision pass of other objects calls
        /// the callback on overlap, and this object's own Collision pass is skipped.
        /// </summary>
        public void SetAsEvent(BoundingBox box, voidModObjet3D callback) {
            collisionON = true;
            eventON = true;
            eventBoxON = true;
            boundBox = box;
            boundSphere = BoundingSphere.CreateFromBoundingBox(box);
            this.onEventCollisionCallback = callback;

        }
        /// <summary>
        /// Sphere-shaped trigger; the box is still built from the sphere for zone placement.
        /// </summary>
        public void SetAsEvent(BoundingSphere sphere, voidModObjet3D callback) {
            collisionON = true;
            eventON = true;
            eventBoxON = false;
            boundSphere = sphere;
            boundBox = BoundingBox.CreateFromSphere(sphere);
            this.onEventCollisionCallback = callback;
        }

        /// <summary>
        /// Calls the stored delegate directly, so it must not be null; Collision checks that before
        /// calling.
        /// </summary>
        internal void EventCallback(SceneObjet3D obj) {
            onEventCollisionCallback(obj);
        }

        /// <summary>
        /// Adds the object to an external list and records that list, both without duplicates, so
        /// DeleteRefs can remove the object from it later.
        /// </summary>
        public void AddtoList(List<SceneObjet3D> list) {
            if (!list.Contains(this))
                list.Add(this);
            if (!listSet.Contains(list))
                listSet.Add(list);
        }
        /// <summary>
        /// Reverses AddtoList on both sides; unknown lists are ignored.
        /// </summary>
        public void RemovefromList(List<SceneObjet3D> list) {
            if (list.Contains(this))
                list.Remove(this);
            if (listSet.Contains(list))
                listSet.Remove(list);
        }

        /// <summary>
        /// Per-frame step run before the collision passes. It updates animation and OnUpdate, ages
        /// collision-sphere flags, applies rotation, velocity and gravity, and places the object in
        /// zones. A moved object is queued for collision or for finishing; an idle one is finished
        /// here.
        /// </summary>
        internal virtual void Update() {

            //update anim
            UpdateAnimation();

            //update from child class if any
            OnUpdate();

            // The candidate lists are rebuilt each frame and must not carry last frame's pairs
            // into the new collision pass.
            collideList.Clear();
            collideIDList.Clear();
            collideCharList.Clear();

            //flagging colsphere if they changed since last update
            foreach (ColSphere col in colSphereSet) {
                // A sphere marked updated becomes isMove for this frame with its center remembered
                // in oldCenter. A sphere not updated again loses isMove on the following frame.
                if (col.isUpdated) {
                    col.isUpdated = false;
                    col.isMove = true;
                    col.oldCenter = col.sphere.Center;
                }
                else if (!col.isUpdated && col.isMove) {
                    col.isMove = false;
                }
            }

            // Objects with actions are kept in action3DSet; the Contains check avoids duplicates
            // because this runs every frame.
            if (collisionAction > 0 && !this.scenegraph.action3DSet.Contains(this))
                this.scenegraph.action3DSet.Add(this);

            if (!customAudioPosition && audioEmitter != null) {
                // The position is taken before this frame's motion steps, so the emitter lags the
                // object by one update.
                audioEmitter.Position = this.position / 100f;
            }

            // Update Rotations
            UpdateRotation();
            // Update Velocity
            UpdateVelocity();
            // Update Gravity
            UpdateGravity();

            if (audioEmitter != null) {
                audioEmitter.Velocity = baseVelocity / 100f;
                // Forward is the rotation applied to Vector3.Backward, matching models that face
                // +Z.
                audioEmitter.Forward = d6.RotationToDirection(rotationMatrix, Vector3.Backward);
                audioEmitter.Up = Vector3.Up;
            }

            // Zone placement runs before the mount check, so mounted objects are still placed in
            // zones.
            ZoneCheck();

            //si l'objet est monte sur qqch on lui demande pas de verifier les coll
            if (isMounted)
                return;

            // Update Worldmatrix
            if (isMoving) {
                // collision
                if (hasVelocity && collisionON && !isTeleport)
                {
                    // Only real motion with collision enabled is swept; teleports and objects
                    // without collision go straight to the finish set.
                    this.scenegraph.move3DSet.Add(this);
                }
                else
                {
                    // Without a sweep, the world sphere is simply recentered on the new position.
                    worldSphere.Center = worldSphereOffSet + this.position;
                    if (!this.scenegraph.finishMove3DSet.Contains(this))
                    {
                        this.scenegraph.finishMove3DSet.Add(this);
                    }
                }
                
            }
            else if (collisionAction < 1) {

                // An idle, action-free object still advances its skeleton. Mounted children of
                // skinned or avatar objects are updated here, because their bone may move even
                // when the parent stays in place.
                FinishAnimation();

                if (this.isAvatar || this.shaderMode == ShaderMode.Skinned) {
                    // mise a jour possible de la position en fonction du mount
                    // si un mount a bouger on le met a jour
                    foreach (SceneObjet3D mounted in mountList) {
                        mounted.UpdateMount();
                    }
                }

            }

        }

        internal void UpdateVelocity() {
            // The start position is stored first so the net displacement from every step below can
            // be computed at the end.
            baseVelocity = this.d6Position;
            // Velocity

            if (velocity != Vector3.Zero) {
                // Each non-zero velocity is scaled by d6.updateTime (seconds) and applied through
                // SetPositionMove, so all these steps are collision-tested.
                SetPositionMove(d6Position.X + velocity.X * d6.updateTime, d6Position.Y + velocity.Y * d6.updateTime, d6Position.Z + velocity.Z * d6.updateTime);
            }
            if (velocityTo != Vector3.Zero) {
                SetPositionMove(d6Position.X + velocityTo.X * d6.updateTime, d6Position.Y + velocityTo.Y * d6.updateTime, d6Position.Z + velocityTo.Z * d6.updateTime);
            }
            if (velocityForward != Vector3.Zero) {
                // The forward velocity is rotated into world space by the current rotation before
                // use.
                Vector3 pos = Vector3.Transform(velocityForward * d6.updateTime, rotationMatrix);

                SetPositionMove(d6Position.X + pos.X, d6Position.Y + pos.Y, d6Position.Z + pos.Z);
            }
            if (moveToOn) {
                if (velocityMoveto == Vector3.Zero) {
                    // Time-based Moveto: for example, a 2 s move after 0.5 s gives a fraction of
                    // 0.25, eased by SmoothStep. At 1 or more the object snaps to the target and
                    // the callback runs once.
                    moveToBaseTime += d6.frameTime;
                    float smooth = (float)(moveToBaseTime.TotalSeconds / moveToTime.TotalSeconds);
                    positionMove = Vector3.SmoothStep(moveToBasePosition, moveToCible, smooth);
                    if (smooth >= 1) {
                        positionMove = moveToCible;
                        moveToOn = false;
                        //si on a un callback, on l'appelle
                        if (movetoCallback != null) {
                            movetoCallback.voidCallback();
                            movetoCallback = null;
                        }
                    }
                }
                else {
                    float dist = Vector3.Distance(this.position, moveToCible);
                    // Speed-based Moveto snaps to the target once less than one step remains. For
                    // example, speed 10 at 0.02 s per frame moves 0.2 per step, so the last move
                    // is the remaining gap.
                    if (dist < velocityMoveto.Length() * d6.updateTime) {
                        SetPositionMove(moveToCible.X, moveToCible.Y, moveToCible.Z);
                        moveToOn = false;
                        //si on a un callback, on l'appelle
                        if (movetoCallback != null) {
                            movetoCallback.voidCallback();
                            movetoCallback = null;
                        }
                    }
                    else
                        SetPositionMove(d6Position.X + velocityMoveto.X * d6.updateTime, d6Position.Y + velocityMoveto.Y * d6.updateTime, d6Position.Z + velocityMoveto.Z * d6.updateTime);
                }
            }

            // Soft movement
            if (moveSmoothON) {
                // The fraction is capped at 1, so a large speed or long frame lands exactly on the
                // destination instead of overshooting.
                float percent = Math.Min(moveSmoothSpeed * d6.updateTime, 1.0f);

                positionMove = Vector3.Lerp(d6Position, moveSmoothDestination, percent);

                if (Vector3.Distance(d6Position, moveSmoothDestination) < moveSmoothEnd)
                    moveSmoothON = false;
            }



            // Net displacement of this frame's velocity and move steps; UpdateGravity and the
            // audio emitter read it.
            baseVelocity = d6Position - baseVelocity;
        }

        /// <summary>
        /// Applies each active rotation source in order: angular velocity, timed or speed Y turn,
        /// timed X turn, speed Z turn, smooth Y turn, constant Y spin. The targeted turns and the
        /// smooth Y turn set hasVelocity so the change is treated as movement.
        /// </summary>
        internal void UpdateRotation() {
            // Angle Velocity

            if (velocityAngular != Vector3.Zero) {
                // Angular velocity is in degrees per second on each axis.
                SetRotationMove(rotationX + velocityAngular.X * d6.updateTime, rotationY + velocityAngular.Y * d6.updateTime, rotationZ + velocityAngular.Z * d6.updateTime);
            }

            if (angletargetYon) {
                if (angletargetYspeed == 0) {
                    angletargetYBaseTime += d6.frameTime;
                    // Fraction of the turn duration elapsed; at 1 or more the angle snaps to its
                    // target and any callback runs once, then it is cleared.
                    float smooth = (float)(angletargetYBaseTime.TotalSeconds / angletargetYtime.TotalSeconds);
                    rotationY = MathHelper.SmoothStep(angletargetYBaseRotation, angletargetY, smooth);
                    if (smooth >= 1) {
                        rotationY = angletargetY;
                        angletargetYon = false;
                        if (onAngleYCallback != null) {
                            onAngleYCallback.voidCallback();
                            onAngleYCallback = null;
                        }
                    }
                }
                else {
                    float vscurrent = angletargetYspeed * d6.updateTime;
                    // The wrapped gap is compared with one step. For example, at 90 degrees per
                    // second and 0.02 s per frame the step is 1.8, so the last 1.8 degrees snap to
                    // the target.
                    if (Math.Abs(CorrectionAngle(this.angletargetY - this.rotationY)) < Math.Abs(vscurrent)) {
                        rotationY = angletargetY;
                        angletargetYon = false;
                    }
                    else
                        rotationY = rotationY + vscurrent;
                }
                hasVelocity = true;
            }

            if (angletargetXon) {
                angletargetXBaseTime += d6.frameTime;
                float smooth = (float)(angletargetXBaseTime.TotalSeconds / angletargetXtime.TotalSeconds);
                rotationX = MathHelper.SmoothStep(angletargetXBaseRotation, angletargetX, smooth);
                if (smooth >= 1) {
                    rotationX = angletargetX;
                    angletargetXon = false;
                }
                hasVelocity = true;
            }


            if (angletargetZon) {
                float vscurrent = angletargetZspeed * d6.updateTime;
                if (Math.Abs(CorrectionAngle(this.angletargetZ - this.rotationZ)) < Math.Abs(vscurrent)) {
                    rotationZ = angletargetZ;
                    angletargetZon = false;
                }
                else
                    rotationZ = rotationZ + vscurrent;
                hasVelocity = true;
            }

            if (rotateYsmoothON) {
                // The fraction is capped at 1, as in MoveSmooth; the turn stops once within
                // rotateYsmoothEnd of the destination.
                float percent = Math.Min(rotateYsmoothSpeed * d6.updateTime, 1.0f);

                rotationY = MathHelper.Lerp(rotationY, rotateYsmoothDestination, percent);

                if (Math.Abs(rotationY - rotateYsmoothDestination) < rotateYsmoothEnd) {
                    echo("stop " + d6.updateTime.ToString());
                    rotateYsmoothON = false;
                }

                hasVelocity = true;
            }

            // Only positive spin rates apply, so the constant spin always increases rotationY.
            if (RotationConstantY > 0) {
                this.rotationY += RotationConstantY * d6.updateTime;
            }
        }

        internal void UpdateGravity() {
            // An object that rose this frame without teleporting does not fall; its upward step
            // becomes gravityCurrent, so a later fall starts from that value.
            if (baseVelocity.Y > 0 && !this.isTeleport)
            {
                this.gravityCurrent = baseVelocity.Y;
                return;
            }

            // Each frame adds gravity × 0.5 × updateTime² to the per-frame drop. With progressive
            // mode, a single frame restarts it from the last total vertical displacement.
            if (gravity != 0) {
                if (!gravProgressif)
                    gravityCurrent += (gravity * 0.5f * d6.updateTime * d6.updateTime);
                else {
                    //on effectue une chute progressive sur base de la derniere velocity
                    gravityCurrent = totalVelocity.Y + (gravity * 0.5f * d6.updateTime * d6.updateTime);
                    gravProgressif = false;
                }
                // Caps the per-frame drop for negative gravity. For example, gravity −10 at 0.02 s
                // frames adds −0.002 per frame and is limited to −0.1, so the drop reaches its cap
                // after 50 frames.
                if (gravityCurrent < gravity * 0.5f * d6.updateTime)
                    gravityCurrent = gravity * 0.5f * d6.updateTime;
                SetPositionMove(d6Position.X, d6Position.Y + gravityCurrent, d6Position.Z);

            }
            else
                gravityCurrent = 0;
        }

        /// <summary>
        /// Hook called from Update after animation and before rotation and motion.
        /// </summary>
        public virtual void OnUpdate() {
            return;
        }

        internal void UpdateAnimation() {
            if (this.isAvatar == true && this.avatarRenderer.State == AvatarRendererState.Ready) {
                // Scales the frame time by animationSpeed; for example, a 20 ms frame at speed 0.5
                // advances the animation by 10 ms.
                if (animationSpeed != 1.0f)
                    animTemps = TimeSpan.FromTicks((long)(d6.frameTime.Ticks * animationSpeed));
                else
                    animTemps = d6.frameTime;
                avatarAnimator.Update(animTemps);
            }
            else if (this.shaderMode == ShaderMode.Skinned) {
                if (animationSpeed != 1.0f)
                    animTemps = TimeSpan.FromTicks((long)(d6.frameTime.Ticks * animationSpeed));
                else
                    animTemps = d6.frameTime;
                animator.Update(animTemps);
            }
        }

        /// <summary>
        /// Bakes the skinned pose against worldMatrix; non-skinned objects are unaffected.
        /// </summary>
        internal void FinishAnimation() {
            if (this.shaderMode == ShaderMode.Skinned)
                this.animator.FinishAnimation(worldMatrix);
        }

        /// <summary>
        /// Closes a frame's motion: records total displacement, moves the bound sphere, clears the
        /// motion flags, rebuilds worldMatrix, finishes the skeleton, then notifies cameras and
        /// mounted children. Children are handled last so they read the updated worldMatrix.
        /// </summary>
        internal void FinishMouvement() {
            //update velocity before reset
            totalVelocity = this.d6Position - oldPosition;

            // The bound sphere is moved before worldMatrix is rebuilt; neither depends on the
            // other.
            boundSphere.Center = boundOffSet + d6Position;
            isTeleport = false;
            hasVelocity = false;
            isMoving = false;
            collisionUpdated = false;

            oldPosition = this.d6Position;

            // Rebuilt with the same scale, rotation, translation order as the constructor.
            worldMatrix = scaleMatrix * rotationMatrix * positionMatrix;
            FinishAnimation();

            foreach (Camera3D cam in this.camCallbackSet) {
                cam.OnCibleUpdate();
            }

            // Mounted children update after this object's world matrix and pose are final.
            foreach (SceneObjet3D mounted in mountList) {
                mounted.UpdateMount();
            }
        }

        /// <summary>
        /// Updates the broad-phase volume. High-speed objects get a bound sphere stretched over the
        /// whole frame's motion. Other colliding objects get their box moved to the current
        /// position and are reassigned to the grid zones the box covers.
        /// </summary>
        internal virtual void ZoneCheck() {
            if (collisionON && highSpeedCollision) {
                if (isMoving || !zoneActif || isMoved || !isMounted) {
                    isMoved = false;
                    if (!eventON) {
                        // Centered halfway along the frame's motion, with the half-length added to
                        // the base radius. For example, a move of 4 units with radius 1 gives
                        // radius 3 around the midpoint.
                        boundSphere.Center = oldPosition + (d6Position - oldPosition) / 2f;
                        boundSphere.Radius = ((d6Position - oldPosition) / 2f).Length() + boundSphereRadius;
                    }
                    if (!zoneActif)
                        zoneActif = true;
                }
            }
            else if (collisionON) {

                if (isMoving || !zoneActif || isMoved || !isMounted) {
                    isMoved = false;
                    if (!eventON) {
                        // Event volumes keep the box and sphere they were given; other objects
                        // move the stored box and sphere offsets to the current position.
                        boundBox.Min = d6Position + boxOffSetmin;
                        boundBox.Max = d6Position + boxOffSetmax;
                        boundSphere.Center = boundOffSet + this.position;
                    }
                    // Converts the box corners into cell coordinates. For example, with a zone
                    // size of 100, a box spanning X −30 to 120 covers cells −1 to 1.
                    posMin = boundBox.Min / scenegraph.zoneSize;
                    posMin.X = (float)Math.Floor(posMin.X);
                    posMin.Y = (float)Math.Floor(posMin.Y);
                    posMin.Z = (float)Math.Floor(posMin.Z);
                    posMax = boundBox.Max / scenegraph.zoneSize;
                    posMax.X = (float)Math.Floor(posMax.X);
                    posMax.Y = (float)Math.Floor(posMax.Y);
                    posMax.Z = (float)Math.Floor(posMax.Z);

                    //if zone bound change
                    if (posMin != posMinOld || posMax != posMaxOld) {
                        //remove from all old zones
                        foreach (List<SceneObjet3D> zone in this.zoneList) {
                            // The object leaves every old zone before joining the new ones, so it
                            // never stays in a zone it no longer covers.
                            zone.Remove(this);
                        }
                        zoneList.Clear();
                        //Add in new zones list
                        if (posMax != posMin) {
                            // Every cell between the corners is joined; the coordinates are
                            // wrapped by CorrectionGrid so they are valid keys in sceneZoneDico.
                            for (float x = posMin.X; x <= posMax.X; x++) {
                                for (float y = posMin.Y; y <= posMax.Y; y++) {
                                    for (float z = posMin.Z; z <= posMax.Z; z++) {
                                        Vector3 correc = CorrectionGrid(new Vector3(x, y, z));
                                        zoneList.Add(scenegraph.sceneZoneDico[correc]);
                                        scenegraph.sceneZoneDico[correc].Add(this);
                                    }
                                }
                            }
                        }
                        else {
                            // A box that fits in one cell joins only that cell.
                            zoneList.Add(scenegraph.sceneZoneDico[CorrectionGrid(posMin)]);
                            scenegraph.sceneZoneDico[CorrectionGrid(posMin)].Add(this);
                        }
                        posMinOld = posMin;
                        posMaxOld = posMax;
                    }


                    if (!zoneActif)
                        zoneActif = true;
                }
            }
        }

        /// <summary>
        /// Builds the candidate list: objects with collision on, not this one, whose memberGroup is
        /// in this object's collisionGroups, and whose bound sphere meets this one. The ID list
        /// keeps each candidate from being added twice.
        /// </summary>
        internal void UpdateCollideList() {
            collideList.Clear();
            collideIDList.Clear();
            //recup les objets nécessaire a la collision
            if (highSpeedCollision) {
                // High-speed objects first scan the whole scene, because their stretched sphere
                // may reach past the zones they were placed in.
                foreach (SceneObjet3D sceObj3D in scenegraph.Set3D) {
                    if (sceObj3D.collisionON && sceObj3D.ID != ID && collisionGroups.Contains(sceObj3D.memberGroup) && !collideIDList.Contains(sceObj3D.ID)) {
                        if (boundSphere.Intersects(sceObj3D.boundSphere)) {
                            collideList.Add(sceObj3D);
                            collideIDList.Add(sceObj3D.ID);
                        }

                    }
                }
            }
            foreach (List<SceneObjet3D> zone in zoneList) {
                foreach (SceneObjet3D sceObj3D in zone) {
                    // Zone members are added after the high-speed scan; IDs already listed are
                    // skipped.
                    if (sceObj3D.collisionON && sceObj3D.ID != ID && collisionGroups.Contains(sceObj3D.memberGroup) && !collideIDList.Contains(sceObj3D.ID)) {
                        if (boundSphere.Intersects(sceObj3D.boundSphere)) {
                            collideList.Add(sceObj3D);
                            collideIDList.Add(sceObj3D.ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves this object's motion against world octrees and other characters once per
        /// finish. Mounted objects and event volumes never run it.
        /// </summary>
        internal void Collision() {
            if (collisionON && !collisionUpdated && !isMounted && !eventON) {
                collisionUpdated = true;
                collideInterieurList.Clear();
                collideCharList.Clear();

                // The object is queued for finishing even when no candidate is found, so its move
                // is still committed.
                if (!this.scenegraph.finishMove3DSet.Contains(this))
                    this.scenegraph.finishMove3DSet.Add(this);

                UpdateCollideList();
                if (collideList.Count < 1)
                    return;
                /// Collision with World Check collision
                if (collisionWithWorld) {
                    foreach (SceneObjet3D scene in collideList) {
                        if (scene.eventON && scene.onEventCollisionCallback != null)
                        {
                            // Sphere events fire when the world sphere meets the event sphere;
                            // both kinds also fire on the event box. The event object is then
                            // skipped for octree tests.
                            if ((!scene.eventBoxON && this.worldSphere.Intersects(scene.boundSphere)) || this.worldSphere.Intersects(scene.boundBox))
                                scene.EventCallback(this);
                            continue;
                        }
                        // Only candidates with an octree whose box meets the bound sphere are
                        // tested against geometry.
                        if (scene.octON && this.boundSphere.Intersects(scene.boundBox)) {
                            collideInterieurList.Add(scene);
                        }
                    }

                    if (collideInterieurList.Count > 0) {

                        if (CollisionSimple) {
                            // Simple mode casts a ray down from two world-sphere radii above the
                            // position. On a hit, the object is placed so the bottom of its world
                            // sphere rests on the hit point.
                            Ray ray = new Ray();
                            ray.Position = this.d6Position;
                            ray.Position.Y += this.worldSphere.Radius * 2f;
                            ray.Direction = Vector3.Down;
                            OCTreeIntersection intersect = this.CheckRayPosition(ref ray);
                            if (intersect.IntersectType != OCTreeIntersectionType.None)
                            {
                                this.positionMove = intersect.IntersectionPoint - this.worldSphereOffSet;
                                this.positionMove += new Vector3(0f, this.worldSphere.Radius, 0f);
                            }
                            worldSphere.Center = worldSphereOffSet + position;
                        }
                        else 
                        {
                            // is moving
                            totalVelocity = this.d6Position - oldPosition;

                            // Check collision on each octree - object can be moving through multiple octrees
                            worldSphereColliders.Clear();
                            foreach (SceneObjet3D scene in collideInterieurList) {
                                // The sweep vector is used only for the first octree; later
                                // octrees receive zero motion and only push the sphere out of
                                // their geometry.
                                scene.colOctree.MoveSphere(ref worldSphere, ref totalVelocity, friction, ref worldSphereColliders);
                                totalVelocity = Vector3.Zero;
                            }

                            // final position of sphere point // depenetration
                            positionMove = worldSphere.Center - worldSphereOffSet;


                            // callback if there is any
                            if (onWorldCollisionCallback != null)
                                onWorldCollisionCallback(this, worldSphereColliders);
                        }
                    }
                    else {
                        // No collision : update world collision sphere to new position
                        worldSphere.Center = worldSphereOffSet + position;
                    }

                }

                // Collision with Character Check collision
                if (collisionWithChar) {
                    foreach (SceneObjet3D scene in collideList) {
                        // Character push-out runs only against unmounted candidates that also use
                        // character collision, testing every pair of character spheres.
                        if (!scene.isMounted && scene.collisionWithChar) {
                            //check all collisionspheres
                            foreach (ColSphere col in this.charSphereSet) {
                                col.UpdatePosition();
                                foreach (ColSphere col2 in scene.charSphereSet) {
                                    col2.UpdatePosition();

                                    if (col.sphere.Intersects(col2.sphere)) {
                                        if (!this.collideCharList.Contains(scene))
                                            this.collideCharList.Add(scene);
                                        float dist = Vector3.Distance(col.sphere.Center,col2.sphere.Center);
                                        dist = col.sphere.Radius + col2.sphere.Radius - dist;
                                        // This object moves by the overlap times the other
                                        // object's share of the combined weight. For example,
                                        // weights 50 here and 150 there with an overlap of 0.4
                                        // move this object by 0.3.
                                        float deplace = dist * (scene.charWeight / (scene.charWeight + this.charWeight));
                                        // A weightless opponent makes this object take the whole
                                        // overlap; when both weigh nothing, each is assigned half.
                                        if (scene.charWeight == 0) {
                                            deplace = dist;
                                            if (this.charWeight == 0)
                                                deplace = dist/2f;
                                        }

                                        // A weightless object is only pushed by another weightless
                                        // one.
                                        if (this.charWeight != 0 || scene.charWeight == 0) {
                                            // Pushes in the XZ plane only, away from the other
                                            // sphere's center.
                                            Vector2 newpos = new Vector2(col.sphere.Center.X - col2.sphere.Center.X, col.sphere.Center.Z - col2.sphere.Center.Z);
                                            newpos = Vector2.Multiply(Vector2.Normalize(newpos), deplace);
                                            this.d6Position.X += newpos.X;
                                            this.d6Position.Z += newpos.Y;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (collideCharList.Count > 0) {
                        foreach (SceneObjet3D scene in collideCharList) {
                            // Each pushed-into object is flagged as moved and, when it has weight
                            // and was not already queued, runs its own Collision pass with the
                            // weights reversed.
                            scene.isMoved = true;
                            if (scene.charWeight != 0 && !this.scenegraph.move3DSet.Contains(scene))
                                scene.Collision();
                            if (onCharCollisionCallback != null)
                                onCharCollisionCallback(scene);
                        }

                        if (this.charWeight != 0) {
                            // The position was changed on the raw field; reassigning it through
                            // position rebuilds the translation matrix and flags the object as
                            // moved.
                            this.position = this.d6Position;
                        }
                        this.worldSphere.Center = this.worldSphereOffSet + this.position;
                    }
                }
            }
        }

        /// <summary>
        /// Tests this object's active action spheres against the hit spheres of candidate objects.
        /// A mounted object uses its mount target's candidate list, and only when the target has
        /// collision enabled.
        /// </summary>
        internal void ActionCollision() {
            if (collisionAction > 0 && collisionON && (!isMounted || mountCible.collisionON)) {
                // Reuses the list built by Collision this frame when that pass already ran.
                List<SceneObjet3D> collist = collideList;
                if (!collisionUpdated && !isMounted) {
                    UpdateCollideList();
                    collist = this.collideList;
                }
                else if (isMounted) {
                    // The mount target's list is built on demand if the target has not run its
                    // collision pass yet.
                    if (!mountCible.collisionUpdated) {
                        mountCible.UpdateCollideList();
                    }
                    collist = mountCible.collideList;
                }

                if (collist.Count > 0) {
                    foreach (SceneObjet3D scene in collist) {
                        if (scene.collisionHit) {
                            foreach (ColSphere col in actionSphereSet) {
                                // An action sphere reacts only while activated and only to objects
                                // whose memberHitGroup is in its hitGroups; its callback runs for
                                // each overlapping hit sphere.
                                if (col.activateAction && col.hitGroups.Contains(scene.memberHitGroup)) {
                                    col.LastUpdatePosition();
                                    foreach (ColSphere col2 in scene.hitSphereSet) {
                                        col2.LastUpdatePosition();
                                        if (col.TestSphereCollision(col2)) {
                                            col.Callback(col2);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                // The object is queued for finishing so its spheres and transform are settled
                // after the action test.
                if (!scenegraph.finishMove3DSet.Contains(this))
                    scenegraph.finishMove3DSet.Add(this);
            }
        }

        /// <summary>
        /// Returns the distance to the nearest octree hit along the ray, or 0 when nothing is hit.
        /// </summary>
        public float CheckRayDistance(ref Ray ray) {
            // Objects already queued for collision this frame reuse that pass's octree list;
            // others build it here from a fresh candidate list.
            if (!this.scenegraph.move3DSet.Contains(this)) {
                this.UpdateCollideList();
                this.collideInterieurList.Clear();
                //recup les objets nécessaire a la collision
                foreach (SceneObjet3D sceObj3D in collideList) {
                    if (sceObj3D.octON && this.boundSphere.Intersects(sceObj3D.boundBox)) {
                        collideInterieurList.Add(sceObj3D);
                    }
                }
            }

            // Find closest Ray point
            float length = 0f;

            if (collideInterieurList.Count > 0) {
                foreach (SceneObjet3D collider in collideInterieurList) {
                    collider.colOctree.GetIntersectingPolygon(ref ray, out rayIntersect);

                    if (rayIntersect.IntersectionPoint != Vector3.Zero) {
                        // The first hit sets the distance; later hits replace it only when closer.
                        float subLength = (rayIntersect.IntersectionPoint - ray.Position).Length();
                        if (subLength < length || length == 0) {
                            length = subLength;
                        }
                    }
                }
            }

            return length;
        }
        /// <summary>
        /// Same search as CheckRayDistance that also returns the nearest hit point, Vector3.Zero
        /// when there is none.
        /// </summary>
        public float CheckRayDistance(ref Ray ray, out Vector3 intersectPoint) {
            if (!this.scenegraph.move3DSet.Contains(this)) {
                this.UpdateCollideList();
                this.collideInterieurList.Clear();
                //recup les objets nécessaire a la collision
                foreach (SceneObjet3D sceObj3D in collideList) {
                    if (sceObj3D.octON && this.boundSphere.Intersects(sceObj3D.boundBox)) {
                        collideInterieurList.Add(sceObj3D);
                    }
                }
            }
            // Find closest Ray point
            float length = 0f;
            intersectPoint = Vector3.Zero;
            if (collideInterieurList.Count > 0) {
                foreach (SceneObjet3D collider in collideInterieurList) {
                    collider.colOctree.GetIntersectingPolygon(ref ray, out rayIntersect);

                    if (rayIntersect.IntersectionPoint != Vector3.Zero) {
                        float subLength = (rayIntersect.IntersectionPoint - ray.Position).Length();
                        if (subLength < length || length == 0) {
                            length = subLength;
                            intersectPoint = rayIntersect.IntersectionPoint;
                        }
                    }
                }
            }
            return length;
        }
        /// <summary>
        /// Returns the nearest octree intersection with its type, or an intersection of type None
        /// when nothing is hit; Collision's simple mode uses this to snap to the ground.
        /// </summary>
        public OCTreeIntersection CheckRayPosition(ref Ray ray) {
            if (!this.scenegraph.move3DSet.Contains(this)) {
                this.UpdateCollideList();
                this.collideInterieurList.Clear();
                //recup les objets nécessaire a la collision
                foreach (SceneObjet3D sceObj3D in collideList) {
                    if (sceObj3D.octON && this.boundSphere.Intersects(sceObj3D.boundBox)) {
                        collideInterieurList.Add(sceObj3D);
                    }
                }
            }
            // Find closest Ray point
            float length = 0f;
            OCTreeIntersection intersect = new OCTreeIntersection();
            intersect.IntersectType = OCTreeIntersectionType.None;
            if (collideInterieurList.Count > 0) {
                foreach (SceneObjet3D collider in collideInterieurList) {
                    collider.colOctree.GetIntersectingPolygon(ref ray, out rayIntersect);

                    if (rayIntersect.IntersectType != OCTreeIntersectionType.None) {
                        float subLength = (rayIntersect.IntersectionPoint - ray.Position).Length();
                        if (subLength < length || length == 0) {
                            length = subLength;
                            intersect = rayIntersect;
                        }
                    }
                }
            }
            return intersect;
        }

        /// <summary>
        /// Wraps cell coordinates into 0..grid−1 on each axis. For example, with 8 cells on X, −1
        /// becomes 7 and 9 becomes 1, so objects past the grid edge share cells with the opposite
        /// side.
        /// </summary>
        internal Vector3 CorrectionGrid(Vector3 val) {
            while (val.X < 0)
                val.X += scenegraph.zoneGrid.X;
            while (val.Y < 0)
                val.Y += scenegraph.zoneGrid.Y;
            while (val.Z < 0)
                val.Z += scenegraph.zoneGrid.Z;

            while (val.X >= scenegraph.zoneGrid.X)
                val.X -= scenegraph.zoneGrid.X;
            while (val.Y >= scenegraph.zoneGrid.Y)
                val.Y -= scenegraph.zoneGrid.Y;
            while (val.Z >= scenegraph.zoneGrid.Z)
                val.Z -= scenegraph.zoneGrid.Z;

            return val;
        }
        #endregion

        internal virtual void Draw(Matrix projection, Matrix view, Boolean emitshadow, Camera3D camera) {
            // Objects with a bound volume are skipped and marked off-screen when their sphere lies
            // fully outside the camera frustum; objects without one are always drawn.
            if (this.boundON)
                if (camera.frustumBound.Contains(this.boundSphere) == ContainmentType.Disjoint) {
                    isOnScreen = false;
                    return;
                }

            isOnScreen = true;
            this.OnDraw();
            // Fetches bones only if DrawEmitShadow has not already done so this frame.
            if (!animeDone && this.shaderMode == ShaderMode.Skinned)
                animBones = animator.skinTransforms;

            // A custom draw delegate replaces all built-in rendering for this object.
            if (customDraw != null) {
                customDraw(this, meshRenderList, view, projection);
                return;
            }
            // Render the skinned mesh.
            foreach (ModelMesh mesh in meshRenderList) {
                // Basic effects take the matrices directly; the custom shader modes receive
                // parameters by name, so their effects must define every parameter set for that
                // mode.
                if (this.shaderMode == ShaderMode.Basic) {
                    foreach (BasicEffect effect in mesh.Effects) {
                        effect.World = this.worldMatrix;
                        effect.View = view;
                        effect.Projection = projection;
                        if (noLighting)
                            effect.LightingEnabled = false;
                        effect.Alpha = alphaAdd;
                    }
                }
                else if (this.shaderMode == ShaderMode.Interior) {
                    for (int i = 0; i < mesh.Effects.Count; i++) {
                        Effect effect = mesh.Effects[i];
                        effect.Parameters["World"].SetValue(this.worldMatrix);
                        // View and projection are combined on the CPU into a single ViewProj
                        // parameter.
                        effect.Parameters["ViewProj"].SetValue(view * projection);
                        effect.Parameters["eyePosition"].SetValue(camera.position);
                        effect.CurrentTechnique = effect.Techniques[this.shaderTechnique];
                    }
                }
                else if (this.shaderMode == ShaderMode.Skinned) {
                    foreach (Effect effect in mesh.Effects) {
                        effect.Parameters["Bones"].SetValue(animBones);
                        effect.Parameters["ViewProj"].SetValue(view * projection);
                        effect.Parameters["eyePosition"].SetValue(camera.position);
                        effect.Parameters["oldEyePosition"].SetValue(oldCamPosition);
                        effect.Parameters["AlphaAdd"].SetValue(alphaAdd);
                        effect.Parameters["AlphaIntensity"].SetValue(alphaIntensity);
                        effect.Parameters["light1Color"].SetValue(light1Color);
                        effect.Parameters["light2Color"].SetValue(light2Color);
                        effect.CurrentTechnique = effect.Techniques[this.shaderTechnique];
                    }
                }
                else if (this.shaderMode == ShaderMode.Static) {
                    foreach (Effect effect in mesh.Effects) {
                        effect.Parameters["World"].SetValue(this.worldMatrix);
                        effect.Parameters["ViewProj"].SetValue(view * projection);
                        effect.Parameters["eyePosition"].SetValue(camera.position);
                        effect.Parameters["oldEyePosition"].SetValue(oldCamPosition);
                        effect.Parameters["AlphaAdd"].SetValue(alphaAdd);
                        effect.Parameters["AlphaIntensity"].SetValue(alphaIntensity);
                        if (manualtexture != null)
                            effect.Parameters["Texture"].SetValue(manualtexture);
                        effect.CurrentTechnique = effect.Techniques[this.shaderTechnique];
                    }
                }
                mesh.Draw();
            }
            // Clearing animeDone makes the next frame fetch fresh bones.
            this.animeDone = false;
            // The camera position is saved only for the normal pass, so the shadow-emit pass
            // doesn't overwrite the previous frame's eye position.
            if (!emitshadow)
                this.oldCamPosition = camera.position;
            DrawCollisionDebug(projection, view);
        }
        /// <summary>
        /// Main pass that also samples the shadow map. The object's world matrix is combined with
        /// the light's view-projection, and fixed technique names are used in place of
        /// shaderTechnique.
        /// </summary>
        internal void DrawWithShadow(Camera3D camera, Matrix shadowviewproj, Texture2D shadowtex, Texture2D shadowtexColor) {
            if (this.boundON)
                if (camera.frustumBound.Contains(this.boundSphere) == ContainmentType.Disjoint)
                    return;
            if (!animeDone && this.shaderMode == ShaderMode.Skinned)
                animBones = animator.skinTransforms;

            // Render the skinned mesh.
            foreach (ModelMesh mesh in meshRenderList) {
                if (this.shaderMode == ShaderMode.Skinned) {
                    for (int i = 0; i < mesh.Effects.Count; i++) {
                        Effect effect = mesh.Effects[i];
                        // When DrawEmitShadow ran this frame, the bone matrices it set are left on
                        // the effect.
                        if (!animeDone)
                            effect.Parameters["Bones"].SetValue(animBones);
                        effect.Parameters["ViewProj"].SetValue(camera.view * camera.projection);
                        effect.Parameters["world_shadowViewProj"].SetValue(worldMatrix * shadowviewproj);
                        effect.Parameters["ShadowMap"].SetValue(shadowtex);
                        effect.Parameters["ShadowMapColor"].SetValue(shadowtexColor);
                        effect.Parameters["eyePosition"].SetValue(camera.position);
                        effect.Parameters["AlphaAdd"].SetValue(alphaAdd);
                        effect.Parameters["AlphaIntensity"].SetValue(alphaIntensity);
                        effect.Parameters["light1Color"].SetValue(light1Color);
                        effect.Parameters["light2Color"].SetValue(light2Color);

                        effect.CurrentTechnique = effect.Techniques["Technique1SimpleShadow"];
                    }
                }
                else if (this.shaderMode == ShaderMode.Interior) {
                    for (var i = 0; i < mesh.Effects.Count; i++) {
                        Effect effect = mesh.Effects[i];
                        effect.Parameters["World"].SetValue(this.worldMatrix);
                        effect.Parameters["ViewProj"].SetValue(camera.view * camera.projection);
                        effect.Parameters["eyePosition"].SetValue(camera.position);
                        effect.Parameters["oldEyePosition"].SetValue(oldCamPosition);
                        effect.Parameters["ShadowViewProj"].SetValue(worldMatrix * shadowviewproj);
                        effect.Parameters["ShadowMap"].SetValue(shadowtex);
                        effect.Parameters["ShadowMapColor"].SetValue(shadowtexColor);
                        effect.CurrentTechnique = effect.Techniques["DrawWithShadow"];
                    }
                }
                else if (this.shaderMode == ShaderMode.Static) {
                    for (var i = 0; i < mesh.Effects.Count; i++) {
                        Effect effect = mesh.Effects[i];
                        effect.Parameters["World"].SetValue(this.worldMatrix);
                        effect.Parameters["ViewProj"].SetValue(camera.view * camera.projection);
                        effect.Parameters["world_shadowViewProj"].SetValue(worldMatrix * shadowviewproj);
                        effect.Parameters["ShadowMap"].SetValue(shadowtex);
                        effect.Parameters["eyePosition"].SetValue(camera.position);
                        effect.Parameters["AlphaAdd"].SetValue(alphaAdd);
                        effect.Parameters["AlphaIntensity"].SetValue(alphaIntensity);
                        effect.CurrentTechnique = effect.Techniques["DrawWithShadow"];
                    }
                }
                mesh.Draw();
            }

            this.oldCamPosition = camera.position;
            this.animeDone = false;
        }
        /// <summary>
        /// Renders depth for the shadow map with each effect's emitShadowMap technique and marks
        /// the bones as already fetched for the later pass.
        /// </summary>
        internal void DrawEmitShadow(Matrix viewprojection, BoundingFrustum frustum) {
            if (this.boundON)
                if (frustum.Contains(this.boundSphere) == ContainmentType.Disjoint)
                    return;
            if (!animeDone && this.shaderMode == ShaderMode.Skinned)
                animBones = animator.skinTransforms;

            // Render the skinned mesh.
            foreach (ModelMesh mesh in meshRenderList) {
                // Basic-effect objects cast no shadow: the method returns on the first mesh.
                if (this.shaderMode == ShaderMode.Basic) {
                    // rien        
                    return;
                }
                else if (this.shaderMode == ShaderMode.Interior) {
                    for (var i = 0; i < mesh.Effects.Count; i++) {
                        Effect effect = mesh.Effects[i];
                        effect.Parameters["World"].SetValue(this.worldMatrix);
                        effect.Parameters["ViewProj"].SetValue(viewprojection);
                        effect.CurrentTechnique = effect.Techniques["emitShadowMap"];
                    }
                }
                else if (this.shaderMode == ShaderMode.Skinned) {
                    foreach (Effect effect in mesh.Effects) {
                        effect.Parameters["Bones"].SetValue(animBones);
                        effect.Parameters["ViewProj"].SetValue(viewprojection);
                        effect.CurrentTechnique = effect.Techniques["emitShadowMap"];
                    }
                }
                else if (this.shaderMode == ShaderMode.Static) {
                    foreach (Effect effect in mesh.Effects) {
                        effect.Parameters["World"].SetValue(this.worldMatrix);
                        effect.Parameters["ViewProj"].SetValue(viewprojection);
                        effect.CurrentTechnique = effect.Techniques["emitShadowMap"];
                    }
                }
                mesh.Draw();
            }
            this.animeDone = true;
        }

        internal void DrawCollisionDebug(Matrix projection, Matrix view) {
        }

        /// <summary>
        /// Draws the avatar through its renderer with the animator's current bones and expression,
        /// after the same frustum culling as Draw.
        /// </summary>
        internal void DrawAvatar(Matrix projection, Matrix view, Boolean emitshadow, Camera3D camera) {
            if (this.boundON)
                if (camera.frustumBound.Contains(this.boundSphere) == ContainmentType.Disjoint) {
                    isOnScreen = false;
                    return;
                }
            isOnScreen = true;
            // The shadow pass and the normal pass use different fixed lighting values on the
            // renderer.
            if (emitshadow) {
                this.avatarRenderer.AmbientLightColor = new Vector3(0, 500, 500);
                this.avatarRenderer.LightColor = new Vector3(-100, -100, -100);
                this.avatarRenderer.LightDirection = Vector3.Zero;
            }
            else {
                this.avatarRenderer.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f);
                this.avatarRenderer.LightColor = new Vector3(0.8f, 0.8f, 0.8f);
                this.avatarRenderer.LightDirection = new Vector3(-1, -1, -1);
            }
            // Same world matrix as UpdateAvatarWorld: an extra 180-degree yaw and a negated pitch.
            this.avatarRenderer.World = scaleMatrix * Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotationY + 180), -rotationRad.X, rotationRad.Z) * positionMatrix;
            this.avatarRenderer.View = view;
            this.avatarRenderer.Projection = projection;
            this.avatarRenderer.Draw(this.avatarAnimator.BoneTransforms, this.avatarAnimator.GetExpression());

            DrawCollisionDebug(projection, view);
        }

        /// <summary>
        /// Hook called from Draw after culling and before any mesh setup.
        /// </summary>
        public virtual void OnDraw() {
            return;
        }
    }
}
