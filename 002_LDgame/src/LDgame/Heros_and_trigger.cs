/*
 * Drives the player character and the invisible touch zones it interacts with. A trigger built
 * from a level mesh runs onTouch when the hero enters its bounding box. onTouch stores the
 * trigger's Activate container in the hero's contextualCall and sets inZone. The hero's
 * world-collision handler clears that callback on the next pass in which no trigger set inZone
 * again, so a prompt lasts only while contact goes on. Pressing the contextual button runs the
 * stored callback, and the trigger forwards to its map action only if the hero faces it. Each
 * update the hero turns stick or key flags into movement and animation, clamps camera pitch,
 * respawns after a fall and picks the nearest living NPC within 200 units as LockCible.
 */
namespace LDgame
{

    /// <summary>
    /// Invisible event volume placed at a mesh's bounding-sphere centre; it never draws and reacts
    /// only to the hero touching the first box in the mesh's Tag list.
    /// </summary>
    public class trigger : Griffon.SceneObjet3D
    {
        /// <summary>
        /// Wraps Activate so it can be handed to the hero as contextualCall; built once, so every
        /// touch stores the same container.
        /// </summary>
        Griffon.CallbackContainer activateCallback;
        /// <summary>
        /// Action supplied by the map, called with this trigger as its argument once Activate's
        /// facing check passes.
        /// </summary>
        Griffon.voidModObjet3D actionCallback;

        public trigger(Griffon.SceneGraph scene, Microsoft.Xna.Framework.Graphics.ModelMesh mesh, Griffon.voidModObjet3D callback)
        {
            scenegraph = scene;
            activateCallback = new Griffon.CallbackContainer(scene, Activate);
            actionCallback = callback;
            visible = false;
            position = mesh.BoundingSphere.Center;
            // The mesh Tag must hold a List of BoundingBox with at least one entry: a missing Tag
            // makes bound null and bound[0] throws, and an empty list throws too. Only bound[0]
            // becomes the event volume.
            var bound = mesh.Tag as System.Collections.Generic.List<Microsoft.Xna.Framework.BoundingBox>;
            SetAsEvent(bound[0], onTouch);
        }

        public void onTouch(Griffon.SceneObjet3D obj)
        {
            // Any non-hero object touching the volume is ignored.
            if (obj as Heros != null)
            {
                contextualPrompt();
            }
        }

        public void contextualPrompt()
        {
            // Overwrites any callback left by another trigger, so with two overlapping zones the
            // one whose onTouch ran last wins.
            ldgame.heros.contextualCall = activateCallback;
            // inZone tells Heros.collisionInterieur to keep contextualCall on its next pass
            // instead of clearing it.
            ldgame.heros.inZone = true;
        }

        public void Activate()
        {
            // The action fires only when the hero's rotationY is within 80 degrees of this angle,
            // after CorrectionAnglePerfect. For example, an angle of 90 against a yaw of 100 gives
            // a raw difference of -10, well inside the window.
            float angleToHero = GetAngleYto(ldgame.heros.position) + 180;
            float diff = CorrectionAnglePerfect(angleToHero - ldgame.heros.rotationY);
            if (System.Math.Abs(diff) < 80)
            {
                actionCallback(this);
            }
        }

        public override void OnDelete()
        {

        }

    }

    public class Heros : Griffon.SceneObjet3D
    {
        /// <summary>
        /// Position plus a fixed world-space offset. The same offset mounts the camera target in
        /// CameraSetup.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 center { get { return position + centerOffset; } }
        Microsoft.Xna.Framework.Vector3 centerOffset = new Microsoft.Xna.Framework.Vector3(0, 220, 30);
        /// <summary>
        /// Pad state captured when pausing and written back as the previous pad state on resume.
        /// </summary>
        Microsoft.Xna.Framework.Input.GamePadState pausePadState;

        /// <summary>
        /// Above 1, with couteau false, switches idle and movement to the idle2 and course2 clips.
        /// </summary>
        int stressLevel;
        public float distanceSendMax = 8000;
        public float bruitDistance = 800;
        bool inversedModel;

        /// <summary>
        /// Nearest living NPC within 200 units, recomputed on every OnUpdate; null when none
        /// qualifies.
        /// </summary>
        public NPC LockCible;
        /// <summary>
        /// Stick direction in degrees, 0 for straight up. It is added to the camera-derived heading
        /// to get the walking direction.
        /// </summary>
        float stickAngle;
        /// <summary>
        /// Stick magnitude, then forced to 0 or 0.37; it scales the 900 movement speed.
        /// </summary>
        float vitesse;
        public float lastAngle;

        /// <summary>
        /// Held state of the keyboard direction keys, written by the presse* callbacks and read by
        /// AnalogMove.
        /// </summary>
        bool haut;
        bool bas;
        bool gauche;
        bool droite;

        /// <summary>
        /// When true the hero still turns with the camera, but AnalogMove skips speed and animation
        /// changes.
        /// </summary>
        bool stopMove;
        /// <summary>
        /// While true, OnUpdate eases the camera pitch toward -65 on every frame.
        /// </summary>
        bool tombe;

        bool beatSwitch;

        Griffon.SoundFX step;
        public int deadCount;

        public bool couteau;
        public bool fleur;

        Griffon.SceneObjet3D cameraPoint;
        Griffon.Animation idle;
        Griffon.Animation idle2;
        Griffon.Animation course;
        Griffon.Animation course2;
        Griffon.Animation marche;
        Griffon.Animation attaque;
        Griffon.Animation give;
        Griffon.Animation chute;
        /// <summary>
        /// Set by a touched trigger and run by ContextualButton. collisionInterieur clears it when
        /// no trigger touched the hero since the previous collision pass.
        /// </summary>
        public Griffon.CallbackContainer contextualCall;
        public bool inZone;
        int windtime;
        private float pulsetime;
        private int windgo = 1000;

        public Heros(Griffon.SceneGraph scene)
        {
            scenegraph = scene;
            ContentCustom = ldgame.ContentStatic;
            nom = "heros";
            modele = "Models/Body4";
            shadowEmit = true;
            shaderTechnique = "Technique1Simple";
            memberHitGroup = 0;
            memberGroup = 0;
            // The hero collides with groups 0 to 3, while hitGroupsDefault lists only 1 to 3,
            // leaving out group 0, the hero's own group.
            collisionGroups = new System.Collections.Generic.List<int>()
            {
                0,
                1,
                2,
                3
            };
            hitGroupsDefault = new System.Collections.Generic.List<int>()
            {
                1,
                2,
                3
            };
            LoadCollisionModel("Models/Body_collision");
            onWorldCollisionCallback = collisionInterieur;
            // -6000 must match the value collisionInterieur restores when the hero leaves the
            // ground.
            gravity = -6000;
            charWeight = 100;
            onCharCollisionCallback = CharSphereCollision;
            CameraSetup();
            AnimationSetup();
            SpriteSetup();
            // SoundSetup runs after AnimationSetup, but the footstep delegates read the step field
            // only when they fire, so the sound exists before any walk frame plays.
            SoundSetup();
            Griffon.d6.bloomFactor = new Microsoft.Xna.Framework.Vector3(0.8f, 0.8f, 0.8f);
            Griffon.d6.bloomTolerance = new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.1f);
            ldgame.SetNoControle();
            SetHeroControle();


        }

        public void CameraSetup()
        {
            cameraPoint = new Griffon.SceneObjet3D();
            cameraPoint.scenegraph = scenegraph;
            // The camera target rides on the hero at centerOffset, 220 units above its origin
            // rather than at its feet, and CameraOnHero locks the camera onto it.
            cameraPoint.Mount(this, centerOffset, Microsoft.Xna.Framework.Vector3.Zero);
            CameraOnHero();
        }

        public void CameraOnHero()
        {
            ldgame.camera.modeLock = true;
            ldgame.camera.cibleObjet3D = cameraPoint;
            ldgame.camera.rotationX = -10;
            ldgame.camera.foV = 65;
            ldgame.camera.orbitDistance.Z = 1;
        }

        public void AnimationSetup()
        {
            idle = new Griffon.Animation("Models/Body_pose", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
            idle2 = new Griffon.Animation("Models/Body_pose2", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
            marche = new Griffon.Animation("Models/Body_walk", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
            // course and marche load the same walk clip as separate Animation objects, each with
            // its own footstep frames: 4 and 44 against 3 and 44.
            course = new Griffon.Animation("Models/Body_walk", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
            course2 = new Griffon.Animation("Models/Body_course2", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);

            // Each callback plays the step sound at the given frame of the clip, two per cycle.
            marche.callbackSet.Add(new Griffon.AnimationCallback(3, delegate { step.Play(); }));
            marche.callbackSet.Add(new Griffon.AnimationCallback(44, delegate { step.Play(); }));
            course.callbackSet.Add(new Griffon.AnimationCallback(4, delegate { step.Play(); }));
            course.callbackSet.Add(new Griffon.AnimationCallback(44, delegate { step.Play(); }));
            course2.callbackSet.Add(new Griffon.AnimationCallback(8, delegate { step.Play(); }));
            course2.callbackSet.Add(new Griffon.AnimationCallback(98, delegate { step.Play(); }));

            // The hero starts in the idle pose; AnalogMove switches clips from then on.
            InitAnimation(idle);
        }

        public void SpriteSetup()
        {

        }

        public void SoundSetup()
        {
            audioEmitter = new Microsoft.Xna.Framework.Audio.AudioEmitter();
            customAudioPosition = true;
            step = Griffon.SoundFX.CreateSound("Sons/step", scenegraph, scenegraph.Content);
            step.volume = 0.5f;
        }

        public void SetHeroControle()
        {
            // Escape quits in both schemes; every other binding depends on ldgame.KeyboardPlayer.
            Griffon.d6.keyboard_esc = QuitGame;
            if (ldgame.KeyboardPlayer)
            {
                //Controles clavier
                Griffon.d6.keyboard_up = presseHaut;
                Griffon.d6.keyboard_down = presseBas;
                Griffon.d6.keyboard_left = presseGauche;
                Griffon.d6.keyboard_right = presseDroite;
                // A mouse click, like pad A, runs whatever contextual action a trigger stored.
                Griffon.d6.keyboard_enter = Griffon.d6.noFunc;
                Griffon.d6.mouse_click = ContextualButton;

            }
            else
            {
                //Controles gamepad
                Griffon.d6.pad1_A = ContextualButton;
                // Unused buttons are given noFunc, so any earlier binding on them is replaced.
                Griffon.d6.pad1_B = Griffon.d6.noFunc;
                Griffon.d6.pad1_X = Griffon.d6.noFunc;
                Griffon.d6.pad1_Y = Griffon.d6.noFunc;
                Griffon.d6.pad1_Start = SetPause;
                Griffon.d6.pad1_BigButton = Griffon.d6.noFunc;
                Griffon.d6.pad1_LeftStickButton = Griffon.d6.noFunc;
                Griffon.d6.pad1_RightStickButton = CentrerCamera;
                Griffon.d6.pad1_DPadDown = Griffon.d6.noFunc;
                Griffon.d6.pad1_DPadLeft = Griffon.d6.noFunc;
                Griffon.d6.pad1_DPadRight = Griffon.d6.noFunc;
                Griffon.d6.pad1_DPadUp = Griffon.d6.noFunc;
                Griffon.d6.pad1_LeftShoulder = Griffon.d6.noFunc;
                Griffon.d6.pad1_RightShoulder = Griffon.d6.noFunc;
                Griffon.d6.pad1_LeftTrig = Griffon.d6.noFunc;
                Griffon.d6.pad1_RightTrig = Griffon.d6.noFunc;
                // The left stick gets noFunc because OnUpdate polls it directly through
                // padStateP1.
                Griffon.d6.pad1_LeftStickX = Griffon.d6.noFunc;
                Griffon.d6.pad1_LeftStickY = Griffon.d6.noFunc;
                Griffon.d6.pad1_RightStickX = pressestickdroitX;
                Griffon.d6.pad1_RightStickY = pressestickdroitY;
            }
        }

        /// <summary>
        /// Clears all bindings and restores only Start, so pressing Start again is the one way out
        /// of the pause.
        /// </summary>
        public void SetPauseControles()
        {
            ldgame.SetNoControle();
            Griffon.d6.pad1_Start = SetPause;

        }

        public override void OnMapLoaded()
        {

        }

        public override void OnUpdate()
        {
            // Movement reads the raw left stick each frame; in keyboard mode AnalogMove overrides
            // it with the held keys.
            AnalogMove(Griffon.d6.padStateP1.ThumbSticks.Left);
            AnalogCamera();

            // Falling below -5000 respawns the hero at (0, 1000, 0) and tilts the camera steeply
            // down to -70.
            if (position.Y < -5000)
            {
                position = new Microsoft.Xna.Framework.Vector3(0, 1000, 0);
                ldgame.camera.rotationX = -70;
            }
            UpdateMouseLook();

            if (tombe)
            {
                // Lerp(-65, x, 0.9) equals -65 + 0.9*(x + 65), closing 10% of the gap per update.
                // From -10 the pitch goes to -15.5, then to about -20.45.
                ldgame.camera.rotationX = Microsoft.Xna.Framework.MathHelper.Lerp(-65, ldgame.camera.rotationX, 0.9f);
            }

            //LockSystem
            float minDist = 0;
            bool first = false;
            LockCible = null;
            foreach (NPC mob in ldgame.moblist)
            {
                if (mob.distanceFromHero < 5000f && !mob.isDead)
                {
                    if (!first)
                    {
                        minDist = mob.distanceFromHero;
                        LockCible = mob;
                        first = true;
                    }
                    else
                    {
                        if (mob.distanceFromHero < minDist)
                        {
                            minDist = mob.distanceFromHero;
                            LockCible = mob;
                        }
                    }
                }
            }
            if (first)
            {
                if (LockCible.distanceFromHero > 200)
                {
                    LockCible = null;
                }
            }
        }

        /// <summary>
        /// World-collision callback. It first clears contextualCall unless a trigger's onTouch set
        /// inZone since the previous call, then resets inZone for the next round.
        /// </summary>
        public void collisionInterieur(Griffon.SceneObjet3D perso, System.Collections.Generic.List<Griffon.OCTreeIntersection> sphereColliders)
        {
            if (!inZone)
            {
                ContextualCallReset();
            }
            inZone = false;
            for (int i = 0; i < sphereColliders.Count; i++)
            {
                // Only contacts whose normal has a dot product above 0.2 with Up count as floor,
                // which leaves out walls and ceilings.
                if (Microsoft.Xna.Framework.Vector3.Dot(sphereColliders[i].IntersectionNormal, Microsoft.Xna.Framework.Vector3.Up) > 0.2f)
                {
                    // Horizontal distance between the contact point and the character, ignoring
                    // height; only contacts under 100 units away in X/Z qualify.
                    Microsoft.Xna.Framework.Vector2 a = new Microsoft.Xna.Framework.Vector2(sphereColliders[i].IntersectionPoint.X, sphereColliders[i].IntersectionPoint.Z);
                    Microsoft.Xna.Framework.Vector2 b = new Microsoft.Xna.Framework.Vector2(perso.position.X, perso.position.Z);
                    float dist = (a - b).Length();
                    // Casts a ray straight down from 50 above the character, so a length under 100
                    // means ground less than 50 below its origin. A length of 0 is rejected.
                    Microsoft.Xna.Framework.Ray r = new Microsoft.Xna.Framework.Ray();
                    r.Position = perso.position;
                    r.Position.Y += 50;
                    r.Direction = Microsoft.Xna.Framework.Vector3.Down;
                    float length = perso.CheckRayDistance(ref r);
                    if (length < 100 && length != 0 && dist < 100)
                    {
                        // Standing still turns gravity off entirely; while moving, gravProgressif
                        // is set and gravity keeps its current value.
                        if (perso.baseVelocity.X == 0 && perso.baseVelocity.Z == 0)
                        {
                            perso.gravity = 0;
                        }
                        else
                        {
                            perso.gravProgressif = true;
                        }
                        // Returning here skips the restore below, so the first qualifying contact
                        // decides the outcome.
                        return;
                    }
                }
            }
            // With no qualifying floor contact, gravity goes back to the constructor's -6000.
            if (perso.gravity != -6000)
            {
                perso.gravity = -6000;
            }
        }

        public void CharSphereCollision(Griffon.SceneObjet3D cibleObjet)
        {

        }

        public void ContextualButton(bool val)
        {
            // Acts only on the press, when val is true.
            if (!val)
                return;
            if (contextualCall != null)
            {
                contextualCall.voidCallback();
            }
        }

        public void ContextualCallReset()
        {
            contextualCall = null;
        }

        public void Action(bool val)
        {
            if (!val)
                return;
            if (!stopMove)
            {

            }
        }

        /// <summary>
        /// Acts when the value exceeds 0.3 while the previous frame's left trigger was below 0.3,
        /// so holding the trigger turns the camera once. The turn aims at the hero's yaw plus 180,
        /// with 1200 passed to RotateYto.
        /// </summary>
        public void CentrerCamera(float val)
        {
            if (val > .3)
            {
                if (Griffon.d6.padOldStateP1.Triggers.Left < .3)
                {
                    ldgame.camera.RotateYto(ldgame.heros.rotationY + 180, 1200);
                }
            }
        }

        public void CentrerCamera(bool val)
        {
            // Bound to the right stick button; the same turn without the edge test, on press only.
            if (!val)
                return;
            ldgame.camera.RotateYto(ldgame.heros.rotationY + 180, 1200);
        }

        public void AnalogMove(Microsoft.Xna.Framework.Vector2 stick)
        {
            // Keys override the stick per axis. haut is tested after bas and droite after gauche,
            // so pressing both keys of an axis gives 1.
            if (ldgame.KeyboardPlayer)
            {
                if (bas)
                {
                    stick.Y = -1;
                }
                if (haut)
                {
                    stick.Y = 1;
                }
                if (gauche)
                {
                    stick.X = -1;
                }
                if (droite)
                {
                    stick.X = 1;
                }

            }
            // X is negated before Atan2(X, Y). Straight up gives 0 degrees, while full right (1,
            // 0) becomes (-1, 0) and gives -90.
            stick.X = -stick.X;
            stickAngle = Microsoft.Xna.Framework.MathHelper.ToDegrees((float)System.Math.Atan2(stick.X, stick.Y));
            // The hero always turns at once to the camera yaw plus 180, even when stopMove is set.
            float moveAngle = ldgame.camera.rotationY + 180;
            RotateYto(moveAngle, 0);
            if (stopMove)
            {
                return;
            }
            // A magnitude below 0.3 is a dead zone. Any larger tilt moves at a fixed 0.37, for a
            // speed of 900*0.37 = 333, so two diagonal keys (magnitude about 1.41) move no faster
            // than one.
            vitesse = Microsoft.Xna.Framework.Vector2.Distance(stick, Microsoft.Xna.Framework.Vector2.Zero);
            if (vitesse < 0.3)
            {
                //start idle
                vitesse = 0;
                VelocityYto(0, 0);
                if (stressLevel > 1 && !couteau)
                {
                    // A clip restarts only when a different clip is current; without this check
                    // every frame would restart the loop.
                    if (GetCurrentAnimationID() != idle2.ID)
                    {
                        PlayAnimation(idle2, true, 100, 1.1f);
                    }
                }
                else
                {
                    if (GetCurrentAnimationID() != idle.ID)
                    {
                        PlayAnimation(idle, true, 100, 1.1f);
                    }
                }
                ldgame.camera.RotateXto(ldgame.camera.rotationX, System.TimeSpan.Zero);

            }
            else
            {
                vitesse = 0.37f;
                if (stressLevel > 1 && !couteau)
                {
                    if (GetCurrentAnimationID() != course2.ID)
                    {
                        PlayAnimation(course2, true, 150, 1.2f);
                    }
                }
                else
                {
                    if (GetCurrentAnimationID() != marche.ID)
                    {
                        PlayAnimation(marche, true, 150, 1.2f);
                    }
                }
                RotateYto(moveAngle, 1200);
                // The velocity heading adds the stick angle to the camera-derived heading, so full
                // right moves toward moveAngle - 90.
                VelocityYto(stickAngle + moveAngle, 900 * vitesse);
            }
        }

        /// <summary>
        /// Gamepad-only clamp of camera pitch to [-70, 50]; reaching a limit also zeroes the pitch
        /// velocity.
        /// </summary>
        public void AnalogCamera()
        {
            if (ldgame.KeyboardPlayer)
                return;
            if (ldgame.camera.rotationX > 50)
            {
                ldgame.camera.velocityAngular.X = 0;
                ldgame.camera.rotationX = 50;
                return;
            }
            if (ldgame.camera.rotationX < -70)
            {
                ldgame.camera.velocityAngular.X = 0;
                ldgame.camera.rotationX = -70;
                return;
            }

        }

        public void pressestickdroitX(float val)
        {
            // Right-stick X sets the yaw speed directly: full deflection gives 200.
            ldgame.camera.velocityAngular.Y = val * 200;
        }

        public void pressestickdroitY(float val)
        {
            ldgame.camera.RotateXto(ldgame.camera.rotationX, System.TimeSpan.Zero);
            // At a limit the pitch is pinned and this call's stick value is dropped. The clamped
            // value equals the limit, so the next call applies the stick again.
            if (ldgame.camera.rotationX > 50)
            {
                ldgame.camera.velocityAngular.X = 0;
                ldgame.camera.rotationX = 50;
                return;
            }
            if (ldgame.camera.rotationX < -70)
            {
                ldgame.camera.velocityAngular.X = 0;
                ldgame.camera.rotationX = -70;
                return;
            }
            ldgame.camera.velocityAngular.X = val * 200;

        }

        public void presseHaut(bool val)
        {
            haut = val;
        }
        public void presseBas(bool val)
        {
            bas = val;
        }
        public void presseGauche(bool val)
        {
            gauche = val;
        }
        public void presseDroite(bool val)
        {
            droite = val;
        }


        public void UpdateMouseLook()
        {
            if (!ldgame.KeyboardPlayer)
            {
                return;
            }

            // Mouse deltas are divided by 3, so a Y delta of 30 lowers pitch by 10 before the
            // [-70, 50] clamp. Yaw changes directly, with no angular velocity.
            ldgame.camera.rotationX -= Griffon.d6.mouseMove.Y / 3;
            ldgame.camera.rotationY -= Griffon.d6.mouseMove.X / 3;
            if (ldgame.camera.rotationX >= 50)
            {
                ldgame.camera.velocityAngular.X = 0;
                ldgame.camera.rotationX = 50;
                return;
            }
            if (ldgame.camera.rotationX <= -70)
            {
                ldgame.camera.velocityAngular.X = 0;
                ldgame.camera.rotationX = -70;
            }
        }

        public void SetPause(bool val)
        {
            if (!val)
                return;
            // Pausing saves the pad state and leaves only Start bound. Resuming writes that state
            // back as padOldStateP1, so the next edge test compares against the moment of pausing,
            // and then rebinds the hero controls.
            if (!scenegraph.pause)
            {
                pausePadState = Griffon.d6.padStateP1;
                SetPauseControles();
                scenegraph.pause = true;
                return;
            }
            else
            {
                Griffon.d6.padOldStateP1 = pausePadState;
                System.GC.Collect();
                SetHeroControle();
                scenegraph.pause = false;
            }
        }

        public void QuitGame(bool val)
        {
            // Returns on true, so the game exits only when called with false.
            if (val)
                return;
            Griffon.d6.game.Exit();
        }

        public override void OnDelete()
        {
            // Drops references to the model, clips and sound, and detaches the camera target from
            // the hero. It then calls ldgame.SetNoControle, since the bindings made in
            // SetHeroControle point at this object's methods.
            Modele3D = null;
            course = null;
            marche = null;
            course2 = null;
            idle = null;
            idle2 = null;
            attaque = null;
            chute = null;
            give = null;
            step = null;
            cameraPoint.Unmount();
            cameraPoint = null;
            ldgame.SetNoControle();
        }
    }
}
