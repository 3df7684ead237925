/*
 * Builds a room level with a clickable screen and a bed-like exit. LoadMap first reloads the sky
 * into the background scene. It then places the main interior model with its collision model, a
 * back model far above it, and a screen object whose texture is taken from three loaded textures.
 * While the model loads, meshes whose names contain "ecran" become triggers that advance the
 * screen texture, and "lit" meshes become triggers that switch to Map_6. All other meshes go to
 * ldgame.LoadObjetsCommuns. The triggers rely on LoadMap having filled ecrans and set
 * ldgame.ecran.
 */
using System;
using Griffon;
using Microsoft.Xna.Framework.Graphics;

namespace LDgame
{
    public class Map_5 : Map
    {
        public Map_5()
        {
            Chapter = "bleh";
        }
        /// <summary>
        /// Returns a new Map_5 rather than this instance.
        /// </summary>
        public override Map GetThis()
        {
            return new Map_5();
        }

        /// <summary>
        /// ecrans is filled in LoadMap, and ecransNum indexes the texture currently shown, starting
        /// at 0.
        /// </summary>
        Texture2D[] ecrans;
        int ecransNum;
        /// <summary>
        /// Names are compared in lower case. "ecran" is tested first, so a name containing both
        /// words gets the screen trigger.
        /// </summary>
        protected override bool LoadObjets(ModelMesh mesh)
        {
            if (mesh.Name.ToLower().Contains("ecran"))
            {
                create.Trigger(scenegraph, mesh, new voidModObjet3D(nextEcran));
                return false;
            }
            if (mesh.Name.ToLower().Contains("lit"))
            {
                create.Trigger(scenegraph, mesh, new voidModObjet3D(nextLit));
                return false;
            }
            return ldgame.LoadObjetsCommuns(mesh, scenegraph);
        }
        protected override void LoadMap(SceneGraph scene)
        {
            // The background scene is emptied and the sky reloaded every time this map loads.
            d6.Unload2DScene();
            ldgame.bgscene.Unload(false);
            ldgame.MapDirectLoad(ldgame.bgscene, new Map_sky());

            Interieur map = new Interieur()
            {
                scenegraph = scene,
                nom = "map",
                meshLoadCallback = LoadObjets,
                scale = 1f,
                ModeleColNom = "Maps/map1_collision",
                modele = "Maps/map1"
            };

            // The back model is placed at Y 50000 and has no collision model or mesh callback.
            Interieur back = new Interieur()
            {
                scenegraph = scene,
                nom = "map",
                positionY = 50000f,
                scale = 1f,
                modele = "Maps/map1_back"
            };

            // Stored on ldgame rather than locally so nextEcran can change its texture later.
            ldgame.ecran = new SceneObjet3D()
            {
                scenegraph = scene,
                nom = "screen",
                modele = "Models/screen",
                shaderTechnique = "NoLighting2",

            };

            ecrans = new Texture2D[3];
            ecrans[0] = scene.Content.Load<Texture2D>("Textures/comp5");
            ecrans[1] = scene.Content.Load<Texture2D>("Textures/comp5_chat");
            ecrans[2] = scene.Content.Load<Texture2D>("Textures/comp5_game");
            ldgame.ecran.manualtexture = ecrans[0];
        }
        /// <summary>
        /// Wraps around after the last texture, so the sequence is 0, 1, 2, 0.
        /// </summary>
        public void nextEcran(SceneObjet3D baseEvent)
        {
            ecransNum++;
            if (ecransNum > ecrans.Length - 1)
                ecransNum = 0;
            ldgame.ecran.manualtexture = ecrans[ecransNum];
        }
        /// <summary>
        /// Loads Map_6 into this map's own scene graph.
        /// </summary>
        public void nextLit(SceneObjet3D baseEvent)
        {
            ldgame.ChangeMap(scenegraph, new Map_6(), 1);
        }
        public override void OnDelete()
        {
        }
    }
}
