/*
 * A hostile character that guards by idling, waiting or patrolling a waypoint path, and detects
 * the hero by hearing or by line of sight. When it keeps the hero in sight through a short Look
 * state, it detaches its face model and sends it homing onto the hero's head; a hit ends the game
 * in failure. The constructor's npcInit loads the model, animations, sounds and the mounted face,
 * then registers the NPC in xgame.IAlist. OnMapLoaded snaps it to a path and to the ground,
 * OnUpdate steers the flying face and advances patrol points each frame, and IAupdate runs the
 * state machine. Status timers go through timeron, the scheduled timerfinish callback and
 * timeroff, which SetStatut calls on every status change.
 */
using System;
using Griffon;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GriffonPipelineObjects;

namespace LD26
{
	public class NPC : SceneObjet3D
	{
		/// <summary>
		/// Set to the ground-snapped position by OnMapLoaded and Apparition.
		/// </summary>
		public Vector3 StartPoint;
		public bool isDead = false;
		/// <summary>
		/// Scheduled by Dead so that DeadEnd hides the NPC 50 units of schedule time later.
		/// </summary>
		public CallbackContainer deadCallback;
		
		// -- Base caract. --
		public Vector3 center { get { return position + centerOffset; } }
		/// <summary>
		/// Lifts center 100 above position; center places the audio emitter and is the point
		/// measured against patrol waypoints.
		/// </summary>
		public Vector3 centerOffset = new Vector3(0,100,0);
		
		// -- MOUVEMENT --
		public bool randomMoveON = false;
		/// <summary>
		/// Holds the pending random move; it is non-null only while one is scheduled, so
		/// randomMoveUpdate never stacks them.
		/// </summary>
		public ScheduleObjet randomMoveShed;
		public CallbackContainer randomMoveCallback;
		
		// -- Estimation Hero --
		public float distanceFromHero = 800000;
		public float distanceFromTarget = 800000;
		
		// -- animations --
		public Animation idle;
		Animation marche;
		Animation stance;
		
		// -- Points essentiels --
		public int centerSpineIndex;

		// -- IA --
		public int alertDistance = 2000;
		
		public IAstatut statut = IAstatut.Idle;
		/// <summary>
		/// The status to return to after Look, Attente or Alerte ends; SetPoursuite also stores its
		/// target status here.
		/// </summary>
		public IAstatut memStatut = IAstatut.Idle;
		public IAstatut oldStatut = IAstatut.Idle;
		public IAstatut nextStatut = IAstatut.Idle;
		public IAstatut recupStatut = IAstatut.Poursuite;
		public int poursuiteDistance;
		
		// -- IA VISION --
		public int vueDistanceMin = 500;
		public int vueAngleMin = 80;
		
		public int vueDistanceMed = 700;
		public int vueAngleMed = 50;
		
		public int vueDistanceMax = 1200;
		public int vueAngleMax = 10;
		
		/// <summary>
		/// Extra vertical tolerance added to both characters' sphere radii before vision is tested.
		/// </summary>
		public int vueHauteur = 200;
		
 		// -- BEHAVIORS --
		public bool pathEnable = false;
		public Path pathMain;
		public Path pathCurrent;
		/// <summary>
		/// One-based index of the current waypoint; nextPoint is always waypointList[pointNumber -
		/// 1].
		/// </summary>
		public int pointNumber;
		public Waypoint nextPoint;
		public bool pathLoop = true;
		/// <summary>
		/// True walks the path in increasing waypoint order, false in decreasing order.
		/// </summary>
		public bool pathCroissant = true;
		
		// -- Timer -> Prochain Statut --
		public ScheduleObjet scheduleIA;
		/// <summary>
		/// The status for which the running timer was armed; timeron refuses to re-arm while statut
		/// still equals it.
		/// </summary>
		public IAstatut timerstatut;
		public bool timerdone = false;
		public CallbackContainer timercallback;
		
		// Stickman Poursuite/Homing
		public SceneObjet3D objetCibleY = null;
		
		float baseVolume = 0.2f;
		
		// Chauvesouris
		SceneObjet3D Face;
		ColSphere FaceColsphere;
		
		/// <summary>
		/// True while the face is detached and flying toward the hero.
		/// </summary>
		bool FaceOff = false;
		
		SoundFX faceLaunch;
		SoundFX faceLand;
		SoundFX faceFly;
		/// <summary>
		/// The looping fly sound's instance, kept so it can be stopped when the face lands or
		/// returns.
		/// </summary>
		SoundEffectInstance faceFlyInstance;
		
		//------------------------------------
		//---------- INITIALISATION ----------
		//------------------------------------
		
		public NPC(SceneGraph scene)
		{
			scenegraph = scene;
			
			npcInit();
		}
		
		public void npcInit()
		{
			pathLoop = true;
			
			// Modele
			modele = "Models/NPC";
			// Render and collision setup must come before GetBoneIndex and the face mount, which
			// read the skeleton.
			shadowEmit = true;
   			shadowReceive = true;
			LoadCollisionModel("Models/Body_collision");
			
			// Same value collisionInterieur restores whenever no ground contact is found.
			gravity = -6000;
			charWeight = 0;

			// Points essentiels sur le squelette
			centerSpineIndex = GetBoneIndex("Spine1");
			
			//Teinte du shader
			foreach(ModelMesh mesh in meshRenderList)
				if(shaderMode == ShaderMode.Static)
				for(int i=0; i < mesh.Effects.Count; ++i)
			    {
			        Effect meshEffect = mesh.Effects[i];
			        meshEffect.Parameters["FinalTeint"].SetValue(new Vector3(2.0f,0.4f,0.3f));
			    }

			// Collision groups
			memberGroup = 1;
			memberHitGroup = 1;
			// The NPC belongs to group 1 and collides with groups 0 to 2, while by default it hits
			// only 0 and 2.
			collisionGroups = new System.Collections.Generic.List<int>() {0, 1, 2};
			hitGroupsDefault = new System.Collections.Generic.List<int>() {0, 2};
			
			// Callbacks
			randomMoveCallback = new CallbackContainer(scenegraph, randomMoveGo);
			
			// Sub settings
			AnimationSettings();
			SpriteSettings();
			ParticleSettings();
			SoundSetup();
			
			FaceSettings();
			// Called on world contacts to keep the NPC stable on the ground.
			onWorldCollisionCallback = collisionInterieur;
			
			deadCallback = new CallbackContainer(scenegraph, DeadEnd);
			timercallback = new CallbackContainer(scenegraph, timerfinish);
			
			// The Contains check keeps the NPC registered only once; Repop repeats it and Dead and
			// OnDelete remove it.
			if(!xgame.IAlist.Contains(this))
				xgame.IAlist.Add(this);
		}
		
		protected void AnimationSettings()
		{
			idle = new Animation("Models/NPC_idle","Models/NPC_bindpose", scenegraph, xgame.ContentStatic);
			stance = new Animation("Models/NPC_alert","Models/NPC_bindpose", scenegraph, xgame.ContentStatic);
			marche = new Animation("Models/NPC_marche","Models/NPC_bindpose", scenegraph, xgame.ContentStatic);
			// Idle is the starting pose; the alert and walk clips are started later by IAupdate
			// and randomMoveGo.
			InitAnimation(idle);
		}
		
		private void SoundSetup()
		{
			audioEmitter = new AudioEmitter();
			// Emitter position is driven manually in OnUpdate instead of by the base class.
			customAudioPosition = true;
			
			faceLaunch = SoundFX.CreateSound("Sons/FaceLaunch", scenegraph, d6.ContentStatic);
			faceLaunch.volume = baseVolume;
			
			faceLand = SoundFX.CreateSound("Sons/FaceON7_", scenegraph, d6.ContentStatic);
			faceLand.volume = baseVolume;
			
			faceFly = SoundFX.CreateSound("Sons/VolFace", scenegraph, d6.ContentStatic);
			faceFly.volume = baseVolume;
			// Loops until FaceBack or FaceCollision stops the returned instance.
			faceFly.loop = true;
		}
		
		private void ParticleSettings()
		{
		}
		
		private void SpriteSettings()
		{	
		}
		
		private void FaceSettings()
		{
			// The face is its own scene object in collision group 2, so its sphere can detect
			// contact separately from the body.
			Face = new SceneObjet3D {
				nom = "face",
				scenegraph = scenegraph, 
				hitGroupsDefault = new System.Collections.Generic.List<int>() {2},
			    collisionGroups = new System.Collections.Generic.List<int>() {2},
     			modele = "Models/face",
				shadowEmit = true,
				audioEmitter = new AudioEmitter()
			};
			
			// Mounted on the Head bone so it follows the skeleton until FaceLaunch unmounts it.
			Face.Mount(this,GetBoneIndex("Head"));
			Face.visible = true;
		
			FaceColsphere = Face.GetColSphere("collision1");
			// FaceLaunch and FaceBack toggle activateAction on this sphere; high-speed mode suits
			// the accelerating flight.
			FaceColsphere.onContact = FaceCollision;
			FaceColsphere.HighSpeedMode = true;
		}
		
		//--------------------------------
		//---------- FONCTIONS : ---------
		//--------------------------------
		
		public override void OnMapLoaded()
		{
			if(pathEnable)
			{
				// dist < 0 marks "nothing found yet", so the first waypoint always wins and later
				// ones replace it only when closer.
				float dist = -1;
				Waypoint nearestPoint = new Waypoint();

				foreach(Path path in xgame.pathDict.Values)
				{
					foreach(Waypoint point in path.waypointList)
					{
						if(dist < 0 || Vector3.Distance(position, point.position) < dist)
						{
							pathCurrent = path;
							pathMain = path;
							nearestPoint = point;
							dist = Vector3.Distance(position, point.position);
						}
					}
				}
				
				// The NPC jumps to the nearest waypoint; GotoNextPoint then targets the waypoint
				// after it in the current direction.
				position = nearestPoint.position;
				pointNumber = nearestPoint.pointNum;
				
				GotoNextPoint();
				SetStatut(IAstatut.Patrol);
			}
			
			StartPoint = position;
			
			// The ray starts 50 above the NPC so ground just above its feet is still hit. Example:
			// a hit at 80 means the floor is 30 below, so positionY drops by 30.
			Ray ray = new Ray();
    		ray.Position = position;ray.Position.Y += 50;
    		ray.Direction = Vector3.Down;

			float distanceDown = CheckRayDistance(ref ray);
            positionY -= distanceDown - 50;
		}
		
		private void FaceLaunch()
		{
			// Guard so a face already in flight is not relaunched or its sounds replayed.
			if(FaceOff)
				return;
			
			Face.Unmount();
			// The face starts at the NPC's head, aimed at the hero's head with forward speed 100;
			// OnUpdate then re-aims and accelerates it.
			Face.position = this.GetBonePosition(this.GetBoneIndex("Head"));
			Face.velocityForward.Z = 100;
			Face.rotation = Face.GetAngleTo(xgame.heros.GetBonePosition(xgame.heros.GetBoneIndex("Head")));
			FaceColsphere.activateAction = true;
			
			faceLaunch.Play(xgame.camera.audioListener, audioEmitter);
			// The fly sound plays from the face's own emitter, so it moves with the face.
			faceFlyInstance = faceFly.Play(xgame.camera.audioListener, Face.audioEmitter);
			
			FaceOff = true;
		}
		
		public void FaceBack()
		{
			// Does nothing unless the face is out; otherwise it stops the fly sound, disables the
			// sphere's action and remounts the face on the head.
			if(!FaceOff)
				return;
			
			if(faceFlyInstance != null)
				faceFlyInstance.Stop();
			
			faceFlyInstance = null;
			FaceOff = false;
			FaceColsphere.activateAction = false;
			Face.velocityForward.Z = 0;
			Face.Mount(this,GetBoneIndex("Head"));
		}
		
		public void FaceCollision(ColSphere faceSphere, ColSphere cibleSphere)
		{
			// Only contact with the hero counts: it stops the flight sound, plays the landing
			// sound, resets the hero's aggro and ends the game as a failure.
			if(cibleSphere.parent is Heros)
			{
				if(faceFlyInstance != null)
					faceFlyInstance.Stop();
				faceFlyInstance = null;
				
				faceLand.Play();
				
				xgame.heros.ResetAggro();
				xgame.EndFail(scenegraph);
			}
		}
		
		public override void OnUpdate()
		{
			if(FaceOff)
			{
				// Homing: the face is re-aimed at the hero's head each frame and gains 80 speed
				// per unit of update time, so after one full unit it is at 180.
				Face.rotation = Face.GetAngleTo(xgame.heros.GetBonePosition(xgame.heros.GetBoneIndex("Head")));
				Face.velocityForward.Z += 80 * d6.updateTime;
			}
			
			distanceFromHero = Vector3.Distance(position, xgame.heros.position);
			
			// Falling below Y = -1000 counts as leaving the map and kills the NPC.
			if(positionY < -1000)
				OutOfBound();
			
			// World coordinates are divided by 1000 to bring them into the audio emitter's scale.
			audioEmitter.Position = center / 1000f;
			
			if(randomMoveON)
				randomMoveUpdate();
			
			if(objetCibleY != null)
				RotateYto(GetAngleYto(objetCibleY.position),500);
			
			// The arrival radius is 100, measured from center rather than from the feet.
			if(statut == IAstatut.Patrol && Vector3.Distance(center, nextPoint.position) < 100)
				GotoNextPoint();
		}
		
		public override void OnDraw()
		{
		}
		
		/// <summary>
		/// Status state machine. Patrol is tested on its own if, so a switch from Patrol to Look
		/// lets the Look branch below run in the same call.
		/// </summary>
		public virtual void IAupdate()
		{
			// Marche
			if(statut == IAstatut.Patrol)
			{
				// collision 
				CollisionSimple = true;
				
				//---- Anim :
				if(GetCurrentAnimationID() != marche.ID )
	       			PlayAnimation(marche, true, 100, 1.7f);
				
	   			//---- Action :
				RotateYto(GetAngleYto(nextPoint.position), 500);
				velocityForward.Z = 185;
				
				if(VisionCheck() || OuieCheck())
				{
					RotateYto(GetAngleYto(xgame.heros.position),1000);
					// The current status is saved so Look, and later Alerte, can return to it.
					memStatut = statut;
					SetStatut(IAstatut.Look);
				}
			}
			if(statut == IAstatut.Attente)
			{
				// collision 
				CollisionSimple = true;
				
				//---- Anim :
				if(GetCurrentAnimationID() != idle.ID )
	       			PlayAnimation(idle, true);
				
	   			//---- Action :
				RotateYto(rotationY, 0);
				velocityForward.Z = 0;
				
				if(VisionCheck() || OuieCheck())
				{
					RotateYto(GetAngleYto(xgame.heros.position),1000);
					memStatut = statut;
					SetStatut(IAstatut.Look);
					return;
				}
				
				// Arms a 3000 timer only once per entry into Attente; timerdone turns true when
				// timerfinish runs, and the NPC then resumes memStatut.
				timeron(3000);
				if(timerdone)
					SetStatut(memStatut);
				
			}
			else if(statut == IAstatut.Idle)
			{
				// collision 
				CollisionSimple = true;
				
				//---- Anim :
				if(GetCurrentAnimationID() != idle.ID )
	       			PlayAnimation(idle, true);
				
	   			//---- Action :
				
				velocityForward.Z = 0;
				
				if(VisionCheck() || OuieCheck())
				{
					RotateYto(GetAngleYto(xgame.heros.position),1000);
					memStatut = statut;
					SetStatut(IAstatut.Look);
					return;
				}
				
			}
			else if(statut == IAstatut.Look)
			{
				// collision 
				CollisionSimple = true;
				
				//---- Anim :
				if(GetCurrentAnimationID() != stance.ID )
	       			PlayAnimation(stance, true);
				
	   			//---- Action :
				
				velocityForward.Z = 0;
				
				if(VisionCheck() || OuieCheck())
					RotateYto(GetAngleYto(xgame.heros.position),1000);
				
				// After 300 of looking, sight alone decides: seeing the hero launches the face and
				// goes to Alerte, and hearing alone sends the NPC back to memStatut.
				timeron(300);
				if(timerdone)
				{
					if(VisionCheck())
					{
						FaceLaunch();
						SetStatut(IAstatut.Alerte);
					}
					else
					SetStatut(memStatut);
				}
			}
			else if(statut == IAstatut.Alerte)
			{
				// collision 
				CollisionSimple = true;
	   			
				//---- Anim :
				if(GetCurrentAnimationID() != stance.ID )
	       			PlayAnimation(stance, true);
				
	   			//---- Action :
				
				velocityForward.Z = 0;
				RotateYto(GetAngleYto(xgame.heros.position),1000);
				
				// Alerte lasts only while the hero stays visible, then falls back to the status
				// saved before Look.
				if(!VisionCheck())
				{
					SetStatut(memStatut);
				}
			}
		}
		
		/// <summary>
		/// Example with 4 waypoints, ascending, at point 4: looping gives 1; without looping the
		/// direction flips and the recursive call yields 3. A one-waypoint path always resolves to
		/// 1.
		/// </summary>
		protected void GotoNextPoint()
		{
			int newPointNumber = 0;
			
			if(pathCroissant)
			{
				newPointNumber = pointNumber + 1;
				if(newPointNumber > pathCurrent.waypointList.Count)
					if(pathLoop || pathCurrent.waypointList.Count == 1)		// PathLoop
						newPointNumber = 1;
					else
					{					// PathReverse
						pathCroissant = false;
						GotoNextPoint();
						return;
					}
			}
			else
			{
				newPointNumber = pointNumber - 1;
					
				if(newPointNumber < 1)
					if(pathLoop)		// PathLoop
						newPointNumber = pathCurrent.waypointList.Count;
					else
					{					// PathReverse
						pathCroissant = true;
						GotoNextPoint();
						return;
					}
			}		
				pointNumber = newPointNumber;
				nextPoint = pathCurrent.waypointList[newPointNumber-1];
		}
		
		/// <summary>
		/// A contact counts as ground when its normal's dot with Up exceeds 0.2, i.e. within about
		/// 78° of vertical. Standing still zeroes gravity so the NPC does not slide; moving
		/// switches to progressive gravity.
		/// </summary>
		public void collisionInterieur(SceneObjet3D perso, System.Collections.Generic.List<OCTreeIntersection> sphereColliders)
		{
			for(int i = 0;i < sphereColliders.Count ; i++)
			{
				// Si le perso monte sur la surface "au sol"
				if(Vector3.Dot(sphereColliders[i].IntersectionNormal, Vector3.Up) > 0.2f)
				{
					// Stabilise le joueur sur ses appuis si il est debout
					if(perso.baseVelocity.X == 0 && perso.baseVelocity.Z == 0)
					{
						perso.gravity = 0;
						return;
					}
					perso.gravProgressif = true;
					return;
				}
			}
			
			// AUCUN SOL
			if(perso.gravity != -6000)
				perso.gravity = -6000;
		}

		/// <summary>
		/// Hearing: true when the hero is within the hero's own noise distance.
		/// </summary>
		public virtual bool OuieCheck()
		{
			if(distanceFromHero < xgame.heros.bruitDistance)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Fails at once for an invisible hero, then needs a distance under 1200, a vertical gap of
		/// sphere centers within both radii plus vueHauteur, a band match, and a clear line.
		/// </summary>
		public virtual bool VisionCheck()
		{
			if(xgame.heros.isInvis)
				return false;
			
			float dist = Vector3.Distance(position, xgame.heros.position);
			
			float verticalDist = Math.Abs((positionY + worldSphereRadius) - (xgame.heros.positionY + xgame.heros.worldSphereRadius)); 
			
			if(dist < vueDistanceMax && verticalDist < this.worldSphereRadius + xgame.heros.worldSphereRadius + vueHauteur)
			{

				// Test angle de vision
				Vector2 OtherChar = new Vector2(xgame.heros.positionX,xgame.heros.positionZ);
				Vector2 thisChar = new Vector2(positionX,positionZ);

				Vector2 normalToOther = Vector2.Normalize(OtherChar - thisChar);
				// The facing vector is (0,1) rotated by the negative Y angle; acos of its dot with
				// the direction to the hero gives the angle in degrees.
				Vector2 thisCharLook = Vector2.Normalize(Vector2.Transform(new Vector2(0,1), Quaternion.CreateFromYawPitchRoll(0, 0, -rotationRad.Y)));
				
				float dotProduct = Vector2.Dot( normalToOther, thisCharLook );
				float angle = MathHelper.ToDegrees((float)(Math.Acos(dotProduct)));
				
				// Example: at 600 and 40° the medium band passes; at 600 and 60° no band passes
				// (600 is not under 500, 60 is not under 50 or 10).
				if(dist < vueDistanceMin && angle < vueAngleMin ||
					dist < vueDistanceMed && angle < vueAngleMed ||
					dist < vueDistanceMax && angle < vueAngleMax)
				return VisionOcclusionCheck();
			}
			return false;
		}
		
		public virtual bool VisionOcclusionCheck()
		{
			// Test de vue si pas d'obstructions -------
			Vector3 destination = xgame.heros.GetBonePosition(xgame.heros.GetBoneIndex("Head"));
			Vector3 origine = GetBonePosition(GetBoneIndex("Head"));
			
			Vector3 normalToOther = Vector3.Normalize(destination - origine);
			
			Ray ray;	
			ray = new Ray();
			
			ray.Position = origine;
    		ray.Direction = normalToOther;
			
			float dist = xgame.heros.CheckRayDistance(ref ray);
			// A result of 0 is treated as no hit; otherwise anything struck before reaching the
			// hero's head blocks sight.
			if(dist == 0 || dist > Vector3.Distance(destination,origine))
			{
				return true;
			}
			return false;
		}
		
		
		public void Apparition()
		{
            // Same 50-above ground snap as OnMapLoaded, followed by the Apparition status.
            Ray ray = new Ray();
    		ray.Position = position;ray.Position.Y += 50;
    		ray.Direction = Vector3.Down;

			float dist = CheckRayDistance(ref ray);
            positionY -= dist - 50;
			
			StartPoint = position;
			SetStatut(IAstatut.Apparition);
		}
		
		public void randomMoveUpdate()
		{
			if(randomMoveShed == null)
				randomMoveShed = Schedule(d6.random.Next(800,3000),randomMoveCallback);
		}
		
		public void randomMoveGo()
		{
			randomMoveShed = null;
			
			int deplacementSpeed = 120;
			// Roll 0 to 8: 0 stops in idle, and 1 to 8 each walk at speed 120 toward one of eight
			// fixed 45° headings.
			int actionRoll = d6.random.Next(0,9);
			
			if(actionRoll == 0)
			{
				velocityForward.Z = 0;
				if(GetCurrentAnimationID() != idle.ID)
					PlayAnimation(idle, true, 150, 1.1f);
			}
			
			if(actionRoll == 1)
			{
				RotateYto(0, 200);
				velocityForward.Z = deplacementSpeed;
			   	if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			if(actionRoll == 2)
			{
				RotateYto(45, 200);
				velocityForward.Z = deplacementSpeed;
				if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			if(actionRoll == 3)
			{
				RotateYto(90, 200);
				velocityForward.Z = deplacementSpeed;
				if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			if(actionRoll == 4)
			{
				RotateYto(135, 200);
				velocityForward.Z = deplacementSpeed;
				if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			if(actionRoll == 5)
			{
				RotateYto(-90, 200);
				velocityForward.Z = deplacementSpeed;
				if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			if(actionRoll == 6)
			{
				RotateYto(180, 200);
				velocityForward.Z = deplacementSpeed;
				if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			if(actionRoll == 7)
			{
				RotateYto(-45, 200);
				velocityForward.Z = deplacementSpeed;
				if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			if(actionRoll == 8)
			{
				RotateYto(-135, 200);
				velocityForward.Z = deplacementSpeed;
				if(GetCurrentAnimationID() != marche.ID)
		       		PlayAnimation(marche, true, 150, 1.1f);
			}
			
			
		}

		public void Dead()
		{
			// Stops motion, collision and gravity and leaves the AI list at once; DeadEnd disables
			// and hides the NPC after the 50 delay.
			isDead = true;
			NoVelocity();
			collisionON = false;
			gravity = 0;
			xgame.IAlist.Remove(this);
			
			Schedule(50,deadCallback);
		}
		
		public virtual void DeadEnd()
		{
			disable = true;
			visible = false;
		}
		
		public void Repop()
		{
			// Undoes Dead, then snaps down from the position itself (no 50 offset), rejoins the AI
			// list and starts in Idle.
			NoVelocity();
			
			isTeleport = true;
			isDead = false;
			disable = false;
			visible = true;
			collisionON = true;
			gravity = -6000;
			Ray ray = new Ray();
    		ray.Position = position;
    		ray.Direction = Vector3.Down;

			float dist = CheckRayDistance(ref ray);
            positionY -= dist;
			
			if(!xgame.IAlist.Contains(this))
				xgame.IAlist.Add(this);
			
			SetStatut(IAstatut.Idle);
		}
		
		public virtual void OutOfBound()
		{
			Dead();
		}

		
		/// <summary>
		/// Re-arming is skipped while the timer belongs to the current status, even after it has
		/// finished, so timerdone stays true until timeroff clears timerstatut.
		/// </summary>
		public void timeron(int temps)
		{
			if(statut == timerstatut)
				return;

			if(scheduleIA != null)
				scheduleIA.StopSched();
			
			timerdone = false;
			timerstatut = statut;
			scheduleIA = Schedule(temps, timercallback);
		}
		public void timeroff()
		{
			// Resets timerstatut to none so the next timeron arms a fresh timer.
			if(scheduleIA != null)
				scheduleIA.StopSched();
			
			timerdone = false;
			scheduleIA = null;
			timerstatut = IAstatut.none;
		}
		public void timerfinish()
		{
			// Run by the scheduler; IAupdate polls timerdone.
			timerdone = true;
			scheduleIA = null;
		}
		
		public virtual void SetStatut(IAstatut newstatut)
		{
			// Every status change drops the homing target and cancels any running timer.
			charWeight = 0;
			objetCibleY = null;
			statut = newstatut;
			timeroff();
		}
		
		public virtual void SetPoursuite(IAstatut newstatut, int distance)
		{
			// Stores the status to pursue into memStatut and switches to FonctionPoursuite.
			poursuiteDistance = distance;
			memStatut = newstatut;
			SetStatut(IAstatut.FonctionPoursuite);
		}
		
		
		public override void OnDelete ()
		{
			pathMain = null;
			randomMoveCallback = null;
			randomMoveShed = null;
			timercallback = null;
			
			// Cancels a pending timer and leaves the AI list so the deleted NPC is no longer
			// tracked.
			timeroff();
			
			if(xgame.IAlist.Contains(this))
				xgame.IAlist.Remove(this);
		}
	}
	
	/// <summary>
	/// none serves as the "no timer armed" value in timeroff.
	/// </summary>
	public enum IAstatut {none, Idle, Look, Alerte, Attack, Melee, Lancer, Spike,
		Patrol, Poursuite, FonctionPoursuite, Cercle, Attente, Inertie, GoDroite, GoGauche,
		Taunt1, Taunt2, Taunt3, Prepare, Viser, FastViser, Degat, Reflected, NextAttack, Teleport,
		Restoration, Invisible, Apparition, CriticalStart}
	
}
