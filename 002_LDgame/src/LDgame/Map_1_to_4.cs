/*
 * Defines four level maps that each load the same decor and collision model, a sky map in the
 * background scene and a shared screen object. While the decor loads, each mesh whose lowercased
 * name contains "ecran" becomes a trigger that cycles the screen through three textures. Each mesh
 * whose name contains "lit" becomes a trigger that changes to the next map, forming the chain
 * Map_1, Map_2, Map_3, Map_4, Map_5. All other meshes go to ldgame.LoadObjetsCommuns. The four
 * classes differ only in their texture set, the height of the back model and the map they lead to.
 */
namespace LDgame
{
    public class Map_1 : Griffon.Map
    {
        /// <summary>
        /// The three screen textures for this map, cycled by nextEcran; ecransNum is the index of
        /// the one on display.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Texture2D[] ecrans;
        int ecransNum;

        public Map_1()
        {
            Chapter = "bleh";
        }

        /// <summary>
        /// Returns a fresh instance, so ecrans stays null until its LoadMap runs and ecransNum
        /// starts at 0.
        /// </summary>
        public override Griffon.Map GetThis()
        {
            return new Map_1();
        }

        protected override bool LoadObjets(Microsoft.Xna.Framework.Graphics.ModelMesh mesh)
        {
            // Matching is case-insensitive and by substring, and "ecran" is tested first, so a
            // name holding both words becomes a screen trigger. A name such as "Split" would also
            // match "lit".
            if (mesh.Name.ToLower().Contains("ecran"))
            {
                create.Trigger(scenegraph, mesh, this.nextEcran);
                // Trigger meshes return false here; every other mesh takes whatever
                // ldgame.LoadObjetsCommuns returns.
                return false;
            }
            if (mesh.Name.ToLower().Contains("lit"))
            {
                create.Trigger(scenegraph, mesh, this.nextLit);
                return false;
            }
            return ldgame.LoadObjetsCommuns(mesh, scenegraph);
        }

        protected override void LoadMap(Griffon.SceneGraph scene)
        {
            // bgscene is unloaded before Map_sky is loaded into it, so the sky is rebuilt on every
            // map change.
            Griffon.d6.Unload2DScene();
            ldgame.bgscene.Unload(false);
            ldgame.MapDirectLoad(ldgame.bgscene, new Map_sky());

            // Only decor gets meshLoadCallback and the collision model, so the trigger scan in
            // LoadObjets runs over map1's meshes alone.
            Griffon.Interieur decor = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                meshLoadCallback = LoadObjets,
                scale = 1,
                ModeleColNom = "Maps/map1_collision",
                modele = "Maps/map1"
            };
            // Backdrop model with no callback or collision, raised to Y 50000 on this map.
            Griffon.Interieur back = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                positionY = 50000f,
                scale = 1,
                modele = "Maps/map1_back"
            };

            // Replaces the global ldgame.ecran. nextEcran writes to that global, so it changes
            // whichever screen object was created last.
            ldgame.ecran = new Griffon.SceneObjet3D()
            {
                scenegraph = scene,
                nom = "screen",
                modele = "Models/screen",
                shaderTechnique = "NoLighting2"
            };
            // The wrap in nextEcran uses ecrans.Length, so a longer array would cycle with no
            // other change.
            ecrans = new Microsoft.Xna.Framework.Graphics.Texture2D[3];
            ecrans[0] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp1");
            ecrans[1] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp1_chat");
            ecrans[2] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp1_game");
            ldgame.ecran.manualtexture = ecrans[0];
            ecransNum = 0;
        }

        public void nextEcran(Griffon.SceneObjet3D baseEvent)
        {
            // Steps through 0, 1, 2 and back to 0, since 3 is greater than Length - 1.
            ecransNum += 1;
            if (ecransNum > ecrans.Length - 1)
            {
                ecransNum = 0;
            }
            ldgame.ecran.manualtexture = ecrans[ecransNum];
        }

        public void nextLit(Griffon.SceneObjet3D baseEvent)
        {
            // Reaching this trigger while facing it moves the game on to Map_2.
            ldgame.ChangeMap(scenegraph, new Map_2(), 1);
        }

        public override void OnDelete()
        {

        }
    }

    /// <summary>
    /// Same flow as Map_1 with the comp2 textures, the back model at Y 5000, and nextLit leading to
    /// Map_3.
    /// </summary>
    public class Map_2 : Griffon.Map
    {

        Microsoft.Xna.Framework.Graphics.Texture2D[] ecrans;
        int ecransNum;

        public Map_2()
        {
            Chapter = "bleh";
        }

        public override Griffon.Map GetThis()
        {
            return new Map_2();
        }

        protected override bool LoadObjets(Microsoft.Xna.Framework.Graphics.ModelMesh mesh)
        {
            // Same case-insensitive substring tests as Map_1, with "ecran" taking priority over
            // "lit".
            if (mesh.Name.ToLower().Contains("ecran"))
            {
                create.Trigger(scenegraph, mesh, this.nextEcran);
                return false;
            }
            if (mesh.Name.ToLower().Contains("lit"))
            {
                create.Trigger(scenegraph, mesh, this.nextLit);
                return false;
            }
            return ldgame.LoadObjetsCommuns(mesh, scenegraph);
        }

        protected override void LoadMap(Griffon.SceneGraph scene)
        {
            // Same load order as Map_1: clear the 2D and background scenes, load the sky, then
            // build decor, backdrop and screen.
            Griffon.d6.Unload2DScene();
            ldgame.bgscene.Unload(false);
            ldgame.MapDirectLoad(ldgame.bgscene, new Map_sky());

            Griffon.Interieur decor = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                meshLoadCallback = LoadObjets,
                scale = 1,
                ModeleColNom = "Maps/map1_collision",
                modele = "Maps/map1"
            };
            Griffon.Interieur back = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                positionY = 5000,
                scale = 1,
                modele = "Maps/map1_back"
            };

            ldgame.ecran = new Griffon.SceneObjet3D()
            {
                scenegraph = scene,
                nom = "screen",
                modele = "Models/screen",
                shaderTechnique = "NoLighting2"
            };
            ecrans = new Microsoft.Xna.Framework.Graphics.Texture2D[3];
            ecrans[0] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp2");
            ecrans[1] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp2_chat");
            ecrans[2] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp2_game");
            // ecransNum is not set here; it keeps the field default 0 on a fresh instance, which
            // matches ecrans[0].
            ldgame.ecran.manualtexture = ecrans[0];



        }
        public void nextEcran(Griffon.SceneObjet3D baseEvent)
        {
            // Cycles 0, 1, 2, 0 over the comp2 textures on the global screen.
            ecransNum += 1;
            if (ecransNum > ecrans.Length - 1)
            {
                ecransNum = 0;
            }
            ldgame.ecran.manualtexture = ecrans[ecransNum];
        }

        public void nextLit(Griffon.SceneObjet3D baseEvent)
        {
            // Leads on to Map_3.
            ldgame.ChangeMap(scenegraph, new Map_3(), 1);
        }

        public override void OnDelete()
        {

        }
    }

    /// <summary>
    /// Same flow as Map_1 with the comp3 textures, the back model at Y 10000, and nextLit leading
    /// to Map_4.
    /// </summary>
    public class Map_3 : Griffon.Map
    {

        Microsoft.Xna.Framework.Graphics.Texture2D[] ecrans;
        int ecransNum;

        public Map_3()
        {
            Chapter = "bleh";
        }

        public override Griffon.Map GetThis()
        {
            return new Map_3();
        }

        protected override bool LoadObjets(Microsoft.Xna.Framework.Graphics.ModelMesh mesh)
        {
            // Same case-insensitive substring tests as Map_1, with "ecran" taking priority over
            // "lit".
            if (mesh.Name.ToLower().Contains("ecran"))
            {
                create.Trigger(scenegraph, mesh, this.nextEcran);
                return false;
            }
            if (mesh.Name.ToLower().Contains("lit"))
            {
                create.Trigger(scenegraph, mesh, this.nextLit);
                return false;
            }
            return ldgame.LoadObjetsCommuns(mesh, scenegraph);
        }

        protected override void LoadMap(Griffon.SceneGraph scene)
        {
            // Same load order as Map_1: the background scene is emptied before the sky is loaded
            // into it.
            Griffon.d6.Unload2DScene();
            ldgame.bgscene.Unload(false);
            ldgame.MapDirectLoad(ldgame.bgscene, new Map_sky());

            Griffon.Interieur decor = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                meshLoadCallback = LoadObjets,
                scale = 1,
                ModeleColNom = "Maps/map1_collision",
                modele = "Maps/map1"
            };
            Griffon.Interieur back = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                positionY = 10000,
                scale = 1,
                modele = "Maps/map1_back"
            };

            ldgame.ecran = new Griffon.SceneObjet3D()
            {
                scenegraph = scene,
                nom = "screen",
                modele = "Models/screen",
                shaderTechnique = "NoLighting2"
            };
            ecrans = new Microsoft.Xna.Framework.Graphics.Texture2D[3];
            ecrans[0] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp3");
            ecrans[1] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp3_chat");
            ecrans[2] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp3_game");
            // ecransNum relies on the field default 0, matching the first texture shown.
            ldgame.ecran.manualtexture = ecrans[0];

        }
        public void nextEcran(Griffon.SceneObjet3D baseEvent)
        {
            // Cycles 0, 1, 2, 0 over the comp3 textures on the global screen.
            ecransNum += 1;
            if (ecransNum > ecrans.Length - 1)
            {
                ecransNum = 0;
            }
            ldgame.ecran.manualtexture = ecrans[ecransNum];
        }

        public void nextLit(Griffon.SceneObjet3D baseEvent)
        {
            // Leads on to Map_4.
            ldgame.ChangeMap(scenegraph, new Map_4(), 1);
        }

        public override void OnDelete()
        {

        }
    }

    /// <summary>
    /// Same flow as Map_1 with the comp4 textures, the back model at Y 15000, and nextLit leading
    /// to Map_5.
    /// </summary>
    public class Map_4 : Griffon.Map
    {
        Microsoft.Xna.Framework.Graphics.Texture2D[] ecrans;
        int ecransNum;

        public Map_4()
        {
            Chapter = "bleh";
        }

        public override Griffon.Map GetThis()
        {
            return new Map_4();
        }

        protected override bool LoadObjets(Microsoft.Xna.Framework.Graphics.ModelMesh mesh)
        {
            // Same case-insensitive substring tests as Map_1, with "ecran" taking priority over
            // "lit".
            if (mesh.Name.ToLower().Contains("ecran"))
            {
                create.Trigger(scenegraph, mesh, this.nextEcran);
                return false;
            }
            if (mesh.Name.ToLower().Contains("lit"))
            {
                create.Trigger(scenegraph, mesh, this.nextLit);
                return false;
            }
            return ldgame.LoadObjetsCommuns(mesh, scenegraph);
        }

        protected override void LoadMap(Griffon.SceneGraph scene)
        {
            // Same load order as Map_1: clear the 2D and background scenes, load the sky, then
            // build decor, backdrop and screen.
            Griffon.d6.Unload2DScene();
            ldgame.bgscene.Unload(false);
            ldgame.MapDirectLoad(ldgame.bgscene, new Map_sky());

            Griffon.Interieur decor = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                meshLoadCallback = LoadObjets,
                scale = 1,
                ModeleColNom = "Maps/map1_collision",
                modele = "Maps/map1"
            };
            Griffon.Interieur back = new Griffon.Interieur()
            {
                scenegraph = scene,
                nom = "map",
                positionY = 15000,
                scale = 1,
                modele = "Maps/map1_back"
            };

            ldgame.ecran = new Griffon.SceneObjet3D()
            {
                scenegraph = scene,
                nom = "screen",
                modele = "Models/screen",
                shaderTechnique = "NoLighting2"
            };
            ecrans = new Microsoft.Xna.Framework.Graphics.Texture2D[3];
            ecrans[0] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp4");
            ecrans[1] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp4_chat");
            ecrans[2] = scene.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/comp4_game");
            // ecransNum relies on the field default 0, matching the first texture shown.
            ldgame.ecran.manualtexture = ecrans[0];

        }
        public void nextEcran(Griffon.SceneObjet3D baseEvent)
        {
            // Cycles 0, 1, 2, 0 over the comp4 textures on the global screen.
            ecransNum += 1;
            if (ecransNum > ecrans.Length - 1)
            {
                ecransNum = 0;
            }
            ldgame.ecran.manualtexture = ecrans[ecransNum];
        }

        public void nextLit(Griffon.SceneObjet3D baseEvent)
        {
            // Leads on to Map_5, the next link in the chain.
            ldgame.ChangeMap(scenegraph, new Map_5(), 1);
        }

        public override void OnDelete()
        {

        }
    }

}
