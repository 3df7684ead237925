/*
 * Holds the game's global state in static fields and sequences startup, map changes and the ending
 * screens. GameStart builds the scenes, views, camera and a full-screen overlay tinted
 * transparent, and every transition here animates that overlay's alpha. A map change pauses the
 * scene and fades the overlay to opaque; MapLoad then clears per-map state and starts loading, and
 * scheduled InitMap and StartMap calls unpause, run map-load callbacks and fade back in. The
 * ending paths unload the map, show a fullscreen image, fade in, and after a delay fade out to the
 * main menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Griffon;

namespace LDgame
{
    public static class ldgame
    {
        //griffon componants
        public static SceneGraph bgscene;
        public static SceneGraph mainscene;
        public static SceneGraph guiscene;
        public static SceneView bgview;
        public static SceneView mainview;
        public static SceneView guiview;
        public static ShadowMap shadowmap1;

        //LdGame additions
        public static Camera3D camera; //camera principale
        public static SceneObjet2D fadetoblack;
        public static ContentManager ContentStatic;
        public static bool KeyboardPlayer;
        public static SceneObjet3D ecran;
        /// <summary>
        /// Set by the create.Heros helpers and cleared in MapLoad and EndMap; NPC.OnUpdate reads
        /// its center each frame.
        /// </summary>
        public static Heros heros;
        public static int IAnum = 0;
        /// <summary>
        /// Filled by NPC.Init and cleared in MapLoad and EndMap before another map is loaded.
        /// </summary>
        public static List<NPC> moblist = new List<NPC>();
        /// <summary>
        /// Entry number that create.HerosAtEntry must match; while it is 0 no entry mesh creates
        /// the hero, since entry 0 is rejected there.
        /// </summary>
        public static int EntryPoint = 0;

        public static void BeforeUpdate()
        {
        }

        public static void AfterUpdate()
        {
        }

        public static void BeforeDraw()
        {
        }

        public static void AfterDraw()
        {
        }

        /// <summary>
        /// Hooked as d6.onUpdate in GameStart; it only returns early while the main scene is
        /// paused.
        /// </summary>
        public static void OnUpdate()
        {
            if (mainscene.pause == true)
            {
                return;
            }
        }

        /// <summary>
        /// Does nothing unless d6.awake is true. The scenes must exist before their default cameras
        /// feed the views and the shadow map, and ContentStatic must exist before the overlay is
        /// given it as its content.
        /// </summary>
        public static void GameStart()
        {
            if (d6.awake==false) return;
            d6.SetFixedFPS(0);
            d6.onUpdate = OnUpdate;

            //init Scenes
            bgscene = new SceneGraph();
            mainscene = new SceneGraph();
            // OnMainSceneLoad re-links the background camera each time a main map finishes
            // loading.
            mainscene.OnMapLoaded = OnMainSceneLoad;

            //init Views
            bgview = new SceneView(bgscene.defaultCam);
            mainview = new SceneView(mainscene.defaultCam);
            mainview.nom = "mainview";

            //ombrage
            shadowmap1 = new ShadowMap(mainview); //la 1ere vue pour porter l'ombrage

            ContentStatic = new ContentManager(d6.ServiceProvider, "Content");

            //Camera
            camera = mainscene.defaultCam;
            camera.visionMax = 1000000;
            camera.foV = 80;
            camera.orbitDistance.Z = 400;
            //Lier une autre cam a la camera principale (ratio identique)
            bgscene.defaultCam.LinkToCam(camera);

            //Fadetoblack
            fadetoblack = new SceneObjet2D();
            fadetoblack.immortal = true;
            fadetoblack.ContentCustom = ContentStatic;
            fadetoblack.nom = "fade";
            fadetoblack.image = "UIs/white";
            fadetoblack.positionX = 0;
            fadetoblack.positionY = 0;
            // The overlay is a large white image at the origin tinted black with alpha 0, so it
            // starts invisible and each FadeAlpha toward 255 darkens it; its layerDepth 0.0002
            // keeps it apart from the 0.5 used by the end images.
            fadetoblack.sizeX = 8000;
            fadetoblack.sizeY = 8000;
            fadetoblack.layerDepth = 0.0002f;
            fadetoblack.teinte = new Color(0,0,0,0);

            new MainMenu();

            // Forces a collection and waits for finalizers after setup; the echo reports the
            // highest GC generation and total memory, GetTotalMemory(true) collecting again before
            // measuring.
            GC.Collect();
            GC.WaitForPendingFinalizers(); //bloque thread jusqu'a nettoyage memoire

            d6.echo(GC.MaxGeneration.ToString() + " " + GC.GetTotalMemory(true).ToString());
        }

        /// <summary>
        /// Points every keyboard, mouse-click and gamepad handler for pads 1 to 4 at d6.noFunc, so
        /// any later input setup must reassign each handler it needs.
        /// </summary>
        public static void SetNoControle()
        {
            d6.keyboard_up = d6.noFunc;
            d6.keyboard_down = d6.noFunc;
            d6.keyboard_left = d6.noFunc;
            d6.keyboard_right = d6.noFunc;
            d6.keyboard_enter = d6.noFunc;
            d6.keyboard_esc = d6.noFunc;
            d6.mouse_click = d6.noFunc;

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
            d6.pad4_RightStickY= d6.noFunc;
        }

        /// <summary>
        /// Called per mesh while loading a map: lower-cased names starting with heros, mob or entry
        /// become objects and return false, any other mesh returns true for the caller to handle.
        /// Prefixes are tested in that order, so a name starting with heros never reaches the later
        /// checks.
        /// </summary>
        public static bool LoadObjetsCommuns(ModelMesh mesh, SceneGraph scenegraph)
        {
            string nom = mesh.Name.ToLower();

            if (nom.StartsWith("heros"))
            {
                create.Heros(scenegraph, mesh);
                return false;
            }

            if (nom.StartsWith("mob"))
            {
                create.Mob(scenegraph, mesh);
                return false;
            }
            
            if (nom.StartsWith("entry"))
            {
                create.HerosAtEntry(scenegraph, mesh);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The scene is paused before the 350 fade to opaque, and MapLoad is passed as the fade
        /// callback together with scene and map.
        /// </summary>
        public static void ChangeMap(SceneGraph scene, Map map)
        {
            scene.pause = true;

            //vers noir
            fadetoblack.FadeAlpha(350, 255, MapLoad, scene, map);
        }

        /// <summary>
        /// EntryPoint is set first so create.HerosAtEntry sees it while the new map's meshes are
        /// loaded.
        /// </summary>
        public static void ChangeMap(SceneGraph scene, Map map, int entrypoint)
        {
            EntryPoint = entrypoint;
            ChangeMap(scene, map);
        }

        /// <summary>
        /// Unloads and loads at once, with no fade, pause, list clearing or scheduled follow-up.
        /// </summary>
        public static void MapDirectLoad(SceneGraph scene, Map map)
        {
            scene.Unload(true);
            map.StartLoad(scene);
        }

        /// <summary>
        /// Forces the overlay fully opaque, then drops the hero, ecran and mob list so the new map
        /// rebuilds them; persistanceChapterList is cleared only when the map belongs to a
        /// different chapter than the scene's current one. After unload and StartLoad, InitMap is
        /// scheduled 50 later, and loadwatch runs from here until InitMap.
        /// </summary>
        public static void MapLoad(SceneGraph scene, Map map)
        {
            d6.loadwatch.Start();
            fadetoblack.teinte.A = 255;
            heros = null;
            ecran = null;
            moblist.Clear();
            moblist.TrimExcess();

            if (scene.currentChapter != map.Chapter)
            {
                d6.persistanceChapterList.Clear();
                d6.persistanceChapterList.TrimExcess();
            }

            scene.Unload(true);
            map.StartLoad(scene);
            d6.Schedule(50, InitMap);
        }

        /// <summary>
        /// Stops and resets the load stopwatch and unpauses mainscene, whichever scene ChangeMap
        /// was given, then schedules StartMap 300 later so the scene runs briefly behind the opaque
        /// overlay before the map-load callbacks.
        /// </summary>
        public static void InitMap()
        {
            d6.loadwatch.Stop();
            d6.loadwatch.Reset();
            mainscene.pause = false;

            d6.Schedule(300, StartMap);
        }

        /// <summary>
        /// Runs the main scene's map-load callbacks, logs memory as GameStart does, and fades the
        /// overlay back to transparent over 600.
        /// </summary>
        public static void StartMap()
        {
            mainscene.MapLoadCallbacks();

            d6.echo(GC.MaxGeneration.ToString() + " " + GC.GetTotalMemory(true).ToString());
            fadetoblack.FadeAlpha(600, 0);
        }

        /// <summary>
        /// Assigned to mainscene.OnMapLoaded in GameStart.
        /// </summary>
        public static void OnMainSceneLoad()
        {
            bgscene.defaultCam.LinkToCam(camera);
        }

        //------------- Fermeture du jeu ------------
        public static void EndGameA(SceneGraph scene)
        {
            // Path A skips the fade to opaque: the scene is paused and EndMessage runs right away.
            scene.pause = true;
            EndMessage(scene, new Map());
        }

        /// <summary>
        /// Shared ending step: EndMap unloads the scene, a fullscreen image is added at layerDepth
        /// 0.5, the overlay fades to transparent over 2000, and EndMessage2 is scheduled 10000
        /// later.
        /// </summary>
        public static void EndMessage(SceneGraph scene, Map map)
        {
            EndMap(scene);

            SceneObjet2D exemple = new SceneObjet2D();
            exemple.ContentCustom = ContentStatic;
            exemple.image = "UIs/endA";
            exemple.fullscreen = true;
            exemple.layerDepth = 0.5f;

            fadetoblack.FadeAlpha(2000, 0);
            d6.Schedule(10000, delegate { EndMessage2(scene); });
        }

        public static void EndMessage2(SceneGraph scene)
        {
            // Resetting the tint to transparent black undoes the white tint of path C and starts
            // the fade from alpha 0, so the return to the menu always passes through black.
            fadetoblack.teinte = new Color(0, 0, 0, 0);
            fadetoblack.FadeAlpha(350, 255, EndMessage3);
        }

        public static void EndMessage3()
        {
            // With the overlay opaque, the 2D scene is unloaded and a new main menu is created
            // before fading back in over 350.
            d6.Unload2DScene();
            new MainMenu();
            fadetoblack.FadeAlpha(350, 0);
        }

        //----------------------- version B---------------
        public static void EndGameB(SceneGraph scene)
        {
            // Path B fades to opaque over 1000 before EndMessageB shows the endB image; the rest
            // matches path A.
            scene.pause = true;
            fadetoblack.FadeAlpha(1000, 255, EndMessageB, scene, new Map());
        }

        public static void EndMessageB(SceneGraph scene, Map map)
        {
            EndMap(scene);

            SceneObjet2D exemple = new SceneObjet2D();
            exemple.ContentCustom = ContentStatic;
            exemple.image = "UIs/endB";
            exemple.fullscreen = true;
            exemple.layerDepth = 0.5f;

            fadetoblack.FadeAlpha(2000, 0);
            d6.Schedule(10000, delegate { EndMessage2(scene); });
        }

        // ------------------ version C -----------------------
        public static void EndGameC(SceneGraph scene)
        {
            scene.pause = true;
            // Path C tints the overlay transparent white, so its fade goes to white instead of
            // black; EndMessage2 restores black later.
            fadetoblack.teinte = new Color(255,255,255,0);
            fadetoblack.FadeAlpha(1000, 255, EndMessageC, scene, new Map());
        }

        public static void EndMessageC(SceneGraph scene, Map map)
        {
            EndMap(scene);

            SceneObjet2D exemple = new SceneObjet2D();
            exemple.ContentCustom = ContentStatic;
            exemple.image = "UIs/endC";
            exemple.fullscreen = true;
            exemple.layerDepth = 0.5f;

            fadetoblack.FadeAlpha(2000, 0);
            d6.Schedule(10000, delegate { EndMessage2(scene); });
        }

        // ------------------ version D -----------------------
        public static void EndGameD(SceneGraph scene)
        {
            scene.pause = true;
            // Path D is the short variant: a 700 fade to opaque, a 1000 fade-in and EndMessage2
            // after 4000 instead of 10000.
            fadetoblack.FadeAlpha(700, 255, EndMessageD, scene, new Map());
        }

        public static void EndMessageD(SceneGraph scene, Map map)
        {
            EndMap(scene);

            SceneObjet2D exemple = new SceneObjet2D();
            exemple.ContentCustom = ContentStatic;
            exemple.image = "UIs/endD";
            exemple.fullscreen = true;
            exemple.layerDepth = 0.5f;

            fadetoblack.FadeAlpha(1000, 0);
            d6.Schedule(4000, delegate { EndMessage2(scene); });
        }

        /// <summary>
        /// Drops the hero and mob list as MapLoad does, then unloads the scene; ecran is not reset
        /// here.
        /// </summary>
        public static void EndMap(SceneGraph scene)
        {
            heros = null;
            moblist.Clear();
            moblist.TrimExcess();
            scene.Unload(true);
        }
    }
}
