using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Griffon
{
    // Sort objects by non increasing distance to camera.
    internal class AlphaCameraComparer : IComparer<SceneObjet3D>
    {
        public int Compare(SceneObjet3D x, SceneObjet3D y)
        {
            return Vector3.DistanceSquared(y.position, d6.alphaCameraPosition).CompareTo(Vector3.DistanceSquared(x.position, d6.alphaCameraPosition));
        }
    }

    // Sort objects by non decreasing priority.
    internal class AlphaPriorityComparer : IComparer<SceneObjet3D>
    {
        public int Compare(SceneObjet3D x, SceneObjet3D y)
        {
            return x.alphaPriority.CompareTo(y.alphaPriority);
        }
    }

    // Sort particles by non increasing distance to camera (no particle emitter is sorted yet).
    internal class AlphaParticleComparer
    {
    }
}
