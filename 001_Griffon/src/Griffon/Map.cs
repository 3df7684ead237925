/*
 * Loads a map into a SceneGraph. StartLoad registers the map with the scene and unloads chapter
 * content when the chapter changes, then runs the overridable LoadMap and forces a garbage
 * collection. LoadCallbacks is a separate step that fires the load notifications. Delete either
 * resets an immortal map through ReInit or runs OnDelete, DeleteRefs and Cleanup.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Griffon
{
    public class Map : BaseObjet, IDeletable
    {
        bool d6Immortal = false;

        internal SceneGraph d6Scenegraph;
        public SceneGraph scenegraph
        {
            get { return d6Scenegraph; }
        }

        //pause all component of this sceneobject
        internal Boolean isPaused;
        public Boolean pause
        {
            get { return isPaused; }
            // Schedules are touched only on a change of state. Going from false to true pauses
            // every item in schedList, and going from true to false resumes them; setting the same
            // value again only rewrites isPaused.
            set
            {
                //unpause if paused
                if (isPaused && value == false)
                    foreach (ScheduleObjet item in schedList)
                    {
                        item.PauseSched(false);
                    }

                //pause
                if (isPaused == false)
                    if (value == true)
                        foreach (ScheduleObjet item in schedList)
                        {
                            item.PauseSched(true);
                        }            

                isPaused = value;
            }
        }

        //mark as immortal
        public bool immortal
        {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }

        public string Chapter = "";
        public Map()
        {
        }

        public Map(SceneGraph scene)
        {
            // Loading starts inside the base constructor, so LoadMap overrides run before the body
            // of any derived constructor.
            StartLoad(scene);
        }

        public virtual Map GetThis()
        {
            return null;
        }

        public virtual void Update()
        {
        }

        public void StartLoad(SceneGraph scene)
        {
            d6Scenegraph = scene;

            if(!d6Scenegraph.cleanSet.Contains(this))
               d6Scenegraph.cleanSet.Add(this);

            if (!d6Scenegraph.MapSet.Contains(this))
                d6Scenegraph.MapSet.Add(this);

            //unload the chapter content when the chapter changes
            if (scenegraph.currentChapter != Chapter)
            {
                // Example: with currentChapter "forest" and Chapter "cave", ChapterContent is
                // emptied before LoadMap runs, so LoadMap must reload what it needs. A map with
                // the same Chapter keeps that content.
                scenegraph.ChapterContent.Unload();
                scenegraph.currentChapter = Chapter;
            }

            LoadMap(scene);

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        protected virtual Boolean LoadObjets(ModelMesh mesh)
        {
            return true;
        }

        protected virtual void LoadMap(SceneGraph scene)
        {
        }

        /// <summary>
        /// StartLoad does not call this. It fires the scene-wide OnMapLoaded, then this map's own,
        /// then OnMapLoaded on each object in Set3D. AlphaPriorityApply runs last, after those
        /// handlers.
        /// </summary>
        public void LoadCallbacks()
        {
            if (scenegraph.OnMapLoaded != null)
                scenegraph.OnMapLoaded();
            if (OnMapLoaded != null)
                OnMapLoaded();

            foreach (SceneObjet3D item in scenegraph.Set3D)
            {
                item.OnMapLoaded();
            }

            scenegraph.AlphaPriorityApply();
        }

        public voidMod OnMapLoaded;

        public void Delete()
        {
            if (this.immortal)
            {
                ReInit();
                return;
            }

            OnDelete();

            DeleteRefs();
            Cleanup();
        }

        internal override void DeleteRefs()
        {
            if (scenegraph.MapSet.Contains(this))
                scenegraph.MapSet.Remove(this);
        }

        internal override void Cleanup()
        {
        }

        internal override void ReInit()
        {
        }

        //Custom method, called only when delete is called and the object is not immortal
        //used for custom work
        public virtual void OnDelete()
        {
        }
    }
}
