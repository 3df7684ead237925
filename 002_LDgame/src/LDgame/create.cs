/*
 * Factory helpers that build scene objects from map meshes. Mobs and heroes are placed at the mesh
 * bounding sphere center, heroes are stored in ldgame.heros and turned by compass suffixes in the
 * mesh name, and event boxes or spheres attach a callback to a bare SceneObjet3D.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Griffon;

namespace LDgame
{
    public static class create
    {
        /// <summary>
        /// NPC adds itself to ldgame.moblist from its constructor, so callers may ignore the
        /// returned object.
        /// </summary>
        public static NPC Mob(SceneGraph scene, ModelMesh mesh)
        {
            NPC npc = new NPC(scene);
            npc.position = mesh.BoundingSphere.Center;
            return npc;
        }

	    public static SceneObjet3D Trigger(SceneGraph scenegraph, ModelMesh mesh, voidModObjet3D callback)
	    {
            return new trigger(scenegraph, mesh, callback);
	    }

	    public static Heros Heros(SceneGraph scene, Vector3 position)
	    {
            Heros heros = new Heros(scene);
            heros.position = position;
            return ldgame.heros = heros;
	    }

        /// <summary>
        /// Suffix checks run in order and do not stop, so a name holding several suffixes keeps the
        /// last match, e.g. one with both _nord and _ouest ends at -90.
        /// </summary>
        public static Heros Heros(SceneGraph scene, ModelMesh mesh)
        {
            ldgame.heros = new Heros(scene);
            ldgame.heros.position = mesh.BoundingSphere.Center;

            if (mesh.Name.ToLower().Contains("_nord"))
            {
                ldgame.heros.rotationY = 180;
            }
            if (mesh.Name.ToLower().Contains("_sud"))
            {
                ldgame.heros.rotationY = 0;
            }
            if (mesh.Name.ToLower().Contains("_est"))
            {
                ldgame.heros.rotationY = 90;
            }
            if (mesh.Name.ToLower().Contains("_ouest"))
            {
                ldgame.heros.rotationY = -90;
            }
            return ldgame.heros;
        }

        /// <summary>
        /// Strips entry and parses the leading 1 to 3 characters as the entry number, the length
        /// chosen by where the d6.GetSubstring checks find an underscore or an empty result; e.g.
        /// entry2_sud becomes 2_sud and, when the first check matches, yields 2. Convert.ToInt32
        /// throws FormatException on non-digits. Only a nonzero number equal to ldgame.EntryPoint
        /// creates the hero; otherwise the current ldgame.heros, possibly null, is returned.
        /// </summary>
        public static Heros HerosAtEntry(SceneGraph scene, ModelMesh mesh)
        {
            string name = mesh.Name.ToLower();
            name = name.Replace("entry", "");
            int entry = 0;
            if (d6.GetSubstring(name,1,1) == "_" || d6.GetSubstring(name, 1, 1) == "") entry = Convert.ToInt32(name.Substring(0, 1));
            else if (d6.GetSubstring(name, 2, 1) == "_" || d6.GetSubstring(name, 2, 1) == "") entry = Convert.ToInt32(name.Substring(0, 2));
            else if (d6.GetSubstring(name, 3, 1) == "_" || d6.GetSubstring(name, 3, 1) == "") entry = Convert.ToInt32(name.Substring(0, 3));

            if (entry != 0 && ldgame.EntryPoint == entry)
            {
                ldgame.heros = new Heros(scene);
                ldgame.heros.position = mesh.BoundingSphere.Center;

                if (name.Contains("_nord"))
                {
                    ldgame.heros.rotationY = 180;
                }
                if (name.Contains("_sud"))
                {
                    ldgame.heros.rotationY = 0;
                }
                if (name.Contains("_est"))
                {
                    ldgame.heros.rotationY = 90;
                }
                if (name.Contains("_ouest"))
                {
                    ldgame.heros.rotationY = -90;
                }

                // lastAngle follows the new heading and the camera is turned 180 degrees from it,
                // e.g. facing 90 puts the camera at 270.
                ldgame.heros.lastAngle= ldgame.heros.rotationY;
                ldgame.camera.rotationY = ldgame.heros.rotationY + 180;
            }
            return ldgame.heros;
        }

	    public static SceneObjet3D EventBox(ModelMesh mesh, SceneGraph scenegraph, voidModObjet3D callback)
	    {
            Vector3 pos = mesh.BoundingSphere.Center;
            SceneObjet3D box = new SceneObjet3D();
            box.scenegraph = scenegraph;
            box.position = pos;

            // The mesh Tag must hold a List<BoundingBox> and only its first box is used; a Tag of
            // another type makes the as-cast return null and the indexing throw.
            System.Collections.Generic.List<BoundingBox> bound = mesh.Tag as System.Collections.Generic.List<BoundingBox>;
            box.SetAsEvent(bound[0], callback);
            return box;
	    }

	    public static SceneObjet3D EventSphere(ModelMesh mesh, SceneGraph scenegraph, voidModObjet3D callback)
	    {
            Vector3 pos = mesh.BoundingSphere.Center;
            SceneObjet3D box = new SceneObjet3D();
            box.scenegraph = scenegraph;
            box.position = pos;

            box.SetAsEvent(mesh.BoundingSphere, callback);
            return box;
	    }
    }
}
