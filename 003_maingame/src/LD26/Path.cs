/*
 * Provides sort orders for NPCs by distance to their target and for waypoints by number, and
 * defines Path, a numbered list of waypoints that registers itself in xgame.pathDict. After the
 * map loads, a path sorts its waypoints by pointNum and builds a bounding sphere around them.
 * Delete unregisters the path and releases its list.
 */
using System;
using System.Collections.Generic;
using GriffonPipelineObjects;
using Microsoft.Xna.Framework;
using Griffon;

namespace LD26
{
    /// <summary>
    /// Ascending distanceFromTarget, so List.Sort puts the nearest NPC first.
    /// </summary>
    public class MobDistanceComparer : IComparer<NPC>
    {
        public int Compare(NPC obj, NPC comp)
        {
            return obj.distanceFromTarget.CompareTo(comp.distanceFromTarget);
        }
    }

    /// <summary>
    /// Ascending pointNum.
    /// </summary>
    public class WaypointNumberComparer : IComparer<Waypoint>
    {
        public int Compare(Waypoint obj, Waypoint comp)
        {
            return obj.pointNum.CompareTo(comp.pointNum);
        }
    }



    //Fonctions calculant les chemins des IA vers un objet
    //MAP
    public class Path : IDeletable
    {
        public List<Waypoint> waypointList = new List<Waypoint>();

        public int number;
        public int pointCount;

        private bool d6Immortal = false;

        internal SceneGraph d6Scene;

        public BoundingSphere boundSphere;

        public bool immortal
        {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }

        public SceneGraph scenegraph
        {
            get
            {
                return d6Scene;
            }
            // Assigning a different scene moves the path from the old scene's cleanSet to the new
            // one. Null or the same scene is ignored.
            set
            {
                if (value != null && value != d6Scene)
                {
                    if (d6Scene != null) d6Scene.cleanSet.Remove(this);
                    value.cleanSet.Add(this);
                    d6Scene = value;
                }
            }
        }

        /// <summary>
        /// Registers under num in xgame.pathDict, and Delete removes it again.
        /// </summary>
        public Path(SceneGraph scene, int num)
        {
            scenegraph = scene;
            number = num;
            xgame.pathDict.Add(num, this);
        }

        public void OnMapLoaded()
        {
            // Sorting first makes waypointList run in pointNum order. The sphere encloses every
            // waypoint position.
            waypointList.Sort(xgame.waypointNumberComparer);

            List<Vector3> Points = new List<Vector3>();
            foreach (Waypoint point in waypointList)
            {
                Points.Add(point.position);
            }

            boundSphere = BoundingSphere.CreateFromPoints(Points);
            pointCount = waypointList.Count;
        }

        public void Delete()
        {
            xgame.pathDict.Remove(number);
            waypointList.Clear();
            waypointList.TrimExcess();
            waypointList = null;
        }    
    }



}
