/*
 * Shared path data: pathDict maps an integer key to each Path, and OnMainSceneLoad notifies every
 * entry after a load; comparer instances for mob distance and waypoint number sit alongside it.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Griffon;

namespace LD26
{
    public static partial class xgame
    {


        public static MobDistanceComparer mobDistanceComparer = new MobDistanceComparer();
        public static WaypointNumberComparer waypointNumberComparer = new WaypointNumberComparer();
        public static Dictionary<int, Path> pathDict = new Dictionary<int, Path>();
    }




}
