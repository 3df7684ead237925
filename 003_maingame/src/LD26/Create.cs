/*
 * Builds scene objects from level meshes or pipeline data: event volumes, a spinning safe zone,
 * the plane, pickups, the hero, path waypoints and NPCs. Most factories place the object at the
 * centre of the mesh's bounding sphere. Several store their result in shared static fields of
 * xgame (heros, avion, safezone4, pathDict, camera rotation), and the pickup and safe-zone
 * callbacks act on xgame.heros, so the hero has to exist before those events fire. Mesh names
 * carry data: direction suffixes set the heading, leading digits give entry, path and point
 * numbers, and tags such as "_path" or "_noloop" set NPC flags.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Griffon;

namespace LD26
{
	public static class create
	{
		/// <summary>
		/// Shared by every safe zone: while it is non-null, a reset is pending and any safe-zone
		/// trigger is ignored until the scheduled callback clears it again.
		/// </summary>
		private static ScheduleObjet scheduleaggro;

		public static SceneObjet3D EventBox(ModelMesh mesh, SceneGraph scenegraph, voidModObjet3D callback)
		{
			// mesh.Tag must hold a List<BoundingBox> with at least one entry; otherwise the 'as'
			// cast yields null or the index is out of range, and this throws.
			List<BoundingBox> lsBbox = mesh.Tag as List<BoundingBox>;
			BoundingBox meshBBox = lsBbox[0];
			// The object sits at the centre of the sphere enclosing the first box, while the event
			// volume itself is that box.
			BoundingSphere bsph = BoundingSphere.CreateFromBoundingBox(meshBBox);
			Vector3 posv = bsph.Center;
			
			SceneObjet3D godObjet = new SceneObjet3D{
				scenegraph = scenegraph,
				position = posv,
				collisionGroups = new List<int>(){0},
				hitGroupsDefault = new List<int>(){0},
				memberGroup = 3, //3 for Event
				memberHitGroup = 3 //3 for event
			};
			godObjet.SetAsEvent( meshBBox, callback );
			// The name joins the map's full type name with the mesh name, e.g. a mesh "door" gives
			// "<MapType>_door".
			godObjet.nom = scenegraph.Map.GetType().ToString() + "_" + mesh.Name;
			
			return godObjet;
		}
		
		
		public static SceneObjet3D EventSphere(ModelMesh mesh, SceneGraph scenegraph, voidModObjet3D callback)
		{
			// Position comes from the mesh's own bounding sphere, but the event sphere below is
			// built from the first Tag box, so the two centres can differ.
			Vector3 posv = mesh.BoundingSphere.Center;
			SceneObjet3D godObjet = new SceneObjet3D{
				scenegraph = scenegraph,
				position = posv,
				collisionGroups = new List<int>(){0},
				hitGroupsDefault = new List<int>(){0},
				memberGroup = 3, //3 for Event
				memberHitGroup = 3 //3 for event
			};
			
			List<BoundingBox> lsBbox = mesh.Tag as List<BoundingBox>;
			BoundingBox meshBBox = lsBbox[0];
			BoundingSphere meshBSph = BoundingSphere.CreateFromBoundingBox( meshBBox );
			godObjet.SetAsEvent( meshBSph, callback );
			godObjet.nom = scenegraph.Map.GetType().ToString() + "_" + mesh.Name;

			return godObjet;
		}
		
		
		
		
		
		public static SceneObjet3D SafeZone(SceneGraph scenegraph, ModelMesh mesh)
		{
			Vector3 posv = mesh.BoundingSphere.Center;

			SceneObjet3D godObjet = new SceneObjet3D
			{
				scenegraph = scenegraph,
				position = posv,
				modele = "Models/FaceBig",
				scale = 4.0f,
				shadowEmit = true,
				Transparent = false,
				alphaAdd = -1.0f
			};
			
			// Every effect of every render mesh gets the same MainColor value, which means each
			// effect must expose a "MainColor" parameter.
			foreach( ModelMesh amesh in godObjet.meshRenderList)
			{
				for(int ieff = 0; ieff < amesh.Effects.Count; ieff ++)
				{
					//Color
					Effect effet = amesh.Effects[ieff];
					effet.Parameters["MainColor"].SetValue( new Vector3(1.0f,1.0f,4.0f) );
				}
			}
			
			godObjet.SetConstantRotationY(100f);
			
			// The trigger sphere shares the mesh centre but has half its radius, so the hero has
			// to get closer than the mesh bounds.
			BoundingSphere bsph = new BoundingSphere(mesh.BoundingSphere.Center,mesh.BoundingSphere.Radius/2);
			godObjet.SetAsEvent( bsph, delegate(SceneObjet3D arg)
			{
				// Because of the shared field, re-entering within the scheduled delay neither
				// calls GetSafe again nor restarts the fast spin.
				if(scheduleaggro == null)
				{
					godObjet.SetConstantRotationY(700f);
					xgame.heros.GetSafe();
					// The callback restores the idle spin of 100 and nulls the field, which
					// re-arms every safe zone.
					scheduleaggro = d6.Schedule(1000, delegate()
					{
						godObjet.SetConstantRotationY(100f);
						scheduleaggro = null;
					});
				}
			});
			
			// The name is compared case-sensitively. This zone starts hidden with collision off
			// and is kept in xgame.safezone4.
			if( mesh.Name == "safezone4" )
			{
				xgame.safezone4 = godObjet;
				xgame.safezone4.visible = false;
				xgame.safezone4.collisionON = false;
			}
			
			return godObjet;
		}
		
		
		
		
		
		
		
		
		
		public static SceneObjet3D Avion(SceneGraph scenegraph, ModelMesh mesh)
		{
			Vector3 posv = mesh.BoundingSphere.Center;

			SceneObjet3D godObjet = new SceneObjet3D
			{
				scenegraph = scenegraph,
				
				hitGroupsDefault = new List<int>(){2},
				collisionGroups = new List<int>(){2},
				
				position = posv,
				modele = "Models/avion",
				shadowEmit = true,
				alphaAdd = 0.0f,
				
				audioEmitter = new AudioEmitter(),
			};
			
			foreach( ModelMesh amesh in godObjet.meshRenderList)
			{
				for(int ieff = 0; ieff < amesh.Effects.Count; ieff ++)
				{
					//Color
					Effect effet = amesh.Effects[ieff];
					effet.Parameters["MainColor"].SetValue( new Vector3(1.0f,1.0f,4.0f) );
				}
			}

			// Each call overwrites xgame.avion, so the last plane created is the one kept.
			xgame.avion = godObjet;
			// The collision sphere named "main" must exist on the model. HighSpeedMode is turned
			// on for that sphere only.
			xgame.avionCollision = godObjet.GetColSphere("main");
			xgame.avionCollision.HighSpeedMode = true;

			return godObjet;
		}
		
		
		
		
		
		
		
		
		
		public static SceneObjet3D DocPickup(SceneGraph scenegraph, ModelMesh mesh)
		{
			Vector3 posv = mesh.BoundingSphere.Center;

			SceneObjet3D godObjet = new SceneObjet3D
			{
				scenegraph = scenegraph,
				position = posv,
				modele = "Models/documents",
				scale = 3.0f,
				shadowEmit = true,
				Transparent = false,
				alphaAdd = -1.0f
			};
			
			foreach( ModelMesh amesh in godObjet.meshRenderList)
			{
				for(int ieff = 0; ieff < amesh.Effects.Count; ieff ++)
				{
					//Color
					Effect effet = amesh.Effects[ieff];
					effet.Parameters["MainColor"].SetValue( new Vector3(3.0f,3.0f,1.0f) );
				}
			}
			
			godObjet.SetConstantRotationY(100f);
			
			// The trigger radius is a quarter of the mesh radius. On pickup the object is hidden
			// and its collision turned off before the hero is credited.
			BoundingSphere bsph = new BoundingSphere(mesh.BoundingSphere.Center,mesh.BoundingSphere.Radius/4);
			godObjet.SetAsEvent( bsph, delegate(SceneObjet3D arg)
			{
				godObjet.visible = false;
				godObjet.collisionON = false;
				
				xgame.heros.GetDocs();
			});
			
			return godObjet;
		}
		
		
		
		
		public static SceneObjet3D JumpPickup(SceneGraph scenegraph, ModelMesh mesh)
		{
			Vector3 posv = mesh.BoundingSphere.Center;

			SceneObjet3D godObjet = new SceneObjet3D
			{
				scenegraph = scenegraph,
				position = posv,
				modele = "Models/pickup",
				scale = 3.0f,
				shadowEmit = true,
				Transparent = false,
				alphaAdd = -1.0f
			};
			
			foreach( ModelMesh amesh in godObjet.meshRenderList)
			{
				for(int ieff = 0; ieff < amesh.Effects.Count; ieff ++)
				{
					//Color
					Effect effet = amesh.Effects[ieff];
					effet.Parameters["MainColor"].SetValue( new Vector3(1.0f,1.0f,4.0f) );
				}
			}
			
			// Same as the document pickup but with no constant spin, and it calls GetJump on the
			// hero.
			BoundingSphere bsph = new BoundingSphere(mesh.BoundingSphere.Center,mesh.BoundingSphere.Radius/4);
			godObjet.SetAsEvent( bsph, delegate(SceneObjet3D arg)
			{
				godObjet.visible = false;
				godObjet.collisionON = false;
				
				xgame.heros.GetJump();
			});
			
			return godObjet;
		}
		
		
		
		
		
		public static SceneObjet3D CrawlPickup(SceneGraph scenegraph, ModelMesh mesh)
		{
			Vector3 posv = mesh.BoundingSphere.Center;

			SceneObjet3D godObjet = new SceneObjet3D
			{
				scenegraph = scenegraph,
				position = posv,
				modele = "Models/pickup",
				scale = 3.0f,
				shadowEmit = true,
				Transparent = false,
				alphaAdd = -1.0f
			};
			
			foreach( ModelMesh amesh in godObjet.meshRenderList)
			{
				for(int ieff = 0; ieff < amesh.Effects.Count; ieff ++)
				{
					//Color
					Effect effet = amesh.Effects[ieff];
					effet.Parameters["MainColor"].SetValue( new Vector3(1.0f,1.0f,4.0f) );
				}
			}
			
			// Crawl and invisibility pickups use a third of the mesh radius, so they trigger from
			// farther away than the jump and document pickups.
			BoundingSphere bsph = new BoundingSphere(mesh.BoundingSphere.Center,mesh.BoundingSphere.Radius/3);
			godObjet.SetAsEvent( bsph, delegate(SceneObjet3D arg)
			{
				godObjet.visible = false;
				godObjet.collisionON = false;
				
				xgame.heros.GetCrawl();
			});
			
			return godObjet;
		}
		
		
		
		
		public static SceneObjet3D InvisPickup(SceneGraph scenegraph, ModelMesh mesh)
		{
			Vector3 posv = mesh.BoundingSphere.Center;

			SceneObjet3D godObjet = new SceneObjet3D
			{
				scenegraph = scenegraph,
				position = posv,
				modele = "Models/pickup",
				scale = 3.0f,
				shadowEmit = true,
				Transparent = false,
				alphaAdd = -1.0f
			};
			
			foreach( ModelMesh amesh in godObjet.meshRenderList)
			{
				for(int ieff = 0; ieff < amesh.Effects.Count; ieff ++)
				{
					//Color
					Effect effet = amesh.Effects[ieff];
					effet.Parameters["MainColor"].SetValue( new Vector3(1.0f,1.0f,4.0f) );
				}
			}
			
			BoundingSphere bsph = new BoundingSphere(mesh.BoundingSphere.Center,mesh.BoundingSphere.Radius/3);
			godObjet.SetAsEvent( bsph, delegate(SceneObjet3D arg)
			{
				godObjet.visible = false;
				godObjet.collisionON = false;
				
				xgame.heros.GetInvis();
			});
			
			return godObjet;
		}
		
		
		
		
		
		
		
		
		
		
		
		public static Heros Heros(SceneGraph scene, Vector3 position)
		{
			Heros heros = new Heros(scene);
			heros.position = position;
			// The assignment expression both registers the new hero in xgame.heros and returns it.
			return xgame.heros = heros;
		}

		public static Heros Heros(SceneGraph scene, ModelMesh mesh)
		{
			xgame.heros = new Heros(scene);
			xgame.heros.position = mesh.BoundingSphere.Center;
			
			// The checks run in order nord, sud, est, ouest, so if a name holds several tags the
			// last match wins.
			if( mesh.Name.ToLower().Contains("_nord") ){ xgame.heros.rotationY = 180; }
			if( mesh.Name.ToLower().Contains("_sud") ){ xgame.heros.rotationY = 0; }
			if( mesh.Name.ToLower().Contains("_est") ){ xgame.heros.rotationY = 90; }
			if( mesh.Name.ToLower().Contains("_ouest") ){ xgame.heros.rotationY = -90; }
			
			return xgame.heros;
		}
		
		public static Heros HerosAtEntry(SceneGraph scene, ModelMesh mesh)
		{
			string meshname = mesh.Name.ToLower();
			// For example, "Entry12_nord" becomes "12_nord" after lowering the case and removing
			// "entry".
			meshname = meshname.Replace("entry","");
			int entrynum = 0;
			// The number of leading characters converted is set by the first of positions 1, 2 or
			// 3 whose d6.GetSubstring result is "_" or empty. Convert.ToInt32 throws if those
			// characters are not digits. If no test matches, entrynum stays 0.
			if( d6.GetSubstring(meshname,1,1) == "_" || d6.GetSubstring(meshname,1,1) == "")
			{
				entrynum = Convert.ToInt32( meshname.Substring(0,1) );
			}
			else if(  d6.GetSubstring(meshname,2,1) == "_" || d6.GetSubstring(meshname,2,1) == "")
			{
				entrynum = Convert.ToInt32( meshname.Substring(0,2) );
			}
			else if(  d6.GetSubstring(meshname,3,1) == "_" || d6.GetSubstring(meshname,3,1) == "")
			{
				entrynum = Convert.ToInt32( meshname.Substring(0,3) );
			}
			
			// A hero is created only when the parsed number is non-zero and equals
			// xgame.EntryPoint. Otherwise the existing xgame.heros, possibly null, is returned
			// unchanged.
			if( entrynum != 0 && xgame.EntryPoint == entrynum )
			{
				xgame.heros = new Heros(scene);
				xgame.heros.position = mesh.BoundingSphere.Center;
				
				if( meshname.Contains("_nord") ){ xgame.heros.rotationY = 180; }
				if( meshname.Contains("_sud") ){ xgame.heros.rotationY = 0; }
				if( meshname.Contains("_est") ){ xgame.heros.rotationY = 90; }
				if( meshname.Contains("_ouest") ){ xgame.heros.rotationY = -90; }
				// lastAngle is set to the same heading so the hero does not start with a stale
				// previous angle.
				xgame.heros.lastAngle = xgame.heros.rotationY;
	
				// The camera is offset by 180 from the hero's heading, e.g. a heading of -90 gives
				// a camera rotation of 90.
				xgame.camera.rotationY = xgame.heros.rotationY + 180;
			}
			
			return xgame.heros;
		}
		
		public static Heros HerosAtEntry(SceneGraph scene, GriffonPipelineObjects.EntryData data)
		{
			if( data.entryNum != 0 && xgame.EntryPoint == data.entryNum )
			{
				xgame.heros = new Heros(scene);
				xgame.heros.position = data.position;
				xgame.heros.rotationY = data.rotationY;
				xgame.heros.lastAngle = xgame.heros.rotationY;
	
				xgame.camera.rotationY = xgame.heros.rotationY + 180;
			}
			
			return xgame.heros;
		}
		
		
		
		
		
		
		
		
		
		
		
		public static void Path(SceneGraph scene, ModelMesh mesh)
		{
			string meshname = mesh.Name.ToLower();
			int stringcut = 0;
			int pathnum = 0;
			int pointnum = 0;

			// For example, "Path2_Point15" becomes "2_15": the digits before "_" give the path
			// number, and stringcut marks where the point digits start.
			meshname = meshname.Replace("path","");
			meshname = meshname.Replace("point","");

			
			if( d6.GetSubstring(meshname,1,1) == "_" )
			{
				pathnum = Convert.ToInt32( meshname.Substring(0,1) );
				stringcut = 2;
			}
			else if( d6.GetSubstring(meshname,2,1) == "_" )
			{
				pathnum = Convert.ToInt32( meshname.Substring(0,2) );
				stringcut = 3;
			}
			else if( d6.GetSubstring(meshname,3,1) == "_" )
			{
				pathnum = Convert.ToInt32( meshname.Substring(0,3) );
				stringcut = 4;
			}

			// The point number takes one, two or three characters from stringcut. The count is
			// chosen by which later d6.GetSubstring test returns empty. If no underscore was
			// found, stringcut is 0 and pathnum stays 0.
			if( d6.GetSubstring(meshname,1+stringcut,1) == "" )
			{
				pointnum = Convert.ToInt32( meshname.Substring(stringcut,1) );
			}
			else if( d6.GetSubstring(meshname,2+stringcut,1) == "" )
			{
				pointnum = Convert.ToInt32( meshname.Substring(stringcut,2) );
			}
			else if( d6.GetSubstring(meshname,3+stringcut,1) == "" )
			{
				pointnum = Convert.ToInt32( meshname.Substring(stringcut,3) );
			}
			
			// Meshes that yield a zero path or point number are ignored. Waypoints are appended in
			// the order the meshes arrive, not sorted by pointNum.
			if( pathnum != 0 && pointnum != 0 )
			{
				if( xgame.pathDict.ContainsKey(pathnum) )
				{
					xgame.pathDict[pathnum].waypointList.Add( new GriffonPipelineObjects.Waypoint(){pointNum = pointnum, position = mesh.BoundingSphere.Center} );
				}
				else
				{
					// The next line indexes xgame.pathDict[pathnum] right away, so the Path
					// constructor must add itself under that key; otherwise the lookup throws
					// KeyNotFoundException.
					new Path(scene, pathnum);
					xgame.pathDict[pathnum].waypointList.Add( new GriffonPipelineObjects.Waypoint(){pointNum = pointnum, position = mesh.BoundingSphere.Center} );
				}
			}
			
		}
		
		public static void Path(SceneGraph scene, GriffonPipelineObjects.Waypoint point)
		{
			// Pipeline waypoints follow the same rules as mesh-named ones: both numbers must be
			// non-zero, and the Path is created on first use.
			if( point.pathNum != 0 && point.pointNum != 0 )
			{
				if( xgame.pathDict.ContainsKey(point.pathNum) )
				{
					xgame.pathDict[point.pathNum].waypointList.Add( point );
				}
				else
				{
					new Path(scene, point.pathNum);
					xgame.pathDict[point.pathNum].waypointList.Add( point );
				}
			}
			
		}
		
		
		
		
		
		public static NPC NPC(SceneGraph scene, ModelMesh mesh)
		{
			// The key combines the map type, xgame.nameModifier and the mesh name, and it also
			// becomes the NPC's nom.
			string pname = scene.Map.GetType().ToString() + xgame.nameModifier + "_" + mesh.Name;
			
			// Callers must handle null: no NPC is built when this key is already in
			// d6.persistanceChapterList.
			if( d6.persistanceChapterList.Contains( pname ) )
			{
				return null;
			}
			
			NPC npc = new NPC(scene);
			npc.position = mesh.BoundingSphere.Center;
			npc.nom = pname;
			
			string meshname = mesh.Name.ToLower();
			// Each matched direction tag is removed from the working name after setting the
			// heading, so only the remaining tags are tested below.
			if( meshname.Contains("_nord") ){ npc.rotationY = 180; meshname = meshname.Replace("_nord",""); }
			if( meshname.Contains("_sud") ){ npc.rotationY = 0; meshname = meshname.Replace("_sud",""); }
			if( meshname.Contains("_est") ){ npc.rotationY = 90; meshname = meshname.Replace("_est",""); }
			if( meshname.Contains("_ouest") ){ npc.rotationY = -90; meshname = meshname.Replace("_ouest",""); }
			
			// "_path" turns path following on, and "_noloop" turns looping off. Other text in the
			// name has no effect.
			if( meshname.Contains("_path") ){ npc.pathEnable = true; }
			if( meshname.Contains("_noloop") ){ npc.pathLoop = false; }
			
			return npc;
		}
	}
}
