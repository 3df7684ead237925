/*
 * Holds one scene's state: two content managers, a default camera, the loaded maps, the object
 * lists and a fixed grid of collision zones. Update advances the maps, then the objects, then runs
 * three collision passes over lists filled during the frame. It then empties those lists. The
 * pause property freezes or resumes the schedules of the maps and objects. Building a scene adds
 * it to d6.SceneGraphSet.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Griffon
{
    public class SceneGraph
    {
        public ContentManager Content;
        public ContentManager ChapterContent;
        public string currentChapter;

        public Camera3D defaultCam;

        // objets a detruire au dechargement de la scene
        public List<IDeletable> cleanSet = new List<IDeletable>();
        public List<Map> MapSet = new List<Map>();
        public voidMod OnMapLoaded;

        internal List<SceneObjet3D> Set3D = new List<SceneObjet3D>();
        internal List<SceneObjet3D> alpha3DSet = new List<SceneObjet3D>();
        internal List<SceneObjet3D> move3DSet = new List<SceneObjet3D>();
        internal List<SceneObjet3D> action3DSet = new List<SceneObjet3D>();
        internal List<SceneObjet3D> finishMove3DSet = new List<SceneObjet3D>();

        // zones de collision : grille de zoneGrid cases de zoneSize unites, repliee sur elle-meme (CorrectionGrid)
        internal float zoneSize = 1000f;
        /// <summary>
        /// With these values, the constructor creates 16 × 16 × 16 = 4096 zone lists, keyed (0,0,0)
        /// through (15,15,15).
        /// </summary>
        internal Vector3 zoneGrid = new Vector3(16, 16, 16);
        internal Dictionary<Vector3, List<SceneObjet3D>> sceneZoneDico = new Dictionary<Vector3, List<SceneObjet3D>>();

        //map en cours de chargement
        public Map Map
        {
            get { return MapSet.Count > 0 ? MapSet[MapSet.Count - 1] : null; }
        }

        //pause all component of this scene
        internal Boolean isPaused;
        public Boolean pause
        {
            get { return isPaused; }
            set
            {
                // Schedules change only when the value really changes. Objects and maps that are
                // already paused or disabled on their own are skipped both ways, so their
                // schedules stay frozen when the scene resumes.
                if (isPaused != value)
                {
                    foreach (SceneObjet3D item in Set3D)
                        if (!item.isPaused && !item.isDisabled)
                            foreach (ScheduleObjet sched in item.schedList)
                                sched.PauseSched(value);
                    foreach (Map map in MapSet)
                        if (!map.isPaused)
                            foreach (ScheduleObjet sched in map.schedList)
                                sched.PauseSched(value);
                }
                isPaused = value;
            }
        }

        public SceneGraph()
        {
            // The two managers are separate even though they share the Content root. Unload(true)
            // frees only Content, so ChapterContent keeps its assets.
            Content = new ContentManager(d6.ServiceProvider, "Content");
            ChapterContent = new ContentManager(d6.ServiceProvider, "Content");

            for (int x = 0; x < zoneGrid.X; x++)
                for (int y = 0; y < zoneGrid.Y; y++)
                    for (int z = 0; z < zoneGrid.Z; z++)
                        sceneZoneDico.Add(new Vector3(x, y, z), new List<SceneObjet3D>());

            defaultCam = new Camera3D(this);
            defaultCam.immortal = true;

            d6.SceneGraphSet.Add(this);
        }

        internal void Update()
        {
            for (int i = 0; i < MapSet.Count; i++)
                if (!MapSet[i].isPaused)
                    MapSet[i].Update();

            // The loops are indexed and read Count on each step, so an object appended during an
            // update is still reached in the same pass.
            for (int i = 0; i < Set3D.Count; i++)
            {
                SceneObjet3D item = Set3D[i];
                if (!item.isPaused && !item.isDisabled)
                    item.Update();
            }

            //collisions des objets en mouvement, puis actions, puis fin des mouvements
            for (int i = 0; i < move3DSet.Count; i++)
                move3DSet[i].Collision();
            for (int i = 0; i < action3DSet.Count; i++)
                action3DSet[i].ActionCollision();
            for (int i = 0; i < finishMove3DSet.Count; i++)
                finishMove3DSet[i].FinishMouvement();

            // These lists hold only the current frame's requests. An object must be added again
            // each frame to take part in the next collision passes.
            move3DSet.Clear();
            action3DSet.Clear();
            finishMove3DSet.Clear();
        }

        public void MapLoadCallbacks()
        {
            for (int i = 0; i < MapSet.Count; i++)
                MapSet[i].LoadCallbacks();
        }

        public void AlphaPriorityApply()
        {
            // Orders transparent objects by ascending alphaPriority. SceneView.Draw sorts the same
            // list again by camera distance before drawing it.
            alpha3DSet.Sort(d6.alphaPriorityComparer);
        }

        //supprime les objets de la scene (les immortels sont reinitialises et restent)
        //unloadContent : decharge aussi les ressources de Content
        public void Unload(bool unloadContent)
        {
            // The loop walks a copy of the list, so Delete may change cleanSet safely. Immortal
            // objects are added back after their Delete, so they stay registered for the next
            // unload.
            IDeletable[] objets = cleanSet.ToArray();
            cleanSet.Clear();
            foreach (IDeletable objDieing in objets)
            {
                objDieing.Delete();
                if (objDieing.immortal)
                    cleanSet.Add(objDieing);
            }
            cleanSet.TrimExcess();

            if (unloadContent)
                Content.Unload();
        }
    }
}
