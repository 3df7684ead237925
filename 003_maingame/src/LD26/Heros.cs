/*
 * Drives the player character: it binds keyboard, mouse or gamepad handlers into the d6 input
 * slots, and on each update it checks for a fall out of the map, steps the jump state, eases the
 * camera target toward the body and turns stick or arrow input into a heading and a forward speed.
 * It then applies mouse look and clamps the camera pitch. The world-collision callback decides
 * when the body rests on ground and suspends or softens gravity there. The pickup methods unlock
 * jump, crawl and invisibility, and the action handlers check those flags before doing anything.
 * Fall and FallStack run the closing plane sequence, and SetPause swaps between the hero bindings
 * and the pause bindings.
 */
using System;
using System.Collections.Generic;
using Griffon;
using Microsoft.Xna.Framework;
using GriffonPipelineObjects;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace LD26
{
    //Personnage joueur. Fonctionalités globales de déplacement

    //Héritage : SceneObjet3D
    public class Heros : SceneObjet3D
    {
        /// <summary>
        /// Pad state saved when pausing; on resume it is written back as the previous pad state.
        /// </summary>
        GamePadState pausePadState;
        /// <summary>
        /// Added to position to get center, 170 units above the feet.
        /// </summary>
        Vector3 centerOffset = new Vector3 (0, 170, 0);
        Vector3 centerOffsetFight = new Vector3(0, 150, 0);

        public Vector3 center //centre du personnage, pour ajustement de la caméra notamment
        { 
            get { return position + centerOffset;  } 
        }

        /// <summary>
        /// Set from position in OnMapLoaded. OnUpdate teleports the hero back here once positionY
        /// drops below -50000.
        /// </summary>
        Vector3 StartPoint; //en cas de chute dans le vide

        /// <summary>
        /// When true, UpdateMouseLook leaves the camera alone even for a keyboard player.
        /// </summary>
        public bool gameControlCamera = false;
        /// <summary>
        /// The camera is locked on this object rather than on the hero, and OnUpdate eases it
        /// toward the body each update, so the camera trails slightly behind.
        /// </summary>
        SceneObjet3D cameraPoint; //point où la caméra regarde

        public CallbackContainer constantContextualCall; //base vierge du bouton contextuel (pour reset callback)
        /// <summary>
        /// Invoked by ContextualButton. ContextualCallReset puts it back to constantContextualCall,
        /// or to null when there is none.
        /// </summary>
        public CallbackContainer contextualCall;
        public bool inZone; //pour savoir si le héros est dans la zone d'un bouton
        float stickAngle; //dernière inclinaison du joystick
        public float lastAngle; //angle sur lequel le personnage est appellé à se tourner. (direction opposé de la réelle de stickAngle)
        /// <summary>
        /// Speed factor ramped by AnalogMove and capped at 1. It scales forward velocity, animation
        /// speed and turn time.
        /// </summary>
        float vitesse;//helicoptere

        /// <summary>
        /// Set true in the constructor and by Fall. UpdateJump clears it only on the very first
        /// landing.
        /// </summary>
        public bool noControl = false; //en cas de cinématique
        /// <summary>
        /// Holds the yaw from the previous moving update, or the roll while idle. AnalogMove
        /// subtracts it from rotationY to get the turn that drives the body roll.
        /// </summary>
        float oldZangle;

        public float bruitDistance;

        public Animation idle;
        Animation marche;
        Animation jump;
        Animation crawl;
        Animation crawl_idle;

        /// <summary>
        /// Unlock flags checked by Jump, Crawl and Invis and set by GetJump, GetCrawl and GetInvis.
        /// GetDocs sets DocsPickup.
        /// </summary>
        public bool JumpPickup = false;
        public bool CrawlPickup = false;
        public bool InvisPickup = false;
        public bool DocsPickup = false;

        /// <summary>
        /// OnDraw resets it to 0, and the checks in UpdateJump and collisionInterieur treat 0 as no
        /// hit.
        /// </summary>
        float distanceDown = 0; //distance du sol en dessous du personnage
        /// <summary>
        /// UpdateJump cuts the upward velocity at this height, which is 250 above the take-off
        /// height.
        /// </summary>
        float jumpEndY;

        /// <summary>
        /// True only during the rising part of a jump.
        /// </summary>
        bool isJumping;
        /// <summary>
        /// Set when the ground ray finds floor within 51 units and cleared whenever UpdateJump runs
        /// its airborne branch.
        /// </summary>
        bool auSol;
        bool isCrawling;

        /// <summary>
        /// Collision sphere offset and radius as they were right after the collision model loaded.
        /// Crawl restores them when standing up.
        /// </summary>
        Vector3 worldSphereOffsetMemory;
        float worldSphereRadiusMemory;

        public bool isInvis = false;
        public bool reloadInvis = false;
        /// <summary>
        /// Becomes true on the first landing, which is when the player gets control.
        /// </summary>
        bool begin = false;

        /// <summary>
        /// True from Fall until FallStack. While it is set, FallUpdate keeps the plane aimed at the
        /// hero.
        /// </summary>
        bool isFalling = false;

        SoundFX grab, grabSafe, avionSon, avionGoSon, Step1, Step2, Step3, JumpSon, FallSon, InviSon, InviReload;
        /// <summary>
        /// Volume given to every sound in SoundSetup.
        /// </summary>
        float baseVolume = 0.2f;

        /// <summary>
        /// Order matters here. The collision model loads before the world sphere values are
        /// remembered, and all controls are cleared before the hero bindings are set. The hero then
        /// starts with noControl true and Start bound to nothing, so it cannot move until the first
        /// landing and cannot pause until OnMapLoaded.
        /// </summary>
        public Heros(SceneGraph scene)
        {
            scenegraph = scene;
            ContentCustom = xgame.ContentStatic;

            //INIT Objet3D
            nom = "heros";
            type = "heros";
            modele = "Models/Body";
            shadowEmit = shadowReceive = true;

            memberHitGroup = 2; 
            memberGroup = 2;

            collisionGroups = new List<int>() { 0, 1, 3 };
            hitGroupsDefault = new List<int>() { 1, 3 };

            LoadCollisionModel("Models/Body_collision");
            onWorldCollisionCallback = collisionInterieur;
            // Same value that collisionInterieur restores after lifting gravity on ground.
            gravity = -6000;
            charWeight = 100;

            onCharCollisionCallback = CharSphereCollision;

            worldSphereOffsetMemory = worldSphereOffSet;
            worldSphereRadiusMemory = worldSphereRadius;

            //SET
            CameraSetup();
            SoundSetup();
            AnimationSetup();
            ParticleSetup();
            SpriteSetup();

            xgame.SetNoControle();
            SetHeroControle();

            noControl = true;
            d6.pad1_Start = d6.noFunc;
        }

        public void CameraSetup()
        {
            //La caméra suit le héros
            cameraPoint = new SceneObjet3D();
            cameraPoint.scenegraph = scenegraph;

            cameraPoint.position = center;
            cameraPoint.position = position;

            // The camera follows cameraPoint. The starting pitch of -40 lies inside the -70 to 20
            // range that FixCamera enforces.
            xgame.camera.modeLock = true;
            xgame.camera.cibleObjet3D = cameraPoint;
            xgame.camera.rotationX = -40;
        }

        public void SoundSetup()
        {
            // OnUpdate moves this emitter to the hero's center scaled by 1/1000 on every update,
            // and the footstep callbacks play through it.
            audioEmitter = new AudioEmitter();
            customAudioPosition = true;

            grab = SoundFX.CreateSound("Sons/PickUp", scenegraph, d6.ContentStatic);
            grab.volume = baseVolume;

            grabSafe = SoundFX.CreateSound("Sons/safe", scenegraph, d6.ContentStatic);
            grabSafe.volume = baseVolume;

            avionSon = SoundFX.CreateSound("Sons/avion", scenegraph, d6.ContentStatic);
            avionSon.volume = baseVolume;

            avionGoSon = SoundFX.CreateSound("Sons/aviongo", scenegraph, d6.ContentStatic);
            avionGoSon.volume = baseVolume;

            Step1 = SoundFX.CreateSound("Sons/pas1", scenegraph, d6.ContentStatic);
            Step1.volume = baseVolume;

            Step2 = SoundFX.CreateSound("Sons/pas2", scenegraph, d6.ContentStatic);
            Step2.volume = baseVolume;

            Step3 = SoundFX.CreateSound("Sons/pas3", scenegraph, d6.ContentStatic);
            Step3.volume = baseVolume;

            JumpSon = SoundFX.CreateSound("Sons/saut2", scenegraph, d6.ContentStatic);
            JumpSon.volume = baseVolume;

            FallSon = SoundFX.CreateSound("Sons/fall1", scenegraph, d6.ContentStatic);
            FallSon.volume = baseVolume;

            InviSon = SoundFX.CreateSound("Sons/invis3", scenegraph, d6.ContentStatic);
            InviSon.volume = baseVolume;

            InviReload = SoundFX.CreateSound("Sons/invis2", scenegraph, d6.ContentStatic);
            InviReload.volume = baseVolume;
        }

        public void ParticleSetup()
        {
        }

        public void SpriteSetup()
        {

        }

        public void AnimationSetup()
        {
            idle = new Animation("Models/Body_pose2", "Models/Body_bindpose", scenegraph, xgame.ContentStatic);
            jump = new Animation("Models/Body_jump", "Models/Body_bindpose", scenegraph, xgame.ContentStatic);
            crawl_idle = new Animation("Models/Body_crawl_idle", "Models/Body_bindpose", scenegraph, xgame.ContentStatic);
            crawl = new Animation("Models/Body_crawl", "Models/Body_bindpose", scenegraph, xgame.ContentStatic);

            marche = new Animation("Models/Course", "Models/Body_bindpose", scenegraph, xgame.ContentStatic);
            // The run cycle plays a step at callback positions 10 and 50 and another when the loop
            // ends.
            marche.callbackSet.Add(new AnimationCallback(10, delegate { Step2.Play(xgame.camera.audioListener, audioEmitter); }));
            marche.callbackSet.Add(new AnimationCallback(50, delegate { Step3.Play(xgame.camera.audioListener, audioEmitter); }));
            marche.endCallback = delegate
            {
                Step2.Play(xgame.camera.audioListener, audioEmitter);
            };

            // The hero starts in the idle pose.
            InitAnimation(idle);
        }

        public void SetHeroControle()
        {
            if (xgame.KeyboardPlayer) //compatibilité controleur et clavier
            {
                // Arrow handlers only record the held state. AnalogMove turns it into a stick
                // vector.
                d6.keyboard_up = presseHaut;
                d6.keyboard_down = presseBas;
                d6.keyboard_left = presseGauche;
                d6.keyboard_right = presseDroite;
                d6.keyboard_enter = d6.noFunc;
                // Ctrl crouches, left click jumps and right click turns invisible.
                d6.keyboard_ctrl = Crawl;
                d6.mouse_click = Jump;
                d6.mouse_clickdroit = Invis;
            }
            else
            {
                // Pad buttons: A crouches, B jumps and X turns invisible. The right stick click
                // recenters the camera behind the hero.
                d6.pad1_A = Crawl;
                d6.pad1_B = Jump;
                d6.pad1_X = Invis;

                d6.pad1_Y = d6.noFunc;

                // Start pauses only when d6.stringInfos is set. Otherwise the binding is left as
                // it is.
                if (d6.stringInfos)
                {
                    d6.pad1_Start = SetPause;
                }
                d6.pad1_Back = d6.noFunc;
                d6.pad1_BigButton = d6.noFunc;

                d6.pad1_LeftStickButton = d6.noFunc;
                d6.pad1_RightStickButton = CentrerCamera;

                d6.pad1_DPadDown = d6.noFunc;
                d6.pad1_DPadLeft = d6.noFunc;
                d6.pad1_DPadRight = d6.noFunc;
                d6.pad1_DPadUp = d6.noFunc;
                d6.pad1_LeftShoulder = d6.noFunc;
                d6.pad1_RightShoulder = d6.noFunc;
                d6.pad1_LeftTrig = d6.noFunc;
                d6.pad1_RightTrig = d6.noFunc;

                // The left stick handlers do nothing, because movement reads d6.padStateP1
                // directly in OnUpdate.
                d6.pad1_LeftStickX = pressestickX;
                d6.pad1_LeftStickY = pressestickY;
                // The right stick steers the camera through its angular velocity.
                d6.pad1_RightStickX = pressestickdroitX;
                d6.pad1_RightStickY = pressestickdroitY;


            }
        }

        /// <summary>
        /// Only Start, which resumes, and Back, which quits, respond while paused.
        /// </summary>
        public void SetPauseControles()
        {
            xgame.SetNoControle();
            d6.pad1_Start = SetPause;
            d6.pad1_Back = QuitGame;
        }

        public override void OnMapLoaded() //SceneObjet3D
        {
            // Spawn position, also used as the respawn point.
            StartPoint = position;

            // Downward ray starting 50 units above the feet. Its hit distance then shifts
            // positionY.
            Ray TestRay = new Ray();
            TestRay.Position = position;
            TestRay.Position.Y += 50;
            TestRay.Direction = Vector3.Down;
            float rayTest = CheckRayDistance(ref TestRay);
            positionY -= rayTest - 10000;

            if (d6.stringInfos)
            {
                d6.pad1_Start = SetPause;
            }
        }

        public override void OnDraw() //SceneObjet3D
        {
            // Cleared on each draw, so a ground distance measured in an earlier pass is not
            // carried over.
            distanceDown = 0;
            base.OnDraw();
        }

        public override void OnUpdate() //SceneObjet3D
        {
            if (positionY < -50000)
            {
                position = StartPoint;
            }

            audioEmitter.Position = center / 1000;

            // Jump and ground state update before movement, so AnalogMove sees this update's
            // auSol.
            UpdateJump();

            if (!isCrawling)
            {
                // Lerp with 0.8 keeps 80% of the old point and moves 20% toward the target. For
                // example, a target 100 units away is 80 away after one update and 64 after two.
                // While crawling, the target is 70 units above the feet instead of the 170-unit
                // center.
                cameraPoint.position = Vector3.Lerp(center, cameraPoint.position, 0.8f);
            }
            else
            {
               cameraPoint.position = Vector3.Lerp(new Vector3(positionX, positionY + 70, positionZ), cameraPoint.position, 0.8f);
            }

            //compatibilité clavier et controleur
            AnalogMove(d6.padStateP1.ThumbSticks.Left);
            // Mouse look runs before FixCamera, which then clamps the pitch to -70 to 20 whatever
            // moved it.
            AnalogCamera();
            UpdateMouseLook();
            FixCamera();

            // Keeps the plane aimed at the hero during the final sequence.
            FallUpdate();
        }

        public void AfterUpdate()
        {
        }

        /// <summary>
        /// World-collision callback that decides whether the hero stands on ground. If an
        /// upward-facing contact lies close under the body, it stops or softens gravity and
        /// returns. Otherwise it restores the normal gravity of -6000.
        /// </summary>
        public void collisionInterieur(SceneObjet3D perso, List<OCTreeIntersection> sphereColliders)
        {
            if (!inZone)
            {
                ContextualCallReset();
            }

            // The flag is only cleared here. The contextual call is reset only when the flag was
            // already false on entry, so a true value set since the previous collision pass keeps
            // the current call for one more pass.
            inZone = false;
            //correction des angles d'arrêtes
            for (int i = 0; i < sphereColliders.Count; i++)
            {
                // Only contacts whose normal points mostly upward, with a dot product with Up
                // above 0.2, count as floor.
                if (Vector3.Dot(sphereColliders[i].IntersectionNormal, Vector3.Up) > .2)
                {
                    Vector2 Point = new Vector2(sphereColliders[i].IntersectionPoint.X, sphereColliders[i].IntersectionPoint.Z);
                    Vector2 Pos = new Vector2(perso.position.X, perso.position.Z);

                    // Horizontal distance between the contact point and the hero's vertical axis.
                    float dist = (Point - Pos).Length();

                    Ray TestRay = new Ray();
                    TestRay.Position = perso.position;
                    TestRay.Position.Y += 50;
                    TestRay.Direction = Vector3.Down;
                    distanceDown = perso.CheckRayDistance(ref TestRay);

                        // Standing: the ray starts 50 above the feet, so a hit under 60 means
                        // floor at most 10 below the feet, and the contact must be within 30
                        // horizontally. At rest, gravity is switched off so the body does not
                        // slide down slopes. When moving, gravProgressif is set instead. The early
                        // return skips the gravity reset below.
                        if (distanceDown < 60 && distanceDown != 0 && dist < 30)
                        {
                            if (perso.baseVelocity.X == 0 && perso.baseVelocity.Z == 0)
                            {
                                perso.gravity = 0;
                            }
                            else
                            {
                                perso.gravProgressif = true;
                            }
                            return;
                        }
                }
            }

            // No supporting contact was found this pass, so the normal fall gravity comes back.
            if (perso.gravity != -6000)
            {
                perso.gravity = -6000;
            }
        }


        public void CharSphereCollision(SceneObjet3D colObjet)
        {
        }

        /// <summary>
        /// Turning to its own angle with a duration of 0 cancels any timed turn. Forward and
        /// vertical motion are then zeroed.
        /// </summary>
        public void InterruptAction()
        {
            RotateYto(rotationY, 0);
            velocityForward.Z = 0;
            VelocityYto(0, 0);
        }

        /// <summary>
        /// Freezes and hides the hero. DeadEnd runs after 50, and 1000 after that the first map is
        /// reloaded at xgame.EntryPoint.
        /// </summary>
        public void Dead()
        {
            NoVelocity();
            collisionON = false;
            gravity = 0;
            visible = false;
            Schedule(50, DeadEnd);
        }

        public void DeadEnd()
        {
            disable = true;
            visible = false;
            d6.Schedule(1000, delegate { DeadReload(scenegraph); });
        }

        /// <summary>
        /// Reloads the first map of the scene's MapSet.
        /// </summary>
        public static void DeadReload(SceneGraph scene)
        {
            xgame.ChangeMap(scene, scene.MapSet[0].GetThis(), xgame.EntryPoint);
        }

        public void ContextualButton(bool val)
        {
            // Only presses trigger the stored call. Releases and an empty call do nothing.
            if (!val) return;
            if (contextualCall != null) contextualCall.voidCallback();
        }

        public void ContextualCallReset()
        {
            if (constantContextualCall == null)
            {
                 contextualCall = null;
            }
            else
            {
                contextualCall = constantContextualCall;
            }
        }

        public void Jump(bool val)
        {
            if (val)
            {
                // Allowed only on the ground, outside a jump and after the jump pickup. A crawling
                // hero stands up first, because Crawl(true) toggles crawling off.
                if (auSol && !isJumping && JumpPickup)
                {
                    if (isCrawling)
                    {
                        Crawl(true);
                    }
                    JumpSon.Play();
                    jumpEndY = positionY + 250;
                    // The body rises at 600 until UpdateJump sees positionY pass take-off height +
                    // 250, then gravity takes over.
                    velocity.Y = 600;
                    isJumping = true;
                    auSol = false;
                }
            }
        }

        public void UpdateJump()
        {
            // Airborne branch. The jump animation starts once, and auSol stays false until the
            // falling phase finds floor.
            if (!auSol || isJumping)
            {
                if (GetCurrentAnimationID() != jump.ID)
                {
                    PlayAnimation(jump, true, 250, 5);
                }
                auSol = false;
                //tester le sol avec un ray en dessous de nous
                Ray TestRay = new Ray();
                TestRay.Position = position;
                TestRay.Position.Y += 50;
                TestRay.Direction = Vector3.Down;
                distanceDown = CheckRayDistance(ref TestRay);
                // A hit under 51 from 50 above means the feet are at most about 1 unit above the
                // floor. The !isJumping test keeps the hero from landing instantly during the
                // rise.
                if (distanceDown != 0 && distanceDown < 51 && !isJumping) //on augmentera au besoin
                {
                    auSol = true;
                    if (GetCurrentAnimationID() != idle.ID)
                    {
                        PlayAnimation(idle,true,0, 1.01f);
                    }
                    Step1.Play();
                    // The first landing after spawning hands control to the player.
                    if (!begin)
                    {
                        noControl = false;
                        begin = true;
                    }
                }
            }
            if (isJumping && positionY > jumpEndY) //Fin du saut
            {
                velocity.Y = 0;
                isJumping = false;
            } 
        }

        public void Crawl(bool val)
        {
            // Each valid press toggles crouching, but only on the ground and after the crawl
            // pickup.
            if (val && auSol && CrawlPickup)
            {
                if (!isCrawling)
                {
                    isCrawling = true;
                    // Crouching halves the collision radius and offset. Standing restores the
                    // remembered values rather than doubling them, so repeated toggles do not
                    // drift.
                    worldSphere.Radius = worldSphereRadius / 2;
                    worldSphereOffSet /= 2;

                    Step1.Play();
                }
                else
                {
                    isCrawling = false;
                    worldSphere.Radius = worldSphereRadiusMemory;
                    worldSphereOffSet = worldSphereOffsetMemory;
                    Step1.Play();
                }
            }
        }

        public void Invis(bool val)
        {
            // Works only after the pickup and when neither invisibility nor its reload is active.
            if (val && !isInvis && !reloadInvis && InvisPickup)
            {
                reloadInvis = true;
                isInvis = true;
                InviSon.Play();
                Transparent = true;
                alphaAdd = -0.8f;

                // Both delays count from activation, so the hero is translucent (alphaAdd -0.8)
                // for 3000 and can use the power again 7000 after it wears off.
                Schedule(3000, delegate()
                {
                    isInvis = false;
                    alphaAdd = 0;
                    Transparent = false;
                });
                Schedule(10000, delegate()
                {
                    InviReload.Play();
                    reloadInvis = false;
                });
            }
        }

        /// <summary>
        /// Unlocks jumping and shows a fullscreen help image chosen by input type, hidden after
        /// 10000.
        /// </summary>
        public void GetJump()
        {
            JumpPickup = true;
            grab.Play();

            SceneObjet2D message = new SceneObjet2D();
            message.fullscreen = true;
            message.layerDepth = 0.5f;
            if (xgame.KeyboardPlayer)
            {
                message.image = "UIs/jumpKB";
            }
            else
            {
                message.image = "UIs/jump";
            }
            Schedule(10000, delegate()
            {
                message.visible = false;
            }); 
        }

        /// <summary>
        /// Same pattern as GetJump, for crouching.
        /// </summary>
        public void GetCrawl()
        {
            CrawlPickup = true;
            grab.Play();

            SceneObjet2D message = new SceneObjet2D();
            message.fullscreen = true;
            message.layerDepth = 0.5f;
            if (xgame.KeyboardPlayer)
            {
                message.image = "UIs/crouchKB";
            }
            else
            {
                message.image = "UIs/crouch";
            }
            Schedule(10000, delegate()
            {
                message.visible = false;
            });
        }

        /// <summary>
        /// Same pattern as GetJump, for invisibility.
        /// </summary>
        public void GetInvis()
        {
            InvisPickup = true;
            grab.Play();

            SceneObjet2D message = new SceneObjet2D();
            message.fullscreen = true;
            message.layerDepth = 0.5f;
            if (xgame.KeyboardPlayer)
            {
                message.image = "UIs/invisKB";
            }
            else
            {
                message.image = "UIs/invis";
            }
            Schedule(10000, delegate()
            {
                message.visible = false;
            });
        }

        /// <summary>
        /// Safe zone pickup: every NPC turns back.
        /// </summary>
        public void GetSafe()
        {
            grabSafe.Play();
            ResetAggro();
        }

        /// <summary>
        /// GetSafe and Fall both call this to turn back every NPC in xgame.IAlist.
        /// </summary>
        public void ResetAggro()
        {
            foreach (NPC IA in xgame.IAlist)
            {
                IA.FaceBack();
            }
        }

        public void GetDocs()
        {
            // The documents also make safezone4 visible and solid, and the help image is the same
            // for both input types.
            DocsPickup = true;
            xgame.safezone4.visible = true;
            xgame.safezone4.collisionON = true;
            grab.Play();

            SceneObjet2D message = new SceneObjet2D();
            message.fullscreen = true;
            message.layerDepth = 0.5f;
            message.image = "UIs/documents";
            Schedule(10000, delegate()
            {
                message.visible = false;
            });
        }
        //Gestion hélicoptère
        public void Fall()
        {
            // Starts the ending. Control is removed and the hero drifts forward at 700 under weak
            // gravity of -100. The camera is leveled and swung, and the plane is launched straight
            // at the hero. Its collision calls FallStack on contact, and the plane sound follows
            // 400 later.
            ResetAggro();
            xgame.camera.RotateXto(xgame.camera.rotationX, System.TimeSpan.FromMilliseconds(0));
            xgame.SetNoControle();
            noControl = true;
            velocityForward.Z = 700;
            gravity = -100;
            isFalling = true;
            xgame.camera.velocityAngular.X = 0;
            xgame.camera.velocityAngular.Y = 0;
            // Any running pitch animation and angular velocity are cancelled first, so the
            // 400-long pitch to -10 starts cleanly.
            xgame.camera.RotateXto(-10, System.TimeSpan.FromMilliseconds(400));
            xgame.camera.RotateYto(xgame.camera.rotationY, TimeSpan.Zero);
            PlayAnimation(jump,true,250,5);
            xgame.avion.velocityForward.Z = 10000;
            xgame.avion.rotation = xgame.avion.GetAngleTo(position);
            // Contact between the plane's collision and the hero triggers FallStack.
            xgame.avionCollision.onContact = xgame.heros.FallStack;
            xgame.avionCollision.activateAction = true;
            xgame.camera.RotateYsmooth(-90, 0.7f, 2);
            FallSon.Play();

            Schedule(400, delegate()
            {
                avionSon.Play();
            });
        }

        /// <summary>
        /// While falling, the plane is re-aimed at the hero's current position on every update.
        /// </summary>
        public void FallUpdate()
        {
            if (isFalling)
            {
                xgame.avion.rotation = xgame.avion.GetAngleTo(position);
            }
        }

        /// <summary>
        /// Runs on plane contact. It mounts the hero on the plane, levels the plane at yaw -90,
        /// swings the camera and ends the level with success after 2400.
        /// </summary>
        public void FallStack(ColSphere avionSphere, ColSphere heroSphere)
        {
            if (heroSphere.parent is Heros)
            {
                // Disabled first so that further contacts do not mount the hero again.
                xgame.avionCollision.activateAction = false;
                Mount(xgame.avion, Vector3.Zero, Vector3.Zero);
                PlayAnimation(crawl_idle, true, 100, 1.01f);
                isFalling = false;
                xgame.avion.rotationX = 0;
                xgame.avion.rotationZ = 0;
                xgame.avion.rotationY = -90;
                xgame.camera.RotateYsmooth(90, 0.7f, 2);
                avionGoSon.Play();
                d6.Schedule(2400, delegate { xgame.EndSuccess(scenegraph); });
            }
        }


        //verrouillage de la caméra pour éviter le retournement
        public void CentrerCamera(float val)
        {
                // Turns the camera to face the hero's back (hero yaw + 180) over 1200 when val
                // exceeds 0.3 and the previous pad state's left trigger was below 0.3.
                if (val > 0.3)
                {
                    if (d6.padOldStateP1.Triggers.Left < 0.3)
                    {
                        xgame.camera.RotateYto(xgame.heros.rotationY + 180, 1200);
                    }
                }           
        }

        //clavier
        public void CentrerCamera(bool val)
        {
            if (val)
            {
                xgame.camera.RotateYto(xgame.heros.rotationY + 180, 1200);
            }
        }

        /// <summary>
        /// Held state of the four arrow keys, written by the presse handlers and read by
        /// AnalogMove.
        /// </summary>
        bool haut, bas, gauche, droite;

        public void presseHaut(bool val) { haut = val; }
        public void presseBas(bool val) { bas = val; }
        public void presseGauche(bool val) { gauche = val; }
        public void presseDroite(bool val) { droite = val; }

        /// <summary>
        /// Turns the stick (or arrows) into a camera-relative heading and forward speed, picks the
        /// idle, run or crawl animation and rolls the body into turns. Arrow keys override the
        /// matching axis with full deflection.
        /// </summary>
        public void AnalogMove(Vector2 stick)
        {
            if (xgame.KeyboardPlayer) //clavier
            {
                if (bas) stick.Y = -1;
                if (haut) stick.Y = 1;
                if (gauche) stick.X = -1;
                if (droite) stick.X = 1;
            }
            // X is negated so that Atan2(X, Y) gives 0 for stick up and -90 for stick right. For
            // example, X=1 becomes -1, and Atan2(-1, 0) is -90°.
            stick.X = -stick.X;
            float angle = 180;
            stickAngle = MathHelper.ToDegrees((float)Math.Atan2(stick.X, stick.Y));
            // The heading is offset by camera yaw + 180, so the stick direction is relative to the
            // camera.
            angle = xgame.camera.rotationY + 180;
            if (stick != Vector2.Zero)
            {
                lastAngle = stickAngle + angle;
            }
            else
            {
                lastAngle = rotationY;
            }
            // lastAngle keeps updating under noControl, but movement and animation are skipped.
            if (noControl) return;

            float stickStrength = Vector2.Distance(stick, Vector2.Zero);
            // Dead zone of 0.3. Below it the speed decays by 10 per unit of updateTime, and
            // forward velocity of 900 * vitesse lets the hero coast to a stop.
            if (stickStrength < 0.3)
            {
                if (vitesse > 0)
                {
                    vitesse -= 10 * d6.updateTime;
                }
                else
                {
                    vitesse = 0;
                }
                if (GetCurrentAnimationID() != idle.ID && auSol && !isCrawling)
                {
                    PlayAnimation(idle, true, 100, 1.01f);
                }
                else if (isCrawling && GetCurrentAnimationID() != crawl_idle.ID)
                {
                    PlayAnimation(crawl_idle, true, 100, 1.01f);
                }
                // Roll eases back toward 0, losing 40% per update.
                rotationZ = MathHelper.Lerp(0, rotationZ, 0.6f);
                oldZangle = rotationZ;
                velocityForward.Z = 900 * vitesse; //helicoptere
            }
            else
            {
                // Speed rises by 2.1 per unit of updateTime up to 1. For example, going from the
                // 0.4 floor to 1 takes about 0.29 of those units.
                vitesse += 2.1f * d6.updateTime;
                if (vitesse > 1)
                {
                    vitesse = 1;
                }
                if (auSol && !isCrawling)
                {
                    if (GetCurrentAnimationID() != marche.ID)
                    {
                        // Animation speed follows vitesse: 2 * vitesse for running and 4 * vitesse
                        // for crawling.
                        PlayAnimation(marche, true, 400, 2 * vitesse);
                    }
                    else
                    {
                        animationSpeed = 2 * vitesse;
                    }
                }
                else if (isCrawling)
                {
                    if (GetCurrentAnimationID() != crawl.ID)
                    {
                        PlayAnimation(crawl, true, 400, 4 * vitesse);
                    }
                    else
                    {
                        animationSpeed = 4 * vitesse;
                    }
                }
                float zAngle;
                if (stick != Vector2.Zero)
                {
                    // The yaw change since the last moving update becomes a direction vector. Its
                    // X part, scaled by 100 * vitesse, is the roll target, and the roll moves 5%
                    // toward it each update.
                    zAngle = d6.RotationToDirection(new Vector3(0, rotationY - oldZangle, 0), Vector3.Forward).X;
                }
                else
                {
                    zAngle = 0;
                }
                zAngle *= 100 * vitesse;
                rotationZ = MathHelper.Lerp(zAngle, rotationZ, 0.95f);
                oldZangle = rotationY;

                // Crawling moves at 400 * vitesse and running at 700 * vitesse.
                if (!isCrawling)
                {
                    velocityForward.Z = 700 * vitesse; //helicoptere
                }
                else
                {
                    velocityForward.Z = 400 * vitesse; //helicoptere
                }
                // This floor is applied after the velocity is set. It keeps the turn divisor at
                // least 0.4, so RotateYto takes 500 at full speed and at most 1250.
                if (vitesse < 0.4f)
                {
                    vitesse = 0.4f;
                }

                RotateYto(stickAngle + angle, 500 / vitesse); //helicoptere
            }
        }

        public void AnalogCamera()
        {
        }

        /// <summary>
        /// Keeps camera pitch within -70 to 20 and stops pitch spin at either limit.
        /// </summary>
        public void FixCamera()
        {
            if (xgame.camera.rotationX > 20)
            {
                xgame.camera.velocityAngular.X = 0;
                xgame.camera.rotationX = 20;
            }
            else if (xgame.camera.rotationX < -70)
            {
                xgame.camera.velocityAngular.X = 0;
                xgame.camera.rotationX = -70;
            }
        }

        public void UpdateMouseLook()
        {
            // Mouse movement turns the camera at a quarter unit per unit of movement, with the
            // same pitch limits applied straight away.
            if (xgame.KeyboardPlayer && !gameControlCamera)
            {
                xgame.camera.rotationX -= d6.mouseMove.Y / 4;
                xgame.camera.rotationY -= d6.mouseMove.X / 4;

                if (xgame.camera.rotationX >= 20)
                {
                    xgame.camera.velocityAngular.X = 0;
                    xgame.camera.rotationX = 20;
                }
                else if (xgame.camera.rotationX <= -70)
                {
                    xgame.camera.velocityAngular.X = 0;
                    xgame.camera.rotationX = -70;
                }
            }
        }

        public void pressestickY(float val)
        {
        }

        public void pressestickX(float val)
        {
        }

        public void pressestickdroitX(float val)
        {
            // Camera yaw speed is 200 at full deflection.
            xgame.camera.velocityAngular.Y = val * 200;
        }

        public void pressestickdroitY(float val)
        {
            // Cancels any timed pitch animation, then clamps at the limits or sets pitch speed to
            // 200 per full deflection.
            xgame.camera.RotateXto(xgame.camera.rotationX, TimeSpan.Zero);
            if (xgame.camera.rotationX >= 20)
            {
                xgame.camera.velocityAngular.X = 0;
                xgame.camera.rotationX = 20;
            }
            else if (xgame.camera.rotationX <= -70)
            {
                xgame.camera.velocityAngular.X = 0;
                xgame.camera.rotationX = -70;
            }
            else
            {
                xgame.camera.velocityAngular.X = val * 200;
            }
        }



        public void SetPause(bool val)
        {
            // Acts on presses only and toggles pause. Pausing saves the pad state and installs the
            // pause bindings. Resuming writes the saved state back as the previous pad state, so
            // old and new pad states are compared against the state from when pause began. It then
            // restores the hero bindings.
            if (!val) return;
            if (!scenegraph.pause)
            {
                pausePadState = d6.padStateP1;
                SetPauseControles();
                scenegraph.pause = true;
                d6.pauseBloom = true;
            }
            else
            {
                d6.padOldStateP1 = pausePadState;
                GC.Collect();
                scenegraph.pause = false; 
                d6.pauseBloom = false;
                SetHeroControle();
            }
        }

        public void QuitGame(bool val)
        {
            if (!val) return;
            // Reached from the pause bindings while the scene is paused, so this toggles pause off
            // and restores the bindings before returning to the menu.
            SetPause(true);
            xgame.ReturnToMainMenu(scenegraph);
        }

        public override void OnDelete()
        {
            // Drops the camera target and clears the control bindings.
            cameraPoint = null;
            xgame.SetNoControle();
        }
    }
}
