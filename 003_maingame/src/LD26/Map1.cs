/*
 * Defines the level Map1 and its sky-dome background, together with the core of the static xgame
 * controller. GameStart builds the scenes, camera and fade sprite once, then opens the menu. A
 * level change pauses the scene and fades to opaque; MapLoad then clears globals and reloads the
 * scene, and a short time later StartMap fades back in. While a level loads, each model mesh
 * passes through LoadObjetsCommuns, which turns named meshes into heroes, NPCs, paths and pickups.
 * The end-of-mission paths fade out, show a result image, then fade back to a new main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Griffon; using BlastProcessing;


namespace LD26
{
    public class Map1 : Map
    {


        public Map1()
        {
            // MapLoad compares this Chapter with the scene's current chapter, and a different
            // value clears d6.persistanceChapterList.
            Chapter = "meh";
        }


        /// <summary>
        /// Returns a new instance rather than this one.
        /// </summary>
        public override Map GetThis()
        {
            return new Map1();

        }


        /// <summary>
        /// Each mesh of the interior model reaches this method through meshLoadCallback, and the
        /// shared loader decides from the mesh's name whether it becomes a game object.
        /// </summary>
        protected override bool LoadObjets(ModelMesh mesh)
        {
           return xgame.LoadObjetsCommuns(mesh, scenegraph);

           

        }


        protected override void LoadMap(SceneGraph scene)
        {

            d6.Unload2DScene();


            // The background scene is emptied and refilled with the sky dome through
            // MapDirectLoad, which skips the fade, the global cleanup and the chapter check that
            // ChangeMap goes through.
            xgame.bgscene.Unload(false);
            xgame.MapDirectLoad(xgame.bgscene, new Map_skySphere1());

            d6.bloomFactor = new Vector3(0.15f, 0.15f, 0.15f);
            // Overrides the bloomTolerance of Vector3.One set in GameStart.
            d6.bloomTolerance = new Vector3(0.3f, 0.2f, 0.1f);


            // The interior uses a separate collision model (ModeleColNom) and visual model
            // (modele), at scale 1 with shadow emission on.
            Interieur inter = new Interieur();
            inter.scenegraph = scene;
            inter.nom = "map1";
            inter.meshLoadCallback = LoadObjets;

            inter.scale = 1f;
            inter.ModeleColNom = "Maps/map_collision";
            inter.modele = "Maps/map";
            inter.shadowEmit = true;

         

        }

        public override void OnDelete()
        {

           
        }

    }

    public class Map_skySphere1 : Map
    {


        public Map_skySphere1()
        {

            // Only MapDirectLoad loads this map in the code here, and that path makes no chapter
            // comparison.
            Chapter = "";


           
        
        }

       

        protected override bool LoadObjets(ModelMesh mesh)
        {
            // Returns true for every mesh, the same answer LoadObjetsCommuns gives for a mesh name
            // it does not match.
            return true;
        }


        protected override void LoadMap(SceneGraph scene)
        {

            d6.Unload2DScene();

            base.LoadMap(scene);
            


            // The sky dome sits at the origin, scaled by 100, drawn with the NoLighting technique
            // and with its alpha offset by -0.2; AlphaPriorityApply is called once the object is
            // configured.
            SceneObjet3D skyinter = new SceneObjet3D();
            skyinter.scenegraph = scene;
            skyinter.nom = "skydome";
            skyinter.modele = "Maps/sky";

            skyinter.position = Vector3.Zero;
            skyinter.scale = 100;

        
            skyinter.shaderTechnique = "NoLighting";
            skyinter.alphaAdd = -0.2f;
            scene.AlphaPriorityApply();
        }

        public override void OnDelete()
        {


        }

    }




    public static partial class xgame
    {


        /// <summary>
        /// bgscene holds the sky dome that Map1 loads, and mainscene holds the level itself;
        /// GameStart gives each its own view.
        /// </summary>
        public static SceneGraph bgscene;
        public static SceneGraph mainscene;
        public static SceneGraph guiscene;

        public static SceneView bgview;
        public static SceneView mainview;
        public static SceneView guiview;

      
        public static ShadowMap shadowmap1;

        public static Camera3D camera;



        /// <summary>
        /// Shared fullscreen fade sprite: every transition animates its alpha, and teinte sets its
        /// colour, black normally and white for EndSuccess.
        /// </summary>
        public static SceneObjet2D Fadetoblack;


  

        public static SceneObjet2D LoadingSprite;
        public static SceneObjet2D LoadingMessageSprite;
        public static SceneObjet2D Stage1Sprite;

        public static ContentManager ContentStatic;

        public static ContentManager MusicContent;

     

        public static bool KeyboardPlayer;

        public static Heros heros;


        /// <summary>
        /// When true, PlayMusic returns before changing currentMusic.
        /// </summary>
        public static bool noMusic = false;

        public static bool fullscreen = false;


        /// <summary>
        /// Name of the last track requested; PlayMusic ignores a repeat request for the same name.
        /// </summary>
        public static string currentMusic;
        public static Microsoft.Xna.Framework.Audio.Cue currentMusicCue;


        /// <summary>
        /// CleanupGlobals sets these level objects to null on each map load and on each return to
        /// the menu.
        /// </summary>
        public static SceneObjet3D safezone4;



        public static SceneObjet3D avion;
        public static ColSphere avionCollision;




        /// <summary>
        /// Input is blanked and the scene paused, then the fade goes to opaque over 300; MapLoad is
        /// handed to FadeAlpha together with the scene and the map.
        /// </summary>
        public static void ChangeMap(SceneGraph scene, Map map)
        {
            SetNoControle();
            scene.pause = true;



            Fadetoblack.FadeAlpha(300, 255, MapLoad, scene, map);
   
        }


        public static void ChangeMap(SceneGraph scene, Map map, int entrypoint)
        {
            // EntryPoint is stored before the shared change begins; MainMenu.StartGame passes 1.
            EntryPoint = entrypoint;
            ChangeMap(scene, map);
        }

        /// <summary>
        /// Immediate load with no fade, no CleanupGlobals and no chapter check; Map1 uses it for
        /// the background scene.
        /// </summary>
        public static void MapDirectLoad(SceneGraph scene, Map map)
        {
            scene.Unload(true);
            map.StartLoad(scene);
        }


        public static void MapLoad(SceneGraph scene, Map map)
        {
            // Alpha is set fully opaque so the screen stays covered while the scene is rebuilt.
            Fadetoblack.teinte.A = 255;

            CleanupGlobals();

            // The chapter persistence list is kept only between maps of the same chapter. For
            // example, loading Map1 ("meh") into a scene whose current chapter differs clears the
            // list.
            if (scene.currentChapter != map.Chapter)
            {
                d6.persistanceChapterList.Clear();
                d6.persistanceChapterList.TrimExcess();
            }

            scene.Unload(true);
            map.StartLoad(scene);

            // Forces a collection and a wait for finalizers after the old scene is unloaded, while
            // the screen is still covered.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Unpauses mainscene itself, not the scene argument; the two are the same object for
            // calls from MainMenu.StartGame.
            mainscene.pause = false;

            // StartMap runs after a delay of 20 and applies lighting, runs the map load callbacks
            // and fades in.
            d6.Schedule(20, StartMap);

        }


        public static void StartMap()
        {

            

            // Every NPC in IAlist, and the hero if one exists, gets these two light colours at
            // each level start.
            SetCharactersLightColor(new Vector3(0.3f, 0.3f, 0.3f), new Vector3(0.1f, 0.2f, 0.3f));
          
            mainscene.MapLoadCallbacks();
            
            Fadetoblack.FadeAlpha(500, 0);


        }


        public static void OnMainSceneLoad()
        {

          
            // Relinks the sky camera to the main camera after each main-scene load, as GameStart
            // does at startup.
            bgscene.defaultCam.LinkToCam(camera);


            foreach (Path path in pathDict.Values)
            {
                path.OnMapLoaded();
            }

        }


        public static void EndFail(SceneGraph scene)
        {
            scene.pause = true;
            // EndMessageFail does not use its map argument, so a blank Map is passed.
            Fadetoblack.FadeAlpha(700, 255, EndMessageFail, scene, new Map());
        }

        public static void EndMessageFail(SceneGraph scene, Map map)
        {


            // NPCs are cleared here because CleanupGlobals does not touch IAlist.
            IAlist.Clear();
            IAlist.TrimExcess();

            CleanupGlobals();

            // A fullscreen failure image at depth 0.5 is loaded through ContentStatic; the fade to
            // transparent reveals it, and EndMessage2 is scheduled 3000 later.
            SceneObjet2D FailText = new SceneObjet2D();
            FailText.ContentCustom = ContentStatic;
            FailText.image = "UIs/missionfailed";
            FailText.fullscreen = true;
            FailText.layerDepth = 0.5f;


            Fadetoblack.FadeAlpha(1000, 0);
            d6.Schedule(3000, () => { EndMessage2(scene); });

        }


        public static void EndSuccess(SceneGraph scene)
        {
           
            scene.pause = true;
            // A white tint at zero alpha makes this fade go to white instead of black; EndMessage2
            // sets the tint back to black.
            Fadetoblack.teinte = new Color(255,255,255,0);

            Fadetoblack.FadeAlpha(1400, 255, EndMessageSuccess, scene, new Map());




    }

    /// <summary>
    /// Follows the same sequence as EndMessageFail but shows the success image.
    /// </summary>
    public static void EndMessageSuccess(SceneGraph scene, Map map)
    {
        IAlist.Clear();
        IAlist.TrimExcess();


        CleanupGlobals();


        SceneObjet2D SuccessText = new SceneObjet2D();
        SuccessText.ContentCustom = ContentStatic;
        SuccessText.image = "UIs/missionaccomplished";
        SuccessText.fullscreen = true;
        SuccessText.layerDepth = 0.5f;


        Fadetoblack.FadeAlpha(1000, 0);

        d6.Schedule(3000, () => { EndMessage2(scene);  });



    }


        public static void EndMessage2(SceneGraph scene)
        {

            // Resetting to transparent black before fading to opaque makes the return to the menu
            // always pass through black, whatever tint was used before.
            Fadetoblack.teinte = new Color(0,0,0,0);
            Fadetoblack.FadeAlpha(350, 255, EndMessage3);

        }

        public static void EndMessage3()
        {
          
            // The result image is removed while the screen is opaque, and a new MainMenu then
            // rebuilds the title screen and its input bindings.
            d6.Unload2DScene();
            
            new MainMenu();


            Fadetoblack.FadeAlpha(350, 0);
        }


        /// <summary>
        /// Uses the same fade-out as ChangeMap, but runs GotoMainMenu afterwards instead of loading
        /// a map.
        /// </summary>
        public static void ReturnToMainMenu(SceneGraph scene)
        {

           
            
            SetNoControle();
            scene.pause = true;
            

            Fadetoblack.FadeAlpha(300, 255, () => { GotoMainMenu(scene); });



        }

        public static void GotoMainMenu(SceneGraph scene)
        {

            CleanupGlobals();


            scene.Unload(false);
            d6.Unload2DScene();
            new MainMenu();
            Fadetoblack.FadeAlpha(350, 0);


            // Logs the highest GC generation and the managed heap size; GetTotalMemory(true)
            // forces a collection before measuring.
            d6.echo(System.GC.MaxGeneration.ToString() + " " + System.GC.GetTotalMemory(true).ToString());



        }


        /// <summary>
        /// Clears the level references held in static fields; AfterUpdate checks heros for null, so
        /// hero updates stop once this has run.
        /// </summary>
        public static void CleanupGlobals()
        {

            nameModifier = "";


            heros = null;

            avion = null;
            avionCollision = null;

            safezone4 = null;

        }


        public static void BeforeUpdate()
        {
        }

        public static void AfterUpdate()
        {

            if (heros != null)
                heros.AfterUpdate();

        }

        public static void BeforeDraw()
        {
        }

        public static void AfterDraw()
        {
        }


        public static void GameStart()
        {

            // Returns without setting anything up while d6.awake is false.
            if (!d6.awake)
                return;

            d6.SetFixedFPS(0);
            // The NPC scheduler OnUpdate becomes the per-frame hook.
            d6.onUpdate = OnUpdate;


         
            bgscene = new SceneGraph();
            mainscene = new SceneGraph();
            mainscene.OnMapLoaded = OnMainSceneLoad;

        
            bgview = new SceneView(bgscene.defaultCam);
            mainview = new SceneView(mainscene.defaultCam); mainview.nom = "mainview";

        
            shadowmap1 = new ShadowMap(mainview);

            ContentStatic = new ContentManager(d6.ServiceProvider, "Content");

            MusicContent = new ContentManager(d6.ServiceProvider, "Content");

            d6.bloomTolerance = Vector3.One;


            // The main scene's default camera serves as the game camera: near 5, far 50000, field
            // of view 55 and orbit distance 900 on Z.
            camera = mainscene.defaultCam;
            camera.visionMin = 5;
            camera.visionMax = 50000;

            bgscene.defaultCam.LinkToCam(camera);

            camera.foV = 55;

            camera.orbitDistance.Z = 900;


            Fadetoblack = new SceneObjet2D();
            // Only this sprite is marked immortal, and the code goes on fading it after
            // d6.Unload2DScene calls.
            Fadetoblack.immortal = true;
            Fadetoblack.ContentCustom = ContentStatic;
            Fadetoblack.nom = "fade";
            Fadetoblack.image = "UIs/white";
            Fadetoblack.positionX = 0;
            Fadetoblack.positionY = 0;
            // A white image tinted by teinte and spanning 1920 by 1080; it starts black at alpha
            // 0, so it stays invisible until a fade runs.
            Fadetoblack.sizeX = 1920;
            Fadetoblack.sizeY = 1080;
            Fadetoblack.layerDepth = 0.0002f;
            Fadetoblack.teinte = new Color(0, 0, 0, 0);





            // The menu is created after Fadetoblack exists, because the start handlers lead into
            // ChangeMap, which fades that sprite.
            new MainMenu();

        }



        public static void SetCharactersLightColor(Vector3 light1color, Vector3 light2color)
        {

            foreach (NPC npc in IAlist)
            {
                npc.light1Color = light1color;
                npc.light2Color = light2color;
            }

            if (heros != null)
            {
                heros.light1Color = light1color;
                heros.light2Color = light2color;
            }
        }

        public static void PlayMusic(string musicName)
        {

            if (noMusic) return;
            // For example, a second PlayMusic("a") returns early, while PlayMusic("b") replaces
            // the track.
            if (musicName == currentMusic) return;

            currentMusic = musicName;

            if (XACT.EnableXACT)
            {

                // The returned cue is kept in currentMusicCue.
                currentMusicCue = XACT.musicStreamAudioBank.Play(musicName);

            
            }
            else
            {
                // MusicContent holds only music, so unloading it frees the previous song without
                // touching ContentStatic assets; the new song comes from the Musiques folder,
                // repeats, and plays at volume 0.4.
                MusicContent.Unload();
                MediaPlayer.Volume = 0.4f;
                MediaPlayer.Stop();
                MediaPlayer.IsRepeating = true;
                Song song = MusicContent.Load<Song>("Musiques/" + musicName);
  
                MediaPlayer.Play(song);
            }

        }


        public static bool LoadObjetsCommuns(ModelMesh mesh, SceneGraph scenegraph)
        {


            // Matching ignores case and works by prefix in the order below; the first match
            // creates the object and returns false. For example, "NPC_Guard2" becomes "npc_guard2"
            // and goes to create.NPC.
            string name = mesh.Name.ToLower();


            if (name.StartsWith("heros"))
            {
                create.Heros(scenegraph, mesh);

                 return false;

            }



            if (name.StartsWith("npc"))
            {

                create.NPC(scenegraph, mesh);
                return false;

            }

            if (name.StartsWith("path"))
            {

                create.Path(scenegraph, mesh);
                return false;

            }


            if (name.StartsWith("entry"))
            {


                create.HerosAtEntry(scenegraph, mesh);
                return false;
            }



            if (name.StartsWith("safezone"))
            {

                create.SafeZone(scenegraph, mesh);
                return false;

            }




            if (name.StartsWith("jump"))
            {

                create.JumpPickup(scenegraph, mesh);
                return false;

            }

            if (name.StartsWith("crawl"))
            {

                create.CrawlPickup(scenegraph, mesh);
                return false;

            }


            if (name.StartsWith("invis"))
            {

                create.InvisPickup(scenegraph, mesh);
                return false;

            }


            if (name.StartsWith("documents"))
            {
                create.DocPickup(scenegraph, mesh);

                return false;
            }

            if (name.StartsWith("avion"))
            {
               create.Avion(scenegraph,mesh);

               return false;
            }

            if (name.StartsWith("fall"))
            {
                var fallEvent = create.EventBox(mesh, scenegraph , null);

                // The trigger fires once: the callback removes itself and turns off collision
                // before making the hero fall; heros is read when the trigger fires, not when the
                // mesh loads.
                fallEvent.onEventCollisionCallback = (val) => 
                {
                    fallEvent.onEventCollisionCallback = null;
                    fallEvent.collisionON = false;

                    heros.Fall();


                };

                return false;
            }


            // Any unmatched mesh returns true.
            return true;
        }




        /// <summary>
        /// Rebinds every button, trigger and stick axis of all four pads to d6.noFunc; keyboard
        /// bindings are left as they are.
        /// </summary>
        public static void SetNoControle()
        {

            d6.pad1_A = d6.noFunc;
            d6.pad1_B = d6.noFunc;
            d6.pad1_X = d6.noFunc;
            d6.pad1_Y = d6.noFunc;
            d6.pad1_Start = d6.noFunc;
            d6.pad1_Back = d6.noFunc;
            d6.pad1_BigButton = d6.noFunc;
            d6.pad1_LeftStickButton = d6.noFunc;
            d6.pad1_RightStickButton = d6.noFunc;
            d6.pad1_DPadDown = d6.noFunc;
            d6.pad1_DPadLeft = d6.noFunc;
            d6.pad1_DPadRight = d6.noFunc;
            d6.pad1_DPadUp = d6.noFunc;
            d6.pad1_LeftShoulder = d6.noFunc;
            d6.pad1_RightShoulder = d6.noFunc;
            d6.pad1_LeftTrig = d6.noFunc;
            d6.pad1_RightTrig = d6.noFunc;
            d6.pad1_LeftStickX = d6.noFunc;
            d6.pad1_LeftStickY = d6.noFunc;
            d6.pad1_RightStickX = d6.noFunc;
            d6.pad1_RightStickY = d6.noFunc;

            d6.pad2_A = d6.noFunc;
            d6.pad2_B = d6.noFunc;
            d6.pad2_X = d6.noFunc;
            d6.pad2_Y = d6.noFunc;
            d6.pad2_Start = d6.noFunc;
            d6.pad2_Back = d6.noFunc;
            d6.pad2_BigButton = d6.noFunc;
            d6.pad2_LeftStickButton = d6.noFunc;
            d6.pad2_RightStickButton = d6.noFunc;
            d6.pad2_DPadDown = d6.noFunc;
            d6.pad2_DPadLeft = d6.noFunc;
            d6.pad2_DPadRight = d6.noFunc;
            d6.pad2_DPadUp = d6.noFunc;
            d6.pad2_LeftShoulder = d6.noFunc;
            d6.pad2_RightShoulder = d6.noFunc;
            d6.pad2_LeftTrig = d6.noFunc;
            d6.pad2_RightTrig = d6.noFunc;
            d6.pad2_LeftStickX = d6.noFunc;
            d6.pad2_LeftStickY = d6.noFunc;
            d6.pad2_RightStickX = d6.noFunc;
            d6.pad2_RightStickY = d6.noFunc;


            d6.pad3_A = d6.noFunc;
            d6.pad3_B = d6.noFunc;
            d6.pad3_X = d6.noFunc;
            d6.pad3_Y = d6.noFunc;
            d6.pad3_Start = d6.noFunc;
            d6.pad3_Back = d6.noFunc;
            d6.pad3_BigButton = d6.noFunc;
            d6.pad3_LeftStickButton = d6.noFunc;
            d6.pad3_RightStickButton = d6.noFunc;
            d6.pad3_DPadDown = d6.noFunc;
            d6.pad3_DPadLeft = d6.noFunc;
            d6.pad3_DPadRight = d6.noFunc;
            d6.pad3_DPadUp = d6.noFunc;
            d6.pad3_LeftShoulder = d6.noFunc;
            d6.pad3_RightShoulder = d6.noFunc;
            d6.pad3_LeftTrig = d6.noFunc;
            d6.pad3_RightTrig = d6.noFunc;
            d6.pad3_LeftStickX = d6.noFunc;
            d6.pad3_LeftStickY = d6.noFunc;
            d6.pad3_RightStickX = d6.noFunc;
            d6.pad3_RightStickY = d6.noFunc;


            d6.pad4_A = d6.noFunc;
            d6.pad4_B = d6.noFunc;
            d6.pad4_X = d6.noFunc;
            d6.pad4_Y = d6.noFunc;
            d6.pad4_Start = d6.noFunc;
            d6.pad4_Back = d6.noFunc;
            d6.pad4_BigButton = d6.noFunc;
            d6.pad4_LeftStickButton = d6.noFunc;
            d6.pad4_RightStickButton = d6.noFunc;
            d6.pad4_DPadDown = d6.noFunc;
            d6.pad4_DPadLeft = d6.noFunc;
            d6.pad4_DPadRight = d6.noFunc;
            d6.pad4_DPadUp = d6.noFunc;
            d6.pad4_LeftShoulder = d6.noFunc;
            d6.pad4_RightShoulder = d6.noFunc;
            d6.pad4_LeftTrig = d6.noFunc;
            d6.pad4_RightTrig = d6.noFunc;
            d6.pad4_LeftStickX = d6.noFunc;
            d6.pad4_LeftStickY = d6.noFunc;
            d6.pad4_RightStickX = d6.noFunc;
            d6.pad4_RightStickY = d6.noFunc;

        }






    }
}
