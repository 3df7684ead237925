/*
 * Drives a wandering crowd character. Init picks a body model and its idle, walk and stabbed
 * animations, sets collision groups and gravity, and registers the instance in ldgame.moblist.
 * Each OnUpdate measures the distance to the hero to toggle visibility, moves the audio emitter,
 * then runs IAupdate. In the Idle state IAupdate arms a one-shot schedule of random length. When
 * it fires, timerfinish sets timerdone and re-enters IAupdate, which clears the timer and picks
 * one of nine moves, so a later update arms a fresh timer; collisionInterieur is the
 * world-collision callback that switches gravity on floors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Griffon;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace LDgame
{
    public class NPC : SceneObjet3D
    {
        /// <summary>
        /// Straight-line distance between this center and the hero's center, refreshed in OnUpdate
        /// and compared with the hero's distanceSendMax to hide far characters.
        /// </summary>
        public float distanceFromHero;

        /// <summary>
        /// Read by Init to force the female body and the flower animation instead of a random body.
        /// </summary>
        public bool isRed;
        public bool isDead;
        public float goRotation;

        /// <summary>
        /// Lifts the reference point 200 units above position; center uses it for distance and
        /// sound, e.g. position (10,0,5) gives center (10,200,5).
        /// </summary>
        Vector3 centerOffset = new Vector3(0, 200, 0);
        public Vector3 center { get { return position + centerOffset; } }

        Animation idle;
        Animation marche;
        public Animation flower;
        public Animation stabbed;

        /// <summary>
        /// Current behaviour state; IAupdate only has logic for Idle.
        /// </summary>
        IAstatut statut = IAstatut.Idle;
        ScheduleObjet scheduleIA;
        CallbackContainer timercallback = new CallbackContainer();
        /// <summary>
        /// State that armed the pending timer; timeron compares it with statut to arm at most one
        /// timer per state, and timeroff resets it to none so the next timeron arms again.
        /// </summary>
        IAstatut timerstatut;
        /// <summary>
        /// Set by timerfinish and cleared by timeron and timeroff.
        /// </summary>
        bool timerdone;

        /// <summary>
        /// The scene is stored before Init because Init reads scenegraph for content and for every
        /// Animation it builds.
        /// </summary>
        public NPC(SceneGraph scene)
        {
            scenegraph = scene;
            Init();
        }

        public virtual void Init()
        {
            //Content
            ContentCustom = scenegraph.ChapterContent;

            //Base
            type = "mob";

            //Animations
            if (isRed)
            {
                modele = "Models/Body_female";
                idle = new Animation("Models/Body_pose_female", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                marche = new Animation("Models/Body_marche_female", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                flower = new Animation("Models/Body_flower_female", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                stabbed = new Animation("Models/Body_stabbed", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
            }
            else
            {
                // A random draw chooses the body: 0 gives the female model with its pose and walk
                // clips, any other value the default body; both share the stabbed clip and the
                // bind pose.
                int sexe = d6.random.Next(0, 2);
                if (sexe == 0)
                {
                    modele = "Models/Body_female";
                    idle = new Animation("Models/Body_pose_female", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                    marche = new Animation("Models/Body_marche_female", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                    stabbed = new Animation("Models/Body_stabbed", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                }
                else
                {
                    modele = "Models/Body";
                    idle = new Animation("Models/Body_pose", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                    marche = new Animation("Models/Body_walk", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                    stabbed = new Animation("Models/Body_stabbed", "Models/Body_bindpose", scenegraph, ldgame.ContentStatic);
                }
            }

            //Setup animation de depart AVANT Init3D
            InitAnimation(idle);

            //Setup 3D model
            shadowEmit = true;
            shaderTechnique = "Technique1Simple";

            //Setup Collision AVANT Init 3D
            memberGroup = 1;
            // The character sits in group 1 and collides with groups 0 to 3, but its default hit
            // list leaves out group 1, its own group.
            memberHitGroup = 1;
            collisionGroups = new List<int>() { 0, 1, 2, 3 };
            hitGroupsDefault = new List<int>() { 0, 2, 3 };
            LoadCollisionModel("Models/Body_collision");

            //Init variables pour behavior
            onWorldCollisionCallback = new voidModObjet3DListIntersect(collisionInterieur);
            gravity = -6000;
            charWeight = 50;

            //Sound setup
            SoundSetup();

            //Timer init
            timercallback.setCallback(timerfinish);
            timercallback.scene = scenegraph;

            // Gives each new character its own random starting heading.
            rotationY = d6.random.Next(0, 180);

            // The guarded add keeps the list free of duplicates if Init runs again on the same
            // instance; ldgame.MapLoad and EndMap clear the list between maps.
            if (!ldgame.moblist.Contains(this))
            {
                ldgame.moblist.Add(this);
            }
        }

        private void SoundSetup()
        {
            audioEmitter = new AudioEmitter();
            customAudioPosition = true;
        }

        public override void OnUpdate()
        {
            distanceFromHero = Vector3.Distance(this.center, ldgame.heros.center);
            // Characters beyond the hero's distanceSendMax are hidden, but IAupdate below still
            // runs for them.
            if (distanceFromHero > ldgame.heros.distanceSendMax)
            {
                visible=false;
            }
            else
            {
                visible = true;
            }
            // The emitter position is center scaled down by 100, e.g. center (300,200,0) becomes
            // (3,2,0).
            audioEmitter.Position= center/100;

            IAupdate();
        }

        /// <summary>
        /// World-collision callback that acts on the colliding object perso. A contact whose normal
        /// has a dot product above 0.2 with up (under about 78 degrees from vertical for a unit
        /// normal) counts as floor. A perso with no horizontal base velocity then gets zero gravity
        /// so it rests, a moving one gets gravProgressif, and the loop stops at that first floor
        /// contact. With no floor contact, gravity goes back to -6000.
        /// </summary>
        public void collisionInterieur(SceneObjet3D perso, List<OCTreeIntersection> sphereColliders)
        {
            for (int i = 0; i < sphereColliders.Count; i++)
            {
                if (Vector3.Dot(sphereColliders[i].IntersectionNormal, Vector3.Up) > 0.2f)
                {
                    if (perso.baseVelocity.X == 0 && perso.baseVelocity.Z == 0)
                    {
                        perso.gravity = 0;
                        return;
                    }
                    else
                    {
                        perso.gravProgressif = true;
                        return;
                    }
                }
            }
            if (perso.gravity != -6000)
            {
                perso.gravity = -6000;
            }
        }

        /// <summary>
        /// Only Idle acts. Each call offers timeron a fresh random length between 800 and 3000, but
        /// timeron ignores it while a timer is armed for Idle, so the length is fixed when armed.
        /// Once timerdone is set, timeroff clears the timer and an action from 0 to 8 is drawn: 0
        /// stops and plays idle, 1 to 8 walk at speed 120 toward headings 0, 45, 90, 135, -90, 180,
        /// -45 and -135.
        /// </summary>
        public virtual void IAupdate()
        {
            if (statut == IAstatut.Idle)
            {
                CollisionSimple = false;

                int vitesse = 120;
                timeron(d6.random.Next(800, 3000));

                if (timerdone)
                {
                    timeroff();
                    int action = d6.random.Next(0, 9);

                    if (action == 0)
                    {
                        velocityForward.Z= 0;
                        // The clip is restarted only when a different one is playing, so repeating
                        // the same choice does not reset the animation.
                        if(GetCurrentAnimationID()!=idle.ID)
                        {
                            PlayAnimation(idle, true, 150, 1.1f);
                        }
                    }
                    else if (action == 1)
                    {
                        RotateYto(0, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                    else if (action == 2)
                    {
                        RotateYto(45, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                    else if (action == 3)
                    {
                        RotateYto(90, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                    else if (action == 4)
                    {
                        RotateYto(135, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                    else if (action == 5)
                    {
                        RotateYto(-90, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                    else if (action == 6)
                    {
                        RotateYto(180, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                    else if (action == 7)
                    {
                        RotateYto(-45, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                    else if (action == 8)
                    {
                        RotateYto(-135, 200);
                        velocityForward.Z = vitesse;
                        if (GetCurrentAnimationID() != marche.ID)
                        {
                            PlayAnimation(marche, true, 150, 1.1f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arms a single scheduled callback for the current state. If this state already armed one,
        /// it returns untouched; otherwise any previous schedule is stopped, timerdone is cleared
        /// and timercallback is scheduled after temps.
        /// </summary>
        public void timeron(int temps)
        {
            if (statut == timerstatut)
            {
                return;
            }

            if (scheduleIA != null)
            {
                scheduleIA.StopSched();
            }
            timerdone = false;
            timerstatut = statut;
            scheduleIA = Schedule(temps, timercallback);
        }
        /// <summary>
        /// Stops and forgets any pending schedule and sets timerstatut to none, which lets the next
        /// timeron call arm a new timer even in the same state.
        /// </summary>
        public void timeroff()
        {
            if (scheduleIA != null)
            {
                scheduleIA.StopSched();
            }
            timerdone = false;
            scheduleIA = null;
            timerstatut = IAstatut.none;
        }
        /// <summary>
        /// Runs when the schedule fires: marks it done, drops the completed handle and calls
        /// IAupdate at once so the action is chosen without waiting for OnUpdate; inside that call
        /// timeron returns early because timerstatut still equals statut.
        /// </summary>
        public void timerfinish()
        {
            timerdone = true;
            scheduleIA = null;
            IAupdate();
        }

        /// <summary>
        /// Changing state also cancels the pending timer, so the new state arms its own.
        /// </summary>
        public void SetStatut(IAstatut newstatut)
        {
            statut = newstatut;
            timeroff();
        }

        /// <summary>
        /// Releases the animation and callback references and stops any pending schedule.
        /// </summary>
        public override void OnDelete()
        {
            idle = null;
            marche = null;
            marche = null;
            timercallback = null;

            timeroff();
        }
    }
}
