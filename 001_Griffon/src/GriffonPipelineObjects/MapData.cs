using Microsoft.Xna.Framework;

namespace GriffonPipelineObjects
{
    // Point of a guard path
    public class Waypoint
    {
        public int pathNum;
        public int pointNum;
        public Vector3 position;
    }

    // Hero entry point of a map
    public class EntryData
    {
        public int entryNum;
        public Vector3 position;
        /// <summary>
        /// Heading about the Y axis only; an entry carries no pitch or roll.
        /// </summary>
        public float rotationY;
    }
}
