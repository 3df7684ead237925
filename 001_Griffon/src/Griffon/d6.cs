/*
 * Runs a static game-engine core. It owns the graphics device, the shared render targets and
 * post-processing shaders, the per-frame clock, a delayed-call scheduler, and keyboard, mouse and
 * four-gamepad input that it polls and passes on through replaceable delegates. The host calls
 * awakening once from its load step, then Update and Draw every frame. Update advances the scaled
 * totalTime, fires due schedules, turns input changes into delegate calls, runs onUpdate, then
 * updates scene graphs, 2D objects and GUIs. Draw renders shadows, then scene views into a colour
 * and motion target pair, runs bloom, motion blur and the final combine into FinalTarget, overlays
 * 2D sprites, and stretches FinalTarget to the back buffer; Unload2DScene and QuitClean tear
 * scenes down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Griffon

{
    public static class d6
    {
        /// <summary>
        /// Platform flag read by awakening: when true it picks a gamma correction of 1.2 and
        /// creates the avatar base animation. Being readonly and false, those branches are not
        /// taken at run time.
        /// </summary>
        public static readonly bool XBOX = false;

        public static bool testFrame = false;

        public static int mountCalls = 0;
        public static int colNum = 0;
        public static int objID = 0;

        public static Random random = new Random();
        public static bool noSound = false;

        #region "Game Variables" //*******************************************************************************************************


        /// <summary>
        /// Backing store for timeScale. Update multiplies each frame's elapsed time by it, so 1.0
        /// is real time, 0.5 is half speed and 0 freezes totalTime and with it every pending
        /// schedule.
        /// </summary>
        private static float d6TimeScale = 1.0f;

        /// <summary>
        /// Length in seconds of the current frame after scaling and clamping. Update overwrites it
        /// every frame and SetFixedFPS sets it from the target step, so the initial value only
        /// matters before the first Update.
        /// </summary>
        public static float updateTime = 0.0166667f;

        /// <summary>
        /// Last positive rate passed to SetFixedFPS; a zero or negative call leaves it unchanged.
        /// </summary>
        public static float fixedUpdateFPS = 1.0f; // FPS
        /// <summary>
        /// Also the starting capacity of both scheduler lists; the lists still grow past it when
        /// more entries are live.
        /// </summary>
        const int maxSched = 100;  // le nombre Max de shedule que l'on peut mettre dans la liste

        /// <summary>
        /// Not refreshed by Update or SetFixedFPS, so it keeps 16.6667 ms while updateTime follows
        /// the real frame.
        /// </summary>
        public static float updateTimeMS = 16.6667f;

        /// <summary>
        /// Debug switch: when true, echo prints and stores its text, Update recomputes fpsString
        /// once a second, and Draw shows fpsString and stringOutput near the top-left corner.
        /// </summary>
        public static bool stringInfos = false;
        /// <summary>
        /// Last text passed to echo while stringInfos is on; Draw shows it at (100,70).
        /// </summary>
        public static string stringOutput = "0"; 
        /// <summary>
        /// Number of frames drawn during the last full second, as text; Update sets it from
        /// framecount.
        /// </summary>
        public static string fpsString = "0";

        public static GraphicsDevice GraphicsDevice;
        public static GraphicsDeviceManager GraphicsDeviceManager;

        public static SpriteBatch SpriteBatch;

        public static TimeSpan totalTime;
        public static bool awake = false;
        public static float realFPS;
        public static TimeSpan frameTime;
        public static SpriteFont defaultFont;
        public static SpriteFont defaultFont16;
        /// <summary>
        /// Draw calls counted since the last fpsString refresh; Draw increments it and Update
        /// resets it to zero once a full second has gathered.
        /// </summary>
        static int framecount;
        /// <summary>
        /// Real, unscaled time gathered since the last fpsString refresh; it only advances while
        /// stringInfos is true.
        /// </summary>
        static TimeSpan timeSinceLastUpdate;

        // Sort objects by non increasing distance to camera.
        internal static AlphaCameraComparer alphaCameraComparer = new AlphaCameraComparer();
        // Sort objects by non decreasing priority.
        internal static AlphaPriorityComparer alphaPriorityComparer = new AlphaPriorityComparer();
        // Sort particles by non increasing distance to camera.
        internal static AlphaParticleComparer alphaParticleComparer =
            new AlphaParticleComparer();

        internal static Vector3 alphaCameraPosition;

        public static Texture2D shadowTexture;

        /// <summary>
        /// Back-buffer-sized rectangle that FinalTarget is stretched into at the end of Draw.
        /// awakening fixes it, so it keeps the preferred back-buffer size of that moment.
        /// </summary>
        internal static Rectangle FinalRectangle;
        /// <summary>
        /// Full area of the glow, blur and combine targets, 480x270 by default. This keeps the 16:9
        /// shape of the 1024x576 render size at a smaller size for the blur passes.
        /// </summary>
        internal static Rectangle PostRectangle;
        /// <summary>
        /// Size of MainRenderTarget, MotionTarget, GUITarget and MainBlurRenderTarget. It must be
        /// set before awakening, which builds the targets from it.
        /// </summary>
        public static int RenderResX = 1024;
        public static int RenderResY = 576;
        /// <summary>
        /// Destination for the full-screen passes into MainBlurRenderTarget and FinalTarget and for
        /// fullscreen 2D sprites. It is built from GuiResX and GuiResY, which match RenderResX and
        /// RenderResY by default, so those copies are one to one.
        /// </summary>
        internal static Rectangle RenderRectangle;
        public static int GuiResX = 1024; 
        public static int GuiResY = 576; 
        /// <summary>
        /// Viewport sized GuiResX by GuiResY that From2Dto3DPosition and From3Dto2DPosition project
        /// through, so their 2D coordinates are in that space rather than in back-buffer pixels.
        /// </summary>
        public static Viewport RenderViewport; 
        /// <summary>
        /// Colour target that scene views draw into, bound together with MotionTarget; it has a
        /// 24-bit depth buffer and BaseAALevel multisampling.
        /// </summary>
        internal static RenderTarget2D MainRenderTarget;
        internal static RenderTarget2D MainBlurRenderTarget;
        internal static AAmode AntiAliasMode;
        /// <summary>
        /// Multisample count for MainRenderTarget and MotionTarget. awakening reads it only when it
        /// creates them, so later changes have no effect on existing targets.
        /// </summary>
        public static int BaseAALevel = 0;
        internal static QuadRenderer quadRender = new QuadRenderer(); 
        /// <summary>
        /// Second output bound while scenes draw. Its HalfVector2 format holds two half-precision
        /// values per pixel, and DrawPostEffect binds it to texture slot 1 for the motion-blur
        /// pass.
        /// </summary>
        internal static RenderTarget2D MotionTarget; 

        public static int PostResX = 480;
        public static int PostResY = 270;
        internal static RenderTarget2D PostTarget1;
        internal static RenderTarget2D PostTarget2;
        internal static RenderTarget2D GUITarget;
        internal static RenderTarget2D FinalTarget;
        /// <summary>
        /// Index, 0 to 2, of the GlowTargets entry written this frame. DrawPostEffect advances it
        /// once per unpaused frame and wraps 2 back to 0.
        /// </summary>
        internal static int currentGlowTarget;
        /// <summary>
        /// Three rotating glow buffers in the compact Bgr565 format at post resolution. The one
        /// written this frame is drawn while the other two, which hold the glow of the two frames
        /// before, sit in texture slots 1 and 2.
        /// </summary>
        internal static RenderTarget2D[] GlowTargets = new RenderTarget2D[3];
        internal static Effect BlurEffectX;
        internal static Effect BlurEffectY;
        internal static Effect MotionEffect;
        internal static Effect CombineEffect;
        internal static Effect GlowEffect;
        internal static Effect ShadowFilterEffect;
        internal static Effect AAEffect;

        // Store the quantity used for Gaussian blur
        internal static float bloomQuantity = 2;

        /// <summary>
        /// Fifteen normalised weights and texture-coordinate offsets for the horizontal blur pass;
        /// SetGaussianEffectParameters rebuilds them and they are pushed into BlurEffectX.
        /// </summary>
        internal static float[] sampleWeightsX;
        internal static Vector2[] sampleOffsetsX;
        /// <summary>
        /// Same fifteen taps for the vertical pass, stepped along Y and pushed into BlurEffectY.
        /// </summary>
        internal static float[] sampleWeightsY;
        internal static Vector2[] sampleOffsetsY;

        /// <summary>
        /// Cached copies of the values last pushed into GlowEffect by the bloomTolerance and
        /// bloomFactor setters. They stay zero until those setters run, because nothing here reads
        /// them back from the shader.
        /// </summary>
        private static Vector3 d6BloomTolerance;
        private static Vector3 d6BloomFactor;

        /// <summary>
        /// When true, DrawPostEffect skips glow extraction, both blur passes and motion blur. The
        /// final combine then reuses MainBlurRenderTarget and PostTarget1 without redrawing them
        /// this frame.
        /// </summary>
        public static bool pauseBloom = false;
        public static Stopwatch stopwatch = new Stopwatch();
        public static Stopwatch loadwatch = new Stopwatch();
        #endregion

        #region "Avatar Variables" //*******************************************************************************************************
        internal static AvatarBaseAnime avatarBaseAnimation;
        #endregion

        #region "Liste persistance" //*******************************************************************************************************
        public static Dictionary<string, BaseObjet> ListNoms = new Dictionary<string, BaseObjet>();
        public static List<string> persistanceMainList = new List<string>();
        public static List<string> persistanceChapterList = new List<string>();
        #endregion

        #region "Listes Globales" //*******************************************************************************************************

        // Liste des vues
        public static List<SceneView> SceneViewSet = new List<SceneView>();

        // Liste des scenegraph
        public static List<SceneGraph> SceneGraphSet = new List<SceneGraph>();

        // Liste des objets 2D
        public static List<SceneObjet2D> Set2D = new List<SceneObjet2D>();

        // liste des GUI
        public static List<GUI> SetGui2D = new List<GUI>();

        // Liste des objets a detruire au changement d'ecran
        public static List<IDeletable> SetClear2D = new List<IDeletable>();  

        #endregion
        
        /// <summary>
        /// Set by awakening. SetFixedFPS reads it, so calling SetFixedFPS earlier dereferences
        /// null.
        /// </summary>
        public static Game game;
        public static ContentManager Content;
        /// <summary>
        /// Content manager for 2D scene assets; Unload2DScene unloads everything loaded through it.
        /// </summary>
        public static ContentManager Content2D;
        /// <summary>
        /// Separate manager for the post-processing shaders, so unloading Content2D leaves them
        /// loaded.
        /// </summary>
        public static ContentManager ContentStatic;
        public static IServiceProvider ServiceProvider;

        /// <summary>
        /// Game-supplied per-frame hook. Update calls it after the scheduler and input dispatch and
        /// before the scene graphs, and skips it while it is null.
        /// </summary>
        public static voidMod onUpdate;

        #region "Controle" //*******************************************************************************************************

        public static GamePadState padStateP1;
        /// <summary>
        /// Previous-frame pad states start as default values, with every button released and the
        /// sticks centred, so the first poll after a press reports it as a new press.
        /// </summary>
        public static GamePadState padOldStateP1 = new GamePadState();
        public static GamePadState padStateP2;
        public static GamePadState padOldStateP2 = new GamePadState();
        public static GamePadState padStateP3;
        public static GamePadState padOldStateP3 = new GamePadState();
        public static GamePadState padStateP4;
        public static GamePadState padOldStateP4 = new GamePadState();

        public static KeyboardState keyState;
        public static KeyboardState keyOldState = new KeyboardState();

        public static MouseState mouseState;
        public static MouseState mouseOldState = new MouseState();
        /// <summary>
        /// Pointer offset from the viewport centre at the last mouse change. While
        /// activateMouseMove recentres the cursor, this is the movement since the previous change.
        /// </summary>
        public static Vector2 mouseMove;

        /// <summary>
        /// Pad indices polled for each player slot; reassigning one routes that physical pad to the
        /// slot's pad callbacks.
        /// </summary>
        public static PlayerIndex player1 = PlayerIndex.One;
        public static PlayerIndex player2 = PlayerIndex.Two;
        public static PlayerIndex player3 = PlayerIndex.Three;
        public static PlayerIndex player4 = PlayerIndex.Four;

        /// <summary>
        /// Button callbacks receive true on the poll where the button goes down and false on the
        /// poll where it comes up. They start as the empty noFunc, so dispatch needs no null check;
        /// assigning null makes controleUpdate throw on the next edge.
        /// </summary>
        public static voidModBool pad1_A = new voidModBool(d6.noFunc);
        public static voidModBool pad1_B = new voidModBool(d6.noFunc);
        public static voidModBool pad1_X = new voidModBool(d6.noFunc);
        public static voidModBool pad1_Y = new voidModBool(d6.noFunc);
        public static voidModBool pad1_Start = new voidModBool(d6.noFunc);
        public static voidModBool pad1_Back = new voidModBool(d6.noFunc);
        public static voidModBool pad1_BigButton = new voidModBool(d6.noFunc);
        public static voidModBool pad1_LeftShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad1_RightShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad1_LeftStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad1_RightStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad1_DPadDown = new voidModBool(d6.noFunc);
        public static voidModBool pad1_DPadLeft = new voidModBool(d6.noFunc);
        public static voidModBool pad1_DPadRight = new voidModBool(d6.noFunc);
        public static voidModBool pad1_DPadUp = new voidModBool(d6.noFunc);
        /// <summary>
        /// Trigger and stick callbacks receive the new axis value whenever it differs from the
        /// previous poll; stick X values arrive negated.
        /// </summary>
        public static voidModFloat pad1_LeftTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad1_RightTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad1_LeftStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad1_LeftStickY = new voidModFloat(d6.noFunc);
        public static voidModFloat pad1_RightStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad1_RightStickY = new voidModFloat(d6.noFunc);


        public static voidModBool pad2_A = new voidModBool(d6.noFunc);
        public static voidModBool pad2_B = new voidModBool(d6.noFunc);
        public static voidModBool pad2_X = new voidModBool(d6.noFunc);
        public static voidModBool pad2_Y = new voidModBool(d6.noFunc);
        public static voidModBool pad2_Start = new voidModBool(d6.noFunc);
        public static voidModBool pad2_Back = new voidModBool(d6.noFunc);
        public static voidModBool pad2_BigButton = new voidModBool(d6.noFunc);
        public static voidModBool pad2_LeftShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad2_RightShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad2_LeftStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad2_RightStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad2_DPadDown = new voidModBool(d6.noFunc);
        public static voidModBool pad2_DPadLeft = new voidModBool(d6.noFunc);
        public static voidModBool pad2_DPadRight = new voidModBool(d6.noFunc);
        public static voidModBool pad2_DPadUp = new voidModBool(d6.noFunc);
        public static voidModFloat pad2_LeftTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad2_RightTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad2_LeftStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad2_LeftStickY = new voidModFloat(d6.noFunc);
        public static voidModFloat pad2_RightStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad2_RightStickY = new voidModFloat(d6.noFunc);

        public static voidModBool pad3_A = new voidModBool(d6.noFunc);
        public static voidModBool pad3_B = new voidModBool(d6.noFunc);
        public static voidModBool pad3_X = new voidModBool(d6.noFunc);
        public static voidModBool pad3_Y = new voidModBool(d6.noFunc);
        public static voidModBool pad3_Start = new voidModBool(d6.noFunc);
        public static voidModBool pad3_Back = new voidModBool(d6.noFunc);
        public static voidModBool pad3_BigButton = new voidModBool(d6.noFunc);
        public static voidModBool pad3_LeftShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad3_RightShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad3_LeftStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad3_RightStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad3_DPadDown = new voidModBool(d6.noFunc);
        public static voidModBool pad3_DPadLeft = new voidModBool(d6.noFunc);
        public static voidModBool pad3_DPadRight = new voidModBool(d6.noFunc);
        public static voidModBool pad3_DPadUp = new voidModBool(d6.noFunc);
        public static voidModFloat pad3_LeftTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad3_RightTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad3_LeftStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad3_LeftStickY = new voidModFloat(d6.noFunc);
        public static voidModFloat pad3_RightStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad3_RightStickY = new voidModFloat(d6.noFunc);

        public static voidModBool pad4_A = new voidModBool(d6.noFunc);
        public static voidModBool pad4_B = new voidModBool(d6.noFunc);
        public static voidModBool pad4_X = new voidModBool(d6.noFunc);
        public static voidModBool pad4_Y = new voidModBool(d6.noFunc);
        public static voidModBool pad4_Start = new voidModBool(d6.noFunc);
        public static voidModBool pad4_Back = new voidModBool(d6.noFunc);
        public static voidModBool pad4_BigButton = new voidModBool(d6.noFunc);
        public static voidModBool pad4_LeftShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad4_RightShoulder = new voidModBool(d6.noFunc);
        public static voidModBool pad4_LeftStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad4_RightStickButton = new voidModBool(d6.noFunc);
        public static voidModBool pad4_DPadDown = new voidModBool(d6.noFunc);
        public static voidModBool pad4_DPadLeft = new voidModBool(d6.noFunc);
        public static voidModBool pad4_DPadRight = new voidModBool(d6.noFunc);
        public static voidModBool pad4_DPadUp = new voidModBool(d6.noFunc);
        public static voidModFloat pad4_LeftTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad4_RightTrig = new voidModFloat(d6.noFunc);
        public static voidModFloat pad4_LeftStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad4_LeftStickY = new voidModFloat(d6.noFunc);
        public static voidModFloat pad4_RightStickX = new voidModFloat(d6.noFunc);
        public static voidModFloat pad4_RightStickY = new voidModFloat(d6.noFunc);

        /// <summary>
        /// Keyboard callbacks, each fed by several keys: up by Up, Z and W; down by Down and S;
        /// left by Left, Q and A; right by Right and D; ctrl by either Control key.
        /// </summary>
        public static voidModBool keyboard_up = new voidModBool(d6.noFunc);
        public static voidModBool keyboard_down = new voidModBool(d6.noFunc);
        public static voidModBool keyboard_left = new voidModBool(d6.noFunc);
        public static voidModBool keyboard_right = new voidModBool(d6.noFunc);
        public static voidModBool keyboard_esc = new voidModBool(d6.noFunc);
        public static voidModBool keyboard_enter = new voidModBool(d6.noFunc);
        public static voidModBool keyboard_ctrl = new voidModBool(d6.noFunc);

        /// <summary>
        /// Mouse button callbacks. They only ever receive true, once per change of mouse state
        /// while the button is down.
        /// </summary>
        public static voidModBool mouse_click = new voidModBool(d6.noFunc);
        public static voidModBool mouse_clickdroit = new voidModBool(d6.noFunc);
        /// <summary>
        /// When false the cursor is left where it is, so mouseMove becomes the absolute offset from
        /// the centre instead of a per-change delta.
        /// </summary>
        public static bool activateMouseMove = true; //recentre la souris (mouseMove)

        #endregion

        #region "Scheduler" //*******************************************************************************************************

        /// <summary>
        /// Pending scheduled entries that timerSched checks every Update; each Schedule overload
        /// called with a positive time appends here.
        /// </summary>
        internal static List<ScheduleObjet> timerRunList = new List<ScheduleObjet>(maxSched);
        /// <summary>
        /// Pool of spare ScheduleObjet instances filled by initSchedules; Schedule takes from its
        /// front before allocating a new one.
        /// </summary>
        internal static List<ScheduleObjet> timerIdleList = new List<ScheduleObjet>(maxSched);

        internal static List<ScheduleObjet> schedList = new List<ScheduleObjet>(); //liste recevant les schedules pas encore prises en charge par le scheduler


        #endregion
        

        /// <summary>
        /// Empty default targets for the input delegates and other hooks, one overload per delegate
        /// signature, so each field can start as noFunc.
        /// </summary>
        public static void noFunc()
        {
        }

        public static void noFunc(bool val)
        {
        }

        public static void noFunc(float val)
        {
        }

        public static void noFunc(BaseObjet val)
        {
        }


        /// <summary>
        /// Loads baked avatar animation data through the scene's content manager and adds the
        /// result to scene.cleanSet, unlike the ContentManager overload, which registers it
        /// nowhere.
        /// </summary>
        public static AvatarAnime CreateAvatarAnimation(string path, SceneGraph scene)
        {
            GriffonPipelineObjects.CustomAvatarAnimationData ca = scene.Content.Load<GriffonPipelineObjects.CustomAvatarAnimationData>(path);

            AvatarAnime animation = new AvatarAnime(ca.Length, ca.Keyframes, path);
            scene.cleanSet.Add(animation);

            return animation;
        }

        /// <summary>
        /// Same load through any content manager, without registering the animation anywhere, so
        /// the caller keeps sole hold of it.
        /// </summary>
        public static AvatarAnime CreateAvatarAnimation(string path, ContentManager content)
        {
            GriffonPipelineObjects.CustomAvatarAnimationData ca = content.Load<GriffonPipelineObjects.CustomAvatarAnimationData>(path);

            AvatarAnime animation = new AvatarAnime(ca.Length, ca.Keyframes, path);

            return animation;
        }

        #region "Setter/Getter"
        /// <summary>
        /// Scales every frame's elapsed time in Update. Negative values are ignored and the old
        /// scale is kept. Zero is accepted and freezes totalTime, so pending schedules stop firing
        /// until the scale rises again.
        /// </summary>
        public static float timeScale
        {
            get { return d6TimeScale; }
            set
            {
                if (value < 0)
                {
                    return;
                }
                else
                {
                    d6TimeScale = value;
                }
            }
        }

        /// <summary>
        /// Writes straight into GlowEffect, so awakening must have loaded the shader first; before
        /// that GlowEffect is null and the setter throws NullReferenceException. The getter returns
        /// only the cached copy.
        /// </summary>
        public static Vector3 bloomTolerance
        {
            get { return d6BloomTolerance; }
            set
            {
                GlowEffect.Parameters["bloomTolerance"].SetValue(value);
                d6BloomTolerance = value;
            }
        }

        /// <summary>
        /// Same rule as bloomTolerance: the value is pushed into GlowEffect at once and cached for
        /// the getter.
        /// </summary>
        public static Vector3 bloomFactor
        {
            get { return d6BloomFactor; }
            set
            {
                GlowEffect.Parameters["bloomFactor"].SetValue(value);
                d6BloomFactor = value;
            }
        }

        #endregion

        #region "Init"
        
        /// <summary>
        /// Awake principal a appeler dans le Load initial du projet.
        /// </summary>
        public static void awakening(GraphicsDeviceManager graphicsDeviceManager, Game game, ContentManager content, voidMod StartFunction)
        {
            
            // Globalisation du gestionnaire de rendu.
            GraphicsDeviceManager = graphicsDeviceManager;

            // Globalisation du graphicsDevice.
            GraphicsDevice = graphicsDeviceManager.GraphicsDevice;

            // Globalisation du spriteBatch.
            SpriteBatch = new SpriteBatch(graphicsDeviceManager.GraphicsDevice);

            // Globalisation du ServiceProvider.
            ServiceProvider = game.Services;

            // Creation d'un contentManager 2D.
            Content2D = new ContentManager(ServiceProvider, "Content");
            // Both managers share the Content root. Keeping them apart lets Unload2DScene unload
            // Content2D while the post-processing shaders loaded here through ContentStatic stay
            // loaded.
            ContentStatic = new ContentManager(ServiceProvider, "Content");

            // Globalisation du contentManager Game.
            Content = content;


            // FinalRectangle takes the preferred back-buffer size, and Draw scales the GuiResX by
            // GuiResY FinalTarget to it; with a 1280x720 back buffer and the default 1024x576 that
            // is a 1.25 stretch.
            FinalRectangle = new Rectangle(0, 0, GraphicsDeviceManager.PreferredBackBufferWidth, GraphicsDeviceManager.PreferredBackBufferHeight);
            PostRectangle = new Rectangle(0, 0, PostResX, PostResY);
            RenderRectangle = new Rectangle(0, 0, GuiResX, GuiResY);

            if (XBOX == false)
            {
                RenderViewport = new Viewport(0, 0, GuiResX, GuiResY);
            }
            else
            {
                RenderViewport = new Viewport(0, 0, GuiResX, GuiResY);
            }

            // Scene colour target with depth and multisampling, paired in Draw with MotionTarget.
            // Every target here uses DiscardContents, so a pass cannot rely on pixels left in a
            // target from before it was last set.
            MainRenderTarget = new RenderTarget2D(GraphicsDevice, RenderResX, RenderResY, false, SurfaceFormat.Color, DepthFormat.Depth24, BaseAALevel, RenderTargetUsage.DiscardContents);

            // The GUI and final targets carry no depth buffer and no multisampling, since only
            // sprite passes draw into them.
            GUITarget = new RenderTarget2D(GraphicsDevice, RenderResX, RenderResY, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            FinalTarget = new RenderTarget2D(GraphicsDevice, GuiResX, GuiResY, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

            // Creates the glow render targets.
            GlowTargets[0] = new RenderTarget2D(GraphicsDevice, PostResX, PostResY, false, SurfaceFormat.Bgr565, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            GlowTargets[1] = new RenderTarget2D(GraphicsDevice, PostResX, PostResY, false, SurfaceFormat.Bgr565, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            GlowTargets[2] = new RenderTarget2D(GraphicsDevice, PostResX, PostResY, false, SurfaceFormat.Bgr565, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

            // Creates the blur render targets 
            PostTarget1 = new RenderTarget2D(GraphicsDevice, PostResX, PostResY, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            // Two ping-pong targets for the bloom chain: combineGlow writes PostTarget1, the
            // horizontal blur copies it into PostTarget2, and the vertical blur writes it back to
            // PostTarget1.
            PostTarget2 = new RenderTarget2D(GraphicsDevice, PostResX, PostResY, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

            // Receives MainRenderTarget after the motion-blur pass and serves as the base image of
            // the final combine.
            MainBlurRenderTarget = new RenderTarget2D(GraphicsDevice, RenderResX, RenderResY, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

            // Depth24 and BaseAALevel match MainRenderTarget, because render targets bound
            // together must agree in size and multisample settings.
            MotionTarget = new RenderTarget2D(GraphicsDevice, RenderResX, RenderResY, false, SurfaceFormat.HalfVector2, DepthFormat.Depth24, BaseAALevel, RenderTargetUsage.DiscardContents);

            // Half-texel sizes in texture coordinates for the shaders' halfPixel parameter. At the
            // 480x270 post resolution that is about 0.00104 by 0.00185, and at 1024x576 about
            // 0.00049 by 0.00087.
            Vector2 texelSize = new Vector2(0.5f / PostResX, 0.5f / PostResY);
            Vector2 renderTexelSize = new Vector2(0.5f / RenderResX, 0.5f / RenderResY);

            // Loads motion effect and sets values
            MotionEffect = ContentStatic.Load<Effect>("Shaders/Post/MotionBlur");
            // The motion shader samples at render resolution, so it gets the render half texel and
            // the render size.
            MotionEffect.Parameters["halfPixel"].SetValue(renderTexelSize);
            MotionEffect.Parameters["motionDimension"].SetValue(new Vector2(RenderResX, RenderResY));

            // Loads blur effects and sets values
            BlurEffectX = ContentStatic.Load<Effect>("Shaders/Post/GaussianBlur");
            BlurEffectX.Parameters["halfPixel"].SetValue(texelSize);
            // BlurEffectY is a clone, so each direction keeps its own SampleOffsets and
            // SampleWeights; with one shared effect, both passes would use whichever direction was
            // written last.
            BlurEffectY = BlurEffectX.Clone();
            BlurEffectY.Parameters["halfPixel"].SetValue(texelSize);

            // Each call steps one texel along one axis only: 1/480 along X at the default post
            // width for the horizontal pass, and 1/270 along Y for the vertical one. The weights
            // are the same for both; only the direction of the offsets differs.
            SetGaussianEffectParameters(1f / PostResX, 0, ref sampleWeightsX, ref sampleOffsetsX);
            SetGaussianEffectParameters(0, 1f / PostResY, ref sampleWeightsY, ref sampleOffsetsY);

            BlurEffectX.Parameters["SampleWeights"].SetValue(sampleWeightsX);
            BlurEffectX.Parameters["SampleOffsets"].SetValue(sampleOffsetsX);
            BlurEffectY.Parameters["SampleWeights"].SetValue(sampleWeightsY);
            BlurEffectY.Parameters["SampleOffsets"].SetValue(sampleOffsetsY);

            // Loads glow effect
            GlowEffect = ContentStatic.Load<Effect>("Shaders/Post/Glow");
            // Glow uses the post-resolution half texel because it is drawn into a GlowTargets
            // entry at post size.
            GlowEffect.Parameters["halfPixel"].SetValue(texelSize);

            ShadowFilterEffect = ContentStatic.Load<Effect>("Shaders/Post/ShadowFilter");

            // Loads combine effect and sets values
            CombineEffect = ContentStatic.Load<Effect>("Shaders/Post/Combine");
            // Combine draws into render-sized targets, hence the render half texel. The remaining
            // parameters set bloom to 1.5 intensity and full saturation, and the base image to
            // full intensity and 0.8 saturation, for both techniques later selected on this
            // effect.
            CombineEffect.Parameters["halfPixel"].SetValue(renderTexelSize);
            CombineEffect.Parameters["BloomIntensity"].SetValue(1.5f);
            CombineEffect.Parameters["BloomSaturation"].SetValue(1.0f);
            CombineEffect.Parameters["BaseIntensity"].SetValue(1.0f);
            CombineEffect.Parameters["BaseSaturation"].SetValue(0.8f);
            // XBOX is a readonly false field, so this branch sets gamma correction to 1.0 on every
            // run.
            if (XBOX)
            {
                CombineEffect.Parameters["GammaCorrection"].SetValue(1.2f);
            }
            else
            {
                CombineEffect.Parameters["GammaCorrection"].SetValue(1.0f);
            }

            if (XBOX)
            {
                avatarBaseAnimation = new AvatarBaseAnime(AvatarAnimationPreset.Stand0);
            }

            // game and awake are set only here, after every target and shader exists, so code that
            // checks awake finds the rendering pipeline built.
            d6.game = game;
            awake = true;

            // Seeding the old state from the current one stops a pad 1 button already held at
            // startup from firing a press on the first Update. Pads 2 to 4 keep default old states
            // and do report held buttons as new presses.
            padStateP1 = GamePad.GetState(PlayerIndex.One);
            padOldStateP1 = padStateP1;

            // Effacement de l'ecran
            GraphicsDevice.Clear(Color.Gray);
            
            // The idle pool is filled before StartFunction runs, so schedules made during start-up
            // reuse pooled objects.
            initSchedules();

            defaultFont = Content.Load<SpriteFont>("Fonts\\DefaultFont");
            defaultFont16 = Content.Load<SpriteFont>("Fonts\\DefaultFont");


            // StartFunction runs last, once graphics, shaders, the scheduler pool and fonts exist,
            // so it can create scenes and schedule calls.
            StartFunction();
        }

        #endregion

        #region "Update"
        /// <summary>
        /// Per-frame update, where order matters. totalTime moves first, so schedules compare
        /// against the new time. Input callbacks fire before onUpdate and the scene graphs, so game
        /// code sees this frame's input. 2D objects and GUIs update after the 3D scenes.
        /// </summary>
        public static void Update(GameTime gametime)
        {
            // Mise a jour du temps du jeu
            TimeSpan elapsed = gametime.ElapsedGameTime;
            // A long frame, over 50 ms of real time, is clamped to 50 ms before scaling, so a 300
            // ms stall at timeScale 1 advances the game by only 50 ms. The clamp tests unscaled
            // time: at timeScale 4, a 20 ms frame still advances 80 ms.
            if (elapsed.TotalMilliseconds > 50)
            {
                frameTime = TimeSpan.FromMilliseconds(50f * d6.timeScale);
                totalTime = totalTime + frameTime;

                updateTime = (float)frameTime.TotalSeconds;
            }
            else
            {
                // Normal frames scale the exact tick count: 16.67 ms at timeScale 0.5 becomes
                // about 8.33 ms, and updateTime becomes about 0.00833 s.
                frameTime = TimeSpan.FromTicks((long)(gametime.ElapsedGameTime.Ticks * d6.timeScale));
                totalTime = totalTime + frameTime;
                updateTime = (float)frameTime.TotalSeconds;
            }

            //actualisation des Shedules (appel des fonctions programmees)
            d6.timerSched();

            // Recuperation des actions de pad, keyboard
            d6.controleUpdate();

            // update custom du jeu 
            if (onUpdate != null) onUpdate();

            // Mise a jour des scenegraph
            foreach (SceneGraph sg in SceneGraphSet)
            {
                // SceneGraphSet must not change while this foreach runs, because a list modified
                // during enumeration throws InvalidOperationException. Paused graphs are only
                // skipped; they stay in the list.
                if (!sg.isPaused)
                    sg.Update();
            }
            // These indexed loops read Count on every pass, so 2D objects and GUIs added during
            // their own update are updated in the same frame.
            for (int i = 0; i < Set2D.Count; i++)
            {
                SceneObjet2D obj = Set2D[i];
                obj.Update();
            }

            // Mise a jour des GUI
            for (int i = 0; i < SetGui2D.Count; i++)
            {
                GUI gui = SetGui2D[i];
                gui.Update();
            }


            #region "Very beginning of things"

            // The FPS window runs on unscaled ElapsedGameTime. Once more than a second has
            // gathered, one second is subtracted rather than resetting to zero, so the leftover
            // carries over: 1.02 s leaves 0.02 s toward the next window.
            if (stringInfos == true)
            {
                timeSinceLastUpdate += gametime.ElapsedGameTime;
                if (timeSinceLastUpdate > TimeSpan.FromSeconds(1.0))
                {
                    timeSinceLastUpdate -= TimeSpan.FromSeconds(1.0);
                    fpsString = framecount.ToString();
                    framecount = 0;
                }
            }

            #endregion

        }
        #endregion

        #region "Draw"


        /// <summary>
        /// Per-frame draw: shadow maps first, then scene views into MainRenderTarget and
        /// MotionTarget, then DrawPostEffect. DrawPostEffect leaves FinalTarget bound, so 2D
        /// sprites and the debug text land on top of the combined image before FinalTarget is
        /// stretched to the screen.
        /// </summary>
        public static void Draw(GameTime gametime) 
        {

            // Opaque blending and default depth testing for the 3D passes. DrawPostEffect switches
            // depth testing off, so both states are restored at the start of each frame.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            foreach (SceneView view in SceneViewSet)
            {
                // Every shadow caster of every view draws its depth map. shadowTexture ends up
                // holding the depth target of the last shadow in the last view, and only that one
                // is published in the shared field.
                for (int i = 0; i < view.ShadowSet.Count; i++)
                {
                    view.ShadowSet[i].Draw();
                    shadowTexture = view.ShadowSet[i].shadowRenderDepth;
                }
            }


            // Binds colour and motion as simultaneous outputs, so each visible view writes its
            // image to MainRenderTarget and its motion data to MotionTarget in one pass. Views
            // draw in SceneViewSet order, and hidden views are skipped.
            GraphicsDevice.SetRenderTargets(MainRenderTarget, MotionTarget);
            foreach (SceneView view in SceneViewSet)
            {
                if (view.visible == true)
                {
                    view.Draw();
                }
            }
            // The render targets stay as DrawPostEffect leaves them, so FinalTarget is still bound
            // when the sprite batch below begins.
            DrawPostEffect();

            // BackToFront sorts sprites by layerDepth and draws higher values first, so a lower
            // layerDepth appears on top. NonPremultiplied blending expects straight alpha in the
            // textures and tints.
            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            foreach (SceneObjet2D obj in Set2D)
            {
                if (obj.visible == true)
                {
                    // The branches exclude each other and are checked in this order: text wins
                    // over fullscreen, fullscreen over rectangle, and the plain image draw is the
                    // fallback.
                    if (obj.textON == true) //dessin de texte
                    {
                        SpriteBatch.DrawString(defaultFont16, obj.text, obj.position, obj.teinte, obj.rotationRad,
                        obj.center, obj.size * obj.scale, obj.flip, obj.layerDepth);
                    }
                    else if (obj.fullscreen == true) //dessin pour Fullscreen
                    {
                        // Fullscreen sprites ignore position, tint, rotation and scale and stretch
                        // over RenderRectangle, the whole of FinalTarget.
                        SpriteBatch.Draw(obj.imageTexture, RenderRectangle, null, Color.White, 0, Vector2.Zero, obj.flip, obj.layerDepth);
                    }
                    else if (obj.rectangleON == true) //dessin de rectangle
                    {
                        // Rectangle mode sizes the sprite by obj.rectangle, so size and scale are
                        // not applied.
                        SpriteBatch.Draw(obj.imageTexture, obj.rectangle, null, obj.teinte, obj.rotationRad,
                        obj.center, obj.flip, obj.layerDepth);
                    }
                    else //dessin d'image classique
                    {
                        // Plain sprites scale by size times scale, so a size of (2,2) with a scale
                        // of 0.5 draws at the texture's native size.
                        SpriteBatch.Draw(obj.imageTexture, obj.position, null, obj.teinte, obj.rotationRad,
                        obj.center, obj.size * obj.scale, obj.flip, obj.layerDepth);
                    }
                }
            }
            if (d6.stringInfos == true)
            {
                #region " frame Counter & register " 

                // framecount counts Draw calls, not Update calls, so fpsString reports drawn
                // frames.
                framecount++;
                // Each string is drawn twice: yellow at depth 0, and black at depth 0.0001 shifted
                // one pixel up and to the left. With BackToFront sorting the black copy is drawn
                // first, which gives yellow text with a dark edge.
                SpriteBatch.DrawString(defaultFont, fpsString, new Vector2(101, 51), Color.Yellow, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                SpriteBatch.DrawString(defaultFont, fpsString, new Vector2(100, 50), Color.Black, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0001f);


                #endregion

                #region " Mouse Coords "

                SpriteBatch.DrawString(defaultFont, stringOutput, new Vector2(101, 71), Color.Yellow, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                SpriteBatch.DrawString(defaultFont, stringOutput, new Vector2(100, 70), Color.Black, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0001f);

                #endregion


            }
            SpriteBatch.End();

            // Final To Screen
            GraphicsDevice.SetRenderTarget(null);

            // With the back buffer bound again, FinalTarget is copied opaquely with linear
            // filtering into FinalRectangle, which scales the GuiRes-sized image to the window
            // size.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, 
                SamplerState.LinearClamp, null, null, null);

            SpriteBatch.Draw(FinalTarget, FinalRectangle, Color.White);

            SpriteBatch.End();

            }

        /// <summary>
        /// Post-processing chain. Glow is extracted from MainRenderTarget into the next GlowTargets
        /// entry, drawn with the two previous glow buffers into PostTarget1, then blurred
        /// horizontally and vertically. MainRenderTarget gets motion blur into
        /// MainBlurRenderTarget. Finally combineFinal merges MainBlurRenderTarget with the blurred
        /// glow into FinalTarget, which stays bound on return.
        /// </summary>
        internal static void DrawPostEffect()
        {
            // Dont want to test for z-ordering when drawing a full screen quad.
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.BlendState = BlendState.Opaque;

            #region "Bloom"

            // Slots 1 and 2 feed the extra textures to the shaders. Clamped linear sampling keeps
            // the blur taps at the image edge from wrapping to the opposite side.
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
            GraphicsDevice.SamplerStates[2] = SamplerState.LinearClamp;

            if (pauseBloom == false)
            {
                // Binds the two glow buffers other than the current index, before the index
                // advances; for index 0 these are buffers 1 and 2.
                if (currentGlowTarget == 0)
                {
                    GraphicsDevice.Textures[1] = GlowTargets[1];
                    GraphicsDevice.Textures[2] = GlowTargets[2];
                }
                else if (currentGlowTarget == 1)
                {
                    GraphicsDevice.Textures[1] = GlowTargets[2];
                    GraphicsDevice.Textures[2] = GlowTargets[0];
                }
                else if (currentGlowTarget == 2)
                {
                    GraphicsDevice.Textures[1] = GlowTargets[0];
                    GraphicsDevice.Textures[2] = GlowTargets[1];
                }

                // Extracts and resolve glow source
                currentGlowTarget += 1;
                // Advances the rotation 0 to 1 to 2 and back to 0, so across three frames each
                // buffer is written once; with index 1 before the step, this frame writes
                // GlowTargets[2].
                if (currentGlowTarget > 2)
                {
                    currentGlowTarget = 0;
                }
                GraphicsDevice.SetRenderTarget(GlowTargets[currentGlowTarget]);

                // GlowEffect filters MainRenderTarget while shrinking it to post resolution, using
                // the bloomTolerance and bloomFactor values last set.
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, GlowEffect);
                    SpriteBatch.Draw(MainRenderTarget, PostRectangle, Color.White);
                SpriteBatch.End();

                GraphicsDevice.SetRenderTarget(PostTarget1);

                // Blurs the blur source and combines both
                if (currentGlowTarget == 0)
                {
                    // Rebinding with the new index gives slots 1 and 2 the two buffers not written
                    // this frame, which hold the glow of the previous two frames; for example,
                    // after writing buffer 2 they are buffers 0 and 1.
                    GraphicsDevice.Textures[1] = GlowTargets[1];
                    GraphicsDevice.Textures[2] = GlowTargets[2];
                }
                else if (currentGlowTarget == 1)
                {
                    GraphicsDevice.Textures[1] = GlowTargets[2];
                    GraphicsDevice.Textures[2] = GlowTargets[0];
                }
                else if (currentGlowTarget == 2)
                {
                    GraphicsDevice.Textures[1] = GlowTargets[0];
                    GraphicsDevice.Textures[2] = GlowTargets[1];
                }

                // combineGlow draws the fresh glow buffer into PostTarget1, with the two older
                // buffers available in slots 1 and 2.
                CombineEffect.CurrentTechnique = CombineEffect.Techniques["combineGlow"];

                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, CombineEffect);
                    SpriteBatch.Draw(GlowTargets[currentGlowTarget], PostRectangle, Color.White);
                SpriteBatch.End();

                GraphicsDevice.SetRenderTarget(PostTarget2);

                // Performs horizontal blur
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, BlurEffectX);
                // The horizontal pass samples PostTarget1 at the fifteen sampleOffsetsX positions
                // and writes PostTarget2. The vertical pass then reads PostTarget2 back into
                // PostTarget1, so the blurred glow ends up in PostTarget1.
                SpriteBatch.Draw(PostTarget1, PostRectangle, Color.White);
                SpriteBatch.End();

                GraphicsDevice.SetRenderTarget(PostTarget1);

                // Performs vertical blur
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, BlurEffectY);
                SpriteBatch.Draw(PostTarget2, PostRectangle, Color.White);
                SpriteBatch.End();

                // Motion blur reads the scene colour in slot 0 and MotionTarget in slot 1 with
                // point sampling, so motion values are not blended between neighbouring pixels.
                GraphicsDevice.SetRenderTarget(MainBlurRenderTarget);
                GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                GraphicsDevice.SamplerStates[1] = SamplerState.PointClamp;
                GraphicsDevice.Textures[1] = MotionTarget;

                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, null, null, MotionEffect);
                SpriteBatch.Draw(MainRenderTarget, RenderRectangle, Color.White);
                SpriteBatch.End();
            }

            #endregion

            #region "Combinaison Finale"

            // The final combine runs every frame, paused or not. PostTarget1 goes to slot 1 as the
            // blurred glow, and MainBlurRenderTarget is the base image, drawn into FinalTarget
            // over RenderRectangle.
            GraphicsDevice.SetRenderTarget(FinalTarget);
            GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            GraphicsDevice.Textures[1] = PostTarget1;

            CombineEffect.CurrentTechnique = CombineEffect.Techniques["combineFinal"];

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, CombineEffect);
            SpriteBatch.Draw(MainBlurRenderTarget, RenderRectangle, Color.White);
            SpriteBatch.End();

            #endregion

        }



        #endregion

        #region "Parametrage Bloom"

        // we set the blur quantity to modify the effect's intensity
        public static void SetGaussianQuantity(float intensity)
        {
            // Stores the new spread used by ComputeGaussian, then rebuilds both tap sets. Only the
            // weights are sent to the shaders again: the offsets do not depend on the quantity, so
            // the ones set in awakening stay valid. awakening must run first, since BlurEffectX
            // and BlurEffectY are null before it.
            bloomQuantity = intensity;
            SetGaussianEffectParameters(1f / PostResX, 0, ref sampleWeightsX, ref sampleOffsetsX);
            SetGaussianEffectParameters(0, 1f / PostResY, ref sampleWeightsY, ref sampleOffsetsY);
            BlurEffectX.Parameters["SampleWeights"].SetValue(sampleWeightsX);
            BlurEffectY.Parameters["SampleWeights"].SetValue(sampleWeightsY);

        }

        // we set the sample values
        internal static void SetGaussianEffectParameters(float dx, float dy, ref float[] sampleWeights, ref Vector2[] sampleOffsets)
        {
            // Fifteen taps: one centre tap plus seven mirrored pairs. The loop runs SAMPLE_COUNT /
            // 2 = 7 times and fills indices 1 to 14, with pair i at 2i+1 for the positive tap and
            // 2i+2 for the negative one.
            const int SAMPLE_COUNT = 15;

            // Fresh arrays are allocated on every call and written back through ref, so the shader
            // parameters must be set again after each call for the new values to reach the
            // shaders.
            sampleWeights = new float[SAMPLE_COUNT];
            sampleOffsets = new Vector2[SAMPLE_COUNT];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < SAMPLE_COUNT / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                // Offsets grow as 1.5, 3.5, and so on up to 13.5 texels. At 480 pixels wide, the
                // first horizontal pair sits at plus and minus 1.5/480, about 0.0031 in texture
                // coordinates.
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Dividing by the total makes the fifteen weights sum to one, so the blur keeps
                // overall brightness. It also cancels ComputeGaussian's leading constant, so only
                // the exponential shape affects the result.
                sampleWeights[i] /= totalWeights;
            }

        }

        // we compute Gaussian value now depending of current quantity for blur. Using this quantity to generate the weights 
        internal static float ComputeGaussian(float n)
        {
            // Gaussian with bloomQuantity as its spread; n counts taps, not texels. With the
            // default of 2, n = 0 gives about 0.282 and n = 1 gives 0.282 times exp(-1/8), about
            // 0.249. Larger quantities flatten the curve and widen the blur.
            float factor = bloomQuantity;

            return (float)((1.0 / Math.Sqrt(2 * Math.PI * factor)) *
                           Math.Exp(-(n * n) / (2 * factor * factor)));
        }


        #endregion

        #region "Destructor"
        /// <summary>
        /// Supprime les objets créés par les scènes.
        /// </summary>
        public static void Unload2DScene()
        {

            // Dispose des objets 2D
            // recupere les references des objets dispose pour verifier apres chargement du GC si ils ont pas etes detruit
            List<WeakReference> listObjets2D = new List<WeakReference>();
            // supprime les liens entre les objets (pour faciliter le boulot du GC)
            int nb = SetClear2D.Count;
            // Count is read once, so the loop visits only the entries present when unloading
            // starts. Each entry's Delete runs first; non-immortal entries are then tracked by
            // weak reference, so the check after collection can spot any that are still held.
            for (int i = 0; i < nb; i++)
            {
                IDeletable objDieing = SetClear2D[i];
                objDieing.Delete(); //supprime l'objet proprement
                if (objDieing.immortal == false) { listObjets2D.Add(new WeakReference(objDieing)); } //le stocke pour verifier si il a bien ete suppime
                // Clearing the local drops this method's own strong reference before the forced
                // collection.
                objDieing = null; //suprime le lien entre variable et objet
            }
            // TrimExcess only shrinks the spare capacity of Set2D and SetGui2D and leaves their
            // contents in place; SetClear2D is emptied.
            Set2D.TrimExcess();    // clear les listes
            SetGui2D.TrimExcess();
            SetClear2D.Clear();
            SetClear2D.TrimExcess();


            // Dispose des ressources
            Content2D.Unload();

            // appel forcé du GC
            GC.Collect();
            // Collect, then WaitForPendingFinalizers, so the finalizers of the deleted objects
            // have run before the weak references are tested.
            GC.WaitForPendingFinalizers();

            // verification des objets detruits (pour debug)
            int nbAlife = 0;
            nb = listObjets2D.Count;
            for (int i = 0; i < nb; i++)
            {
                // Each target still alive is reported through echo by its ToString, and 2D objects
                // also by nom when it is set; with stringInfos off, nothing is printed.
                if (listObjets2D[i].IsAlive == true)
                {
                    nbAlife += 1;
                    echo("alive " + nbAlife + " " + listObjets2D[i].Target);
                    if (listObjets2D[i].Target is SceneObjet2D)
                    {
                        SceneObjet2D obj;
                        obj = listObjets2D[i].Target as SceneObjet2D;
                        if (obj.nom != null) { echo(obj.nom); }
                    }
                }
            }
        }

        /// <summary>
        /// Decharge les scenes et la scene 2D a la fermeture du jeu.
        /// </summary>
        public static void QuitClean()
        {
            // Each scene graph unloads with the argument true before the 2D scene is cleared, so
            // Content2D and the 2D lists are handled last.
            foreach (SceneGraph sg in SceneGraphSet)
            {
                sg.Unload(true);
            }
            Unload2DScene();
        }

        #endregion

        #region "Object Manager"

        /// <summary>
        /// Calls a public method of this class by name, with no arguments, through reflection. It
        /// returns null for a null name, false when no public method of that name exists, and
        /// otherwise the invoked method's own result, which is null for a void method. A name
        /// shared by several overloads here, such as Schedule, makes GetMethod throw
        /// AmbiguousMatchException.
        /// </summary>
        public static object execString(string Method) 
        {
            if (Method == null)
            {
                return null;
            }

            Type type = typeof(d6);
            System.Reflection.MethodInfo method = type.GetMethod(Method);

            if (method != null)
            {
                // Static methods ignore the target passed to Invoke, so passing the Type works. An
                // exception thrown inside the method comes back wrapped in
                // TargetInvocationException.
                return method.Invoke(type, null);
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Same lookup with an argument array. The array must match the method's parameters in
        /// count and type, or Invoke throws; a null array suits a parameterless method.
        /// </summary>
        public static object execString(string Method, object[] param)
        {
            if (Method == null)
            {
                return null;
            }

            Type type = typeof(d6);
            System.Reflection.MethodInfo method = type.GetMethod(Method);

            if (method != null)
            {
                return method.Invoke(type, param);
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region "Montheque" //*******************************************************************************************************
        
        /// <summary>
        /// Returns an empty string instead of throwing when the span runs past the end: for
        /// "Griffon", (4, 3) gives "ffo", while (5, 3) gives an empty string because 8 exceeds 7.
        /// Negative arguments or a null string still throw.
        /// </summary>
        public static string GetSubstring(string currentstring, int startindex, int length)
        {
            if ((startindex + length) > currentstring.Length)
                return string.Empty;
            return currentstring.Substring(startindex, length);
        }

        #endregion

        #region "Tools"
        /// <summary>
        /// reecrit une console.writeline en plus propre
        /// </summary>
        public static void echo(string String)
        {
            // With stringInfos off, messages are dropped entirely. Otherwise the text also becomes
            // stringOutput, which Draw shows, so only the latest message is visible on screen.
            if (stringInfos == false) { return; }
            Console.WriteLine(String);
            stringOutput = String;
        }

        /// <summary>
        /// Rotates the given forward vector by the matrix and rescales it to unit length; a zero
        /// vector yields NaN components.
        /// </summary>
        public static Vector3 RotationToDirection(Matrix rotation, Vector3 Forward)
        {
            Vector3 FinalForward = Vector3.Transform(Forward, rotation);
            return Vector3.Normalize(FinalForward);
        }

        /// <summary>
        /// Takes the rotation in degrees, with Y as yaw, X as pitch and Z as roll, unlike
        /// Vector3ToMatrix, which expects radians.
        /// </summary>
        public static Vector3 RotationToDirection(Vector3 rotation, Vector3 Forward)
        {
            Matrix RotationMatrix;
            RotationMatrix = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation.Y), MathHelper.ToRadians(rotation.X), MathHelper.ToRadians(rotation.Z));
            Vector3 FinalForward = Vector3.Transform(Forward, RotationMatrix);
            return Vector3.Normalize(FinalForward);
        }

        /// <summary>
        /// Same degree convention without normalising, so the result keeps the length of Forward.
        /// </summary>
        public static Vector3 RotationToDirectionNotNormalized(Vector3 rotation, Vector3 Forward)
        {
            Matrix RotationMatrix;
            RotationMatrix = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation.Y), MathHelper.ToRadians(rotation.X), MathHelper.ToRadians(rotation.Z));
            Vector3 FinalForward = Vector3.Transform(Forward, RotationMatrix);
            return FinalForward;
        }

        /// <summary>
        /// Gives the angles in degrees that aim an object from origine toward cible, with X as
        /// pitch, Y as yaw and Z left at 0; equal points return zero. A target straight along -Z
        /// gives (0,0,0), and one along +X gives a yaw of -90. With isBackward, yaw turns by -180
        /// and pitch flips, so the -Z case becomes (0,-180,0).
        /// </summary>
        public static Vector3 DirectionToRotation(Vector3 origine, Vector3 cible, bool isBackward)
        {
            if (origine == cible) { return Vector3.Zero; }

            Vector3 Orient;
            Orient = AngleTo(origine, cible);
            Orient.X = MathHelper.ToDegrees(Orient.X);
            Orient.Y = MathHelper.ToDegrees(Orient.Y);
            Orient.Z = MathHelper.ToDegrees(Orient.Z);
            if (isBackward)
            {
                Orient.Y = Orient.Y - 180; //si l'objet est tourne dans l'autre sens il faut tourner ce vecteur
                Orient.X = -Orient.X;
            }
            return Orient;
        }

        /// <summary>
        /// ref form of the same call, for callers that update an existing rotation field.
        /// </summary>
        public static void DirectionToRotation(Vector3 origine, Vector3 cible, bool isBackward, ref Vector3 rotation)
        {
            rotation = DirectionToRotation(origine, cible, isBackward);
        }

        /// <summary>
        /// Unprojects a point at depth 1.0, the far plane, through RenderViewport with an identity
        /// world matrix. The result therefore lies on the far plane under the screen point, not on
        /// any surface.
        /// </summary>
        public static Vector3 From2Dto3DPosition(Vector2 position2D, Camera3D camera)
        {
            return RenderViewport.Unproject(new Vector3(position2D.X, position2D.Y, 1.0f), camera.projection, camera.view, Matrix.Identity);
        }

        /// <summary>
        /// Projects through RenderViewport with an identity world matrix and drops the depth, so X
        /// and Y are in GuiResX by GuiResY space.
        /// </summary>
        public static Vector2 From3Dto2DPosition(Vector3 position3D, Camera3D camera)
        {
            Vector3 ScreenSpace;
            Matrix World = Matrix.Identity;

            ScreenSpace = RenderViewport.Project(position3D, camera.projection, camera.view, World);
            Vector2 retour = new Vector2(ScreenSpace.X, ScreenSpace.Y);
            return retour;
        }

        #region "Fonction de Transormation vecteur/Matrice/Quaternion"
            
        /// <summary>
        /// Expects radians, in the same yaw from Y, pitch from X and roll from Z order as the
        /// degree helpers.
        /// </summary>
        public static Matrix Vector3ToMatrix(Vector3 Rotation)
        {
            Matrix RotationMatrix;
            RotationMatrix = Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z);
            return RotationMatrix;
        }

        /// <summary>
        /// Pitch (X) and yaw (Y) in radians from one point toward another; Z stays 0. Pitch is the
        /// asin of the unit direction's height and yaw is atan2(-x, -z), so facing -Z gives a yaw
        /// of 0. Equal points normalise a zero vector and give NaN.
        /// </summary>
        public static Vector3 AngleTo(Vector3 from, Vector3 location)
        {
            Vector3 angle = default(Vector3);
            Vector3 v3 = Vector3.Normalize(location - from);
            angle.X = (float)Math.Asin(v3.Y);
            angle.Y = (float)Math.Atan2(-v3.X, -v3.Z);
            return angle;
        }

        /// <summary>
        /// Recovers radians from a quaternion by rotating the Forward and Up axes. AngleTo on the
        /// forward axis gives pitch and yaw, and roll comes from the up axis once yaw and pitch are
        /// undone. For the identity quaternion, forward is (0,0,-1) and up is (0,1,0), giving
        /// (0,0,0).
        /// </summary>
        public static Vector3 QuaternionToEuler(Quaternion rotation)
        {
            Vector3 heading;
            heading = default(Vector3);
            Vector3 forward = Vector3.Transform(Vector3.Forward, rotation);
            Vector3 up = Vector3.Transform(Vector3.Up, rotation);
            heading = AngleTo(new Vector3(), forward);
            // At exactly plus or minus 90 degrees of pitch, yaw and roll cannot be told apart, so
            // yaw is read from the up axis and roll is set to 0; the test uses exact float
            // equality.
            if (heading.X == ((float)Math.PI / 2)) // singularité
            {
                heading.Y = (float)Math.Atan2(up.X, up.Z);
                heading.Z = 0f;
            }
            else if (heading.X == (-(float)Math.PI / 2))
            {
                heading.Y = (float)Math.Atan2(-up.X, -up.Z);
                heading.Z = 0f;
            }
            else
            {
                // roll (little complex) find up vector if object had no roll from heading and attitude
                up = Vector3.Transform(up, Matrix.CreateRotationY(-heading.Y));
                // After yaw and then pitch are undone, only roll is left in the up axis, and
                // atan2(-z, y) measures it; with no roll, up is (0,1,0) and the angle is 0.
                up = Vector3.Transform(up, Matrix.CreateRotationX(-heading.X));
                heading.Z = (float)Math.Atan2(-up.Z, up.Y);
            }
            return heading;
        }

        /// <summary>
        /// Same algorithm as QuaternionToEuler, converted to degrees at the end.
        /// </summary>
        public static Vector3 QuaternionToEulerDegree(Quaternion rotation)
        {
            Vector3 heading;
            heading = default(Vector3);
            Vector3 forward = Vector3.Transform(Vector3.Forward, rotation);
            Vector3 up = Vector3.Transform(Vector3.Up, rotation);
            heading = AngleTo(new Vector3(), forward);
            if (heading.X == ((float)Math.PI / 2)) // singularité
            {
                heading.Y = (float)Math.Atan2(up.X, up.Z);
                heading.Z = 0f;
            }
            else if (heading.X == (-(float)Math.PI / 2))
            {
                heading.Y = (float)Math.Atan2(-up.X, -up.Z);
                heading.Z = 0f;
            }
            else
            {
                // roll (little complex) find up vector if object had no roll from heading and attitude
                up = Vector3.Transform(up, Matrix.CreateRotationY(-heading.Y));
                up = Vector3.Transform(up, Matrix.CreateRotationX(-heading.X));
                heading.Z = (float)Math.Atan2(-up.Z, up.Y);
            }
            heading.X = MathHelper.ToDegrees(heading.X);
            heading.Y = MathHelper.ToDegrees(heading.Y);
            heading.Z = MathHelper.ToDegrees(heading.Z);
            return heading;
        }

        /// <summary>
        /// Decomposes the matrix and converts only its rotation part; scale and translation are
        /// discarded.
        /// </summary>
        public static Vector3 MatrixToEuler(Matrix Rotation)
        {
            Vector3 Translation;
            Vector3 Scale;
            Quaternion Orientation;

            Rotation.Decompose(out Scale, out Orientation, out Translation);
            Vector3 retour = QuaternionToEuler(Orientation);
            return retour;
        }

        /// <summary>
        /// Reads radians straight from matrix elements without the pole handling of MatrixToEuler:
        /// X from M31 and M11, Y from M21, and Z from M23 and M22. The identity matrix gives
        /// (0,0,0).
        /// </summary>
        public static Vector3 MatrixToEuler2(Matrix mat)
        {

            Vector3 retour = Vector3.Zero;

            retour.X = (float)Math.Atan2(-mat.M31, mat.M11);
            retour.Y = (float)Math.Asin(mat.M21);
            retour.Z = (float)Math.Atan2(-mat.M23, mat.M22);

            return retour;


        }

        /// <summary>
        /// Closed-form quaternion-to-angle conversion in degrees, using the squared components. It
        /// expects a unit quaternion, because the asin argument must stay within -1 to 1. The
        /// identity quaternion (0,0,0,1) gives atan2(0,1), asin(0) and atan2(0,1), all 0.
        /// </summary>
        public static Vector3 QuaternionToEuler2(Quaternion q)
        {
            Vector3 retour = Vector3.Zero;
            float sqw = q.W * q.W;
            float sqx = q.X * q.X;
            float sqy = q.Y * q.Y;
            float sqz = q.Z * q.Z;

            retour.X = (float)Math.Atan2(2f * q.Y * q.Z + 2f * q.X * q.W, -sqx - sqy + sqz + sqw);

            retour.Y = (float)Math.Asin(-2f * (q.X * q.Z - q.Y * q.W));

            retour.Z = (float)Math.Atan2(2f * q.X * q.Y + 2f * q.Z * q.W, 
                q.X * q.X - q.Y * q.Y - q.Z * q.Z + q.W * q.W);

            retour.X = MathHelper.ToDegrees(retour.X);
            retour.Y = MathHelper.ToDegrees(retour.Y);
            retour.Z = MathHelper.ToDegrees(retour.Z);


            return retour;
        }

        /// <summary>
        /// Radian variant with its own axis order. The two branches replace X and zero out Z when
        /// the pole term q.X*q.Y + q.Z*q.W equals exactly plus or minus 0.5.
        /// </summary>
        public static Vector3 QuaternionToEuler3(Quaternion q) // attention pb singularité aux poles
        {
            Vector3 retour = Vector3.Zero;
            retour.X = (float)Math.Atan2(2f * q.Y * q.W - 2f * q.X * q.Z, 1f - 2f * Math.Pow(q.Y, 2) - 2f * Math.Pow(q.Z, 2));
            retour.Y = (float)Math.Asin(2f * q.X * q.Y + 2f * q.Z * q.W);
            retour.Z = (float)Math.Atan2(2f * q.X * q.W - 2f * q.Y * q.Z, 1f - 2f * Math.Pow(q.X, 2) - 2f * Math.Pow(q.Z, 2));
            //test singularités
            if (q.X * q.Y + q.Z * q.W == 0.5)
            {
                retour.X = (float)(2f * Math.Atan2(q.X, q.W));
                retour.Z = 0f;
            }
            else if (q.X * q.Y + q.Z * q.W  == -0.5)
            {
                retour.X = (float)(-2f * Math.Atan2(q.X, q.W));
                retour.Z = 0f;
            }
            return retour;
        }

        #endregion

        /// <summary>
        /// A zero or negative rate turns fixed time stepping off and leaves fixedUpdateFPS and
        /// updateTime as they were. A positive rate sets the step in 100 ns ticks: 60 uses 166667
        /// directly, while 30 gives 1/30 times 10,000,000, truncated to 333333. awakening must run
        /// first, since this uses d6.game.
        /// </summary>
        public static void SetFixedFPS(float fps)
        {
            if (fps <= 0)
            {
                d6.game.IsFixedTimeStep = false;
            }
            else
            {
                d6.game.IsFixedTimeStep = true;
                fixedUpdateFPS = fps;

                long tick;
                if (fps == 60f) //PC Standard NTSC
                {
                    tick = 166667; //16.7 ms = 60 fps
                }
                else
                {
                    tick = (long)(1.0f / fps * 10000000);
                }
                game.TargetElapsedTime = TimeSpan.FromTicks(tick);
                // updateTime mirrors the target step until the next Update replaces it with the
                // measured, scaled frame time.
                updateTime = game.TargetElapsedTime.Ticks / 10000000F;
            }
        }

        #endregion

        #region "Schedules" //*******************************************************************************************************

        /// <summary>
        /// Programme l'appel a une fonction a la date time millisecondes.
        /// Le passage de paramètres est impossible.
        /// Utilisé pour les fonctions static ou en cas de callback.
        /// </summary>
        /// <param name="time">Temps en millisecondes</param>
        /// <returns>retourne l'objet schedule associé</returns>
        public static ScheduleObjet Schedule(int time, CallbackContainer callback)
        {


            // A positive delay queues the callback to fire on the first Update whose totalTime
            // passes now plus time; with totalTime at 1000 ms, Schedule(500, ...) sets schedDate
            // to 1500 ms. A zero or negative delay calls it at once, before returning, and returns
            // null, so callers must check for null before stopping it.
            if (time > 0)
            {
                //creation de l'objet pour stocker les info de schedule
                ScheduleObjet sched;
                // Reuses the first pooled object while one is free; once the pool is empty, each
                // call allocates a new one.
                if (timerIdleList.Count > 0)
                {
                    sched = timerIdleList[0];
                    timerIdleList.Remove(sched);
                }
                else
                {
                    sched = new ScheduleObjet();
                }
                // schedDate is on the scaled game clock, so timeScale stretches the wait: at 0.5,
                // a 500 ms delay takes about a second of real time.
                sched.schedDate = totalTime + TimeSpan.FromMilliseconds(time); // on calcule le temps absolu a attendre
                sched.obj = null;       // on remplit les info
                sched.d6obj = true;
                sched.callback = callback;
                // fonctionMode picks the dispatch in timerSched: 0 for a CallbackContainer, 1 for
                // a method name, 2 for a voidMod.
                sched.fonctionMode = 0;

                schedList.Add(sched); // on ajoute a la liste
                timerRunList.Add(sched); // on ajoute a la liste

                return sched; //renvoi l'objet schedule cree (permet de le faire stoper si besoin)
            }
            else
            {
                // on appel directement la fonction
                callback.voidCallback();
                return null;
            }
        }

        /// <summary>
        /// voidMod form, with the same pooling, timing and immediate-call rules and fonctionMode 2.
        /// </summary>
        public static ScheduleObjet Schedule(int time, voidMod mod)
        {

            if (time > 0)
            {
                //creation de l'objet pour stocker les info de schedule
                ScheduleObjet sched;
                if (timerIdleList.Count > 0)
                {
                    sched = timerIdleList[0];
                    timerIdleList.Remove(sched);
                }
                else
                {
                    sched = new ScheduleObjet();
                }
                sched.schedDate = totalTime + TimeSpan.FromMilliseconds(time); // on calcule le temps absolu a attendre
                sched.obj = null;	// on remplit les info
                sched.d6obj = true;
                sched.voidmod = mod;
                sched.fonctionMode = 2;

                schedList.Add(sched); // on ajoute a la liste
                timerRunList.Add(sched); // on ajoute a la liste

                return sched; //renvoi l'objet schedule cree (permet de le faire stoper si besoin)

            }
            else
            {
                mod();
                return null;
            }
        }

        /// <summary>
        /// Method-name form with no arguments; it defers to the overload below with a null array.
        /// </summary>
        public static ScheduleObjet Schedule(int time, string Method)
        {
            return Schedule(time, Method, null);
        }

        /// <summary>
        /// Stores a method name of this class and its arguments for execString to resolve when the
        /// time comes. A bad name is therefore only noticed then, as a false result that timerSched
        /// does not look at.
        /// </summary>
        public static ScheduleObjet Schedule(int time, string Method, object[] param)
        {

            if (time > 0)
            {

                //creation de l'objet pour stocker les info de schedule
                ScheduleObjet sched;
                if (timerIdleList.Count > 0)
                {
                    sched = timerIdleList[0];
                    timerIdleList.Remove(sched);
                }
                else
                {
                    sched = new ScheduleObjet();
                }

                sched.schedDate = totalTime + TimeSpan.FromMilliseconds(time); // on calcule le temps absolu a attendre
                sched.obj = null;	// on remplit les info
                sched.d6obj = true;
                sched.method = Method;
                sched.param = param;
                sched.fonctionMode = 1;

                schedList.Add(sched); // on ajoute a la liste
                timerRunList.Add(sched); // on ajoute a la liste

                return sched; //renvoi l'objet schedule cree (permet de le faire stoper si besoin)
            }
            else
            {
                //lance immediatement
                execString(Method, param);
                return null;
            }
        }

        /// <summary>
        /// Sert a gerer les fonctions programmees au preable avec un appel a Schedule, elle est appellee dans le update
        /// </summary>
        private static void timerSched()
        {
            // Scans timerRunList on each Update and fires every entry whose schedDate lies
            // strictly before totalTime. Callbacks run inside the scan, so one that schedules more
            // work appends to this same list, and the new entry's later schedDate keeps it from
            // firing in this pass.
            for (int i = 0; i < timerRunList.Count; i++)
            {
                if (timerRunList[i].schedDate < totalTime)
                {
                    ScheduleObjet sched = timerRunList[i];
                    // The index is stepped back so that, when the entry leaves timerRunList during
                    // this pass, the entry that slides into its slot is still examined.
                    i = i - 1;
                    
                    #region 'layout de lancement

                    // Every Schedule overload here sets d6obj to true and fills the matching
                    // field, so this branch calls without null checks. Entries arriving with d6obj
                    // false take the checked branch, which also accepts mode 3 with a target
                    // object.
                    if (sched.d6obj == true)
                    {
                        if (sched.fonctionMode == 0)
                        {
                            sched.callback.voidCallback();
                        } else
                        if (sched.fonctionMode == 1)
                        {
                            execString(sched.method, sched.param);
                        } else
                        if (sched.fonctionMode == 2)
                        {
                            sched.voidmod();
                        }
                    }
                    else
                    {
                        if (sched.fonctionMode == 0)
                        {
                            if (sched.callback != null)
                            {
                                sched.callback.voidCallback();
                            }
                            else
                            {
                                // A missing target is only reported through echo, and the entry
                                // still reaches StopSched below, so it is not tried again.
                                echo("schedule callback Missing");
                            }
                        }
                        else if (sched.fonctionMode == 1)
                        {
                            if (sched.obj != null)
                            {
                                sched.obj.execString(sched.method, sched.param);
                            }
                            else
                            {
                                echo("schedule object Missing");
                            }
                        }
                        else if (sched.fonctionMode == 2)
                        {
                            if (sched.voidmod != null)
                            {
                                sched.voidmod();
                            }
                            else
                            {
                                echo("schedule voidMod Missing");
                            }
                        }
                        else if (sched.fonctionMode == 3)
                        {
                            if (sched.voidmodbaseobj != null && sched.obj != null)
                            {
                                sched.voidmodbaseobj(sched.obj);
                            }
                            else
                            {
                                echo("schedule voidModBaseObj Missing or obj Missing");
                            }
                        }

                    }

                    #endregion

                    // StopSched runs after the call, so the callback has finished before the entry
                    // is retired.
                    sched.StopSched();


                }
            }
        }

        /// <summary>
        /// On considère que le scheduler contiendra pas plus de schedule que maxSched. Ceci pour éviter de nouveaux alloca.
        /// </summary>
        private static void initSchedules()
        {
            // Preallocates maxSched idle entries, 100 of them, so the first hundred pending
            // schedules reuse objects instead of allocating during play.
            for (int i = 0; i < maxSched; i++)
            {
                timerIdleList.Add(new ScheduleObjet());
            }
        }

        #endregion
        
        #region "Controles" //*******************************************************************************************************

        /// <summary>
        /// Polls the keyboard, the mouse and the four pads once per Update and turns changes into
        /// delegate calls. Each device is compared with its previous state first, and the stored
        /// old state only moves forward when something changed, so an unchanged frame costs one
        /// comparison per device.
        /// </summary>
        public static void controleUpdate()
        {
            #region "Clavier"
            keyState = Keyboard.GetState();
            mouseState = Mouse.GetState();

            // Each check compares the same key in the new and old states: down now and up before
            // sends true, up now and down before sends false, and a key held or idle in both
            // states sends nothing.
            if (keyState != keyOldState)
            {
                if (keyState.IsKeyDown(Keys.Up) && keyOldState.IsKeyUp(Keys.Up))
                {
                    keyboard_up(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Up) && keyState.IsKeyUp(Keys.Up))
                {
                    keyboard_up(false);
                }
                if (keyState.IsKeyDown(Keys.Down) && keyOldState.IsKeyUp(Keys.Down))
                {
                    keyboard_down(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Down) && keyState.IsKeyUp(Keys.Down))
                {
                    keyboard_down(false);
                }
                if (keyState.IsKeyDown(Keys.Left) && keyOldState.IsKeyUp(Keys.Left))
                {
                    keyboard_left(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Left) && keyState.IsKeyUp(Keys.Left))
                {
                    keyboard_left(false);
                }
                if (keyState.IsKeyDown(Keys.Right) && keyOldState.IsKeyUp(Keys.Right))
                {
                    keyboard_right(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Right) && keyState.IsKeyUp(Keys.Right))
                {
                    keyboard_right(false);
                }
                // Z, Q, S, D and W, A repeat the arrow mapping for two keyboard layouts. Each key
                // reports its own edges, so two keys bound to the same callback each send their
                // own true and false.
                if (keyState.IsKeyDown(Keys.Z) && keyOldState.IsKeyUp(Keys.Z))
                {
                    keyboard_up(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Z) && keyState.IsKeyUp(Keys.Z))
                {
                    keyboard_up(false);
                }
                if (keyState.IsKeyDown(Keys.S) && keyOldState.IsKeyUp(Keys.S))
                {
                    keyboard_down(true);
                }
                else if (keyOldState.IsKeyDown(Keys.S) && keyState.IsKeyUp(Keys.S))
                {
                    keyboard_down(false);
                }
                if (keyState.IsKeyDown(Keys.Q) && keyOldState.IsKeyUp(Keys.Q))
                {
                    keyboard_left(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Q) && keyState.IsKeyUp(Keys.Q))
                {
                    keyboard_left(false);
                }
                if (keyState.IsKeyDown(Keys.D) && keyOldState.IsKeyUp(Keys.D))
                {
                    keyboard_right(true);
                }
                else if (keyOldState.IsKeyDown(Keys.D) && keyState.IsKeyUp(Keys.D))
                {
                    keyboard_right(false);
                }
                if (keyState.IsKeyDown(Keys.W) && keyOldState.IsKeyUp(Keys.W))
                {
                    keyboard_up(true);
                }
                else if (keyOldState.IsKeyDown(Keys.W) && keyState.IsKeyUp(Keys.W))
                {
                    keyboard_up(false);
                }
                if (keyState.IsKeyDown(Keys.A) && keyOldState.IsKeyUp(Keys.A))
                {
                    keyboard_left(true);
                }
                else if (keyOldState.IsKeyDown(Keys.A) && keyState.IsKeyUp(Keys.A))
                {
                    keyboard_left(false);
                }

                if (keyState.IsKeyDown(Keys.Enter) && keyOldState.IsKeyUp(Keys.Enter))
                {
                    keyboard_enter(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Enter) && keyState.IsKeyUp(Keys.Enter))
                {
                    keyboard_enter(false);
                }

                if (keyState.IsKeyDown(Keys.Escape) && keyOldState.IsKeyUp(Keys.Escape))
                {
                    keyboard_esc(true);
                }
                else if (keyOldState.IsKeyDown(Keys.Escape) && keyState.IsKeyUp(Keys.Escape))
                {
                    keyboard_esc(false);
                }

                // Either Control key drives keyboard_ctrl, each with its own press and release
                // edges.
                if (keyState.IsKeyDown(Keys.LeftControl) && keyOldState.IsKeyUp(Keys.LeftControl))
                {
                    keyboard_ctrl(true);
                }
                else if (keyOldState.IsKeyDown(Keys.LeftControl) && keyState.IsKeyUp(Keys.LeftControl))
                {
                    keyboard_ctrl(false);
                }
                if (keyState.IsKeyDown(Keys.RightControl) && keyOldState.IsKeyUp(Keys.RightControl))
                {
                    keyboard_ctrl(true);
                }
                else if (keyOldState.IsKeyDown(Keys.RightControl) && keyState.IsKeyUp(Keys.RightControl))
                {
                    keyboard_ctrl(false);
                }

                // The old state is updated only inside the changed branch; when nothing changed,
                // old and new are already equal.
                keyOldState = keyState;
            }
            #endregion

            #region "Souris"

            if (mouseState != mouseOldState)
            {
                // These tests look only at the current state, not at an edge, so any mouse change
                // while the left button is held, movement included, sends another true.
                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    mouse_click(true);
                }
                if (mouseState.RightButton == ButtonState.Pressed)
                {
                    mouse_clickdroit(true);
                }

                // Offset from the viewport centre, using integer halves of its size: a cursor at
                // (530,280) in a 1024x576 viewport gives (18,-8). Recentring then makes the next
                // offset the movement since this one.
                mouseMove.X = mouseState.X - GraphicsDevice.Viewport.Width / 2;
                mouseMove.Y = mouseState.Y - GraphicsDevice.Viewport.Height / 2;
                if (activateMouseMove) Mouse.SetPosition(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height / 2);
                mouseOldState = mouseState;
            }

            #endregion

            #region "Gamepad"

            // PLAYER 1
            padStateP1 = GamePad.GetState(player1);
            // Pad handling mirrors the keyboard: buttons and the D-pad send true on press and
            // false on release, and the whole block is skipped when the pad state has not changed.
            if (padStateP1 != padOldStateP1)
            {
                #region "Buttons"

                if (padStateP1.Buttons.A == ButtonState.Pressed && padOldStateP1.Buttons.A == ButtonState.Released)
                {
                    pad1_A(true);
                }
                else if (padOldStateP1.Buttons.A == ButtonState.Pressed && padStateP1.Buttons.A == ButtonState.Released)
                {
                    pad1_A(false);
                }
                if (padStateP1.Buttons.B == ButtonState.Pressed && padOldStateP1.Buttons.B == ButtonState.Released)
                {
                    pad1_B(true);
                }
                else if (padOldStateP1.Buttons.B == ButtonState.Pressed && padStateP1.Buttons.B == ButtonState.Released)
                {
                    pad1_B(false);
                }
                if (padStateP1.Buttons.Y == ButtonState.Pressed && padOldStateP1.Buttons.Y == ButtonState.Released)
                {
                    pad1_Y(true);
                }
                else if (padOldStateP1.Buttons.Y == ButtonState.Pressed && padStateP1.Buttons.Y == ButtonState.Released)
                {
                    pad1_Y(false);
                }

                if (padStateP1.Buttons.X == ButtonState.Pressed && padOldStateP1.Buttons.X == ButtonState.Released)
                {
                    pad1_X(true);
                }
                else if (padOldStateP1.Buttons.X == ButtonState.Pressed && padStateP1.Buttons.X == ButtonState.Released)
                {
                    pad1_X(false);
                }
                if (padStateP1.Buttons.Start == ButtonState.Pressed && padOldStateP1.Buttons.Start == ButtonState.Released)
                {
                    pad1_Start(true);
                }
                else if (padOldStateP1.Buttons.Start == ButtonState.Pressed && padStateP1.Buttons.Start == ButtonState.Released)
                {
                    pad1_Start(false);
                }

                if (padStateP1.Buttons.Back == ButtonState.Pressed && padOldStateP1.Buttons.Back == ButtonState.Released)
                {
                    pad1_Back(true);
                }
                else if (padOldStateP1.Buttons.Back == ButtonState.Pressed && padStateP1.Buttons.Back == ButtonState.Released)
                {
                    pad1_Back(false);
                }
                if (padStateP1.Buttons.BigButton == ButtonState.Pressed && padOldStateP1.Buttons.BigButton == ButtonState.Released)
                {
                    pad1_BigButton(true);
                }
                else if (padOldStateP1.Buttons.BigButton == ButtonState.Pressed && padStateP1.Buttons.BigButton == ButtonState.Released)
                {
                    pad1_BigButton(false);
                }

                if (padStateP1.Buttons.LeftShoulder == ButtonState.Pressed && padOldStateP1.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad1_LeftShoulder(true);
                }
                else if (padOldStateP1.Buttons.LeftShoulder == ButtonState.Pressed && padStateP1.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad1_LeftShoulder(false);
                }
                if (padStateP1.Buttons.RightShoulder == ButtonState.Pressed && padOldStateP1.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad1_RightShoulder(true);
                }
                else if (padOldStateP1.Buttons.RightShoulder == ButtonState.Pressed && padStateP1.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad1_RightShoulder(false);
                }

                if (padStateP1.Buttons.LeftStick == ButtonState.Pressed && padOldStateP1.Buttons.LeftStick == ButtonState.Released)
                {
                    pad1_LeftStickButton(true);
                }
                else if (padOldStateP1.Buttons.LeftStick == ButtonState.Pressed && padStateP1.Buttons.LeftStick == ButtonState.Released)
                {
                    pad1_LeftStickButton(false);
                }
                if (padStateP1.Buttons.RightStick == ButtonState.Pressed && padOldStateP1.Buttons.RightStick == ButtonState.Released)
                {
                    pad1_RightStickButton(true);
                }
                else if (padOldStateP1.Buttons.RightStick == ButtonState.Pressed && padStateP1.Buttons.RightStick == ButtonState.Released)
                {
                    pad1_RightStickButton(false);
                }

                if (padStateP1.DPad.Down == ButtonState.Pressed && padOldStateP1.DPad.Down == ButtonState.Released)
                {
                    pad1_DPadDown(true);
                }
                else if (padOldStateP1.DPad.Down == ButtonState.Pressed && padStateP1.DPad.Down == ButtonState.Released)
                {
                    pad1_DPadDown(false);
                }
                if (padStateP1.DPad.Left == ButtonState.Pressed && padOldStateP1.DPad.Left == ButtonState.Released)
                {
                    pad1_DPadLeft(true);
                }
                else if (padOldStateP1.DPad.Left == ButtonState.Pressed && padStateP1.DPad.Left == ButtonState.Released)
                {
                    pad1_DPadLeft(false);
                }
                if (padStateP1.DPad.Right == ButtonState.Pressed && padOldStateP1.DPad.Right == ButtonState.Released)
                {
                    pad1_DPadRight(true);
                }
                else if (padOldStateP1.DPad.Right == ButtonState.Pressed && padStateP1.DPad.Right == ButtonState.Released)
                {
                    pad1_DPadRight(false);
                }
                if (padStateP1.DPad.Up == ButtonState.Pressed && padOldStateP1.DPad.Up == ButtonState.Released)
                {
                    pad1_DPadUp(true);
                }
                else if (padOldStateP1.DPad.Up == ButtonState.Pressed && padStateP1.DPad.Up == ButtonState.Released)
                {
                    pad1_DPadUp(false);
                }
                #endregion

                #region "Trigger"

                // Triggers and sticks send the new value on any change, however small, not just on
                // edges; a trigger eased from 0.2 to 0.25 sends 0.25.
                if (padStateP1.Triggers.Left != padOldStateP1.Triggers.Left)
                {
                    pad1_LeftTrig(padStateP1.Triggers.Left);
                }
                if (padStateP1.Triggers.Right != padOldStateP1.Triggers.Right)
                {
                    pad1_RightTrig(padStateP1.Triggers.Right);
                }

                if (padStateP1.ThumbSticks.Left.X != padOldStateP1.ThumbSticks.Left.X)
                {
                    // Stick X is negated before dispatch, so pushing the left stick fully left,
                    // -1, delivers 1; Y passes through unchanged.
                    pad1_LeftStickX(-padStateP1.ThumbSticks.Left.X);

                }
                if (padStateP1.ThumbSticks.Left.Y != padOldStateP1.ThumbSticks.Left.Y)
                {
                    pad1_LeftStickY(padStateP1.ThumbSticks.Left.Y);
                }

                if (padStateP1.ThumbSticks.Right.X != padOldStateP1.ThumbSticks.Right.X)
                {
                    pad1_RightStickX(-padStateP1.ThumbSticks.Right.X); //inversion a cause de la technique utilisee
                }
                if (padStateP1.ThumbSticks.Right.Y != padOldStateP1.ThumbSticks.Right.Y)
                {
                    pad1_RightStickY(padStateP1.ThumbSticks.Right.Y);
                }

                #endregion

                // Saved inside the changed branch, so the next poll compares against the state
                // that was last dispatched.
                padOldStateP1 = padStateP1;
            }


            // PLAYER 2
            padStateP2 = GamePad.GetState(player2);
            // Players 2 to 4 repeat the player 1 logic on their own states and pad callbacks; only
            // pad 1's old state is seeded in awakening.
            if (padStateP2 != padOldStateP2)
            {
                #region "Buttons"

                if (padStateP2.Buttons.A == ButtonState.Pressed && padOldStateP2.Buttons.A == ButtonState.Released)
                {
                    pad2_A(true);
                }
                else if (padOldStateP2.Buttons.A == ButtonState.Pressed && padStateP2.Buttons.A == ButtonState.Released)
                {
                    pad2_A(false);
                }
                if (padStateP2.Buttons.B == ButtonState.Pressed && padOldStateP2.Buttons.B == ButtonState.Released)
                {
                    pad2_B(true);
                }
                else if (padOldStateP2.Buttons.B == ButtonState.Pressed && padStateP2.Buttons.B == ButtonState.Released)
                {
                    pad2_B(false);
                }
                if (padStateP2.Buttons.Y == ButtonState.Pressed && padOldStateP2.Buttons.Y == ButtonState.Released)
                {
                    pad2_Y(true);
                }
                else if (padOldStateP2.Buttons.Y == ButtonState.Pressed && padStateP2.Buttons.Y == ButtonState.Released)
                {
                    pad2_Y(false);
                }

                if (padStateP2.Buttons.X == ButtonState.Pressed && padOldStateP2.Buttons.X == ButtonState.Released)
                {
                    pad2_X(true);
                }
                else if (padOldStateP2.Buttons.X == ButtonState.Pressed && padStateP2.Buttons.X == ButtonState.Released)
                {
                    pad2_X(false);
                }
                if (padStateP2.Buttons.Start == ButtonState.Pressed && padOldStateP2.Buttons.Start == ButtonState.Released)
                {
                    pad2_Start(true);
                }
                else if (padOldStateP2.Buttons.Start == ButtonState.Pressed && padStateP2.Buttons.Start == ButtonState.Released)
                {
                    pad2_Start(false);
                }

                if (padStateP2.Buttons.Back == ButtonState.Pressed && padOldStateP2.Buttons.Back == ButtonState.Released)
                {
                    pad2_Back(true);
                }
                else if (padOldStateP2.Buttons.Back == ButtonState.Pressed && padStateP2.Buttons.Back == ButtonState.Released)
                {
                    pad2_Back(false);
                }
                if (padStateP2.Buttons.BigButton == ButtonState.Pressed && padOldStateP2.Buttons.BigButton == ButtonState.Released)
                {
                    pad2_BigButton(true);
                }
                else if (padOldStateP2.Buttons.BigButton == ButtonState.Pressed && padStateP2.Buttons.BigButton == ButtonState.Released)
                {
                    pad2_BigButton(false);
                }

                if (padStateP2.Buttons.LeftShoulder == ButtonState.Pressed && padOldStateP2.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad2_LeftShoulder(true);
                }
                else if (padOldStateP2.Buttons.LeftShoulder == ButtonState.Pressed && padStateP2.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad2_LeftShoulder(false);
                }
                if (padStateP2.Buttons.RightShoulder == ButtonState.Pressed && padOldStateP2.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad2_RightShoulder(true);
                }
                else if (padOldStateP2.Buttons.RightShoulder == ButtonState.Pressed && padStateP2.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad2_RightShoulder(false);
                }

                if (padStateP2.Buttons.LeftStick == ButtonState.Pressed && padOldStateP2.Buttons.LeftStick == ButtonState.Released)
                {
                    pad2_LeftStickButton(true);
                }
                else if (padOldStateP2.Buttons.LeftStick == ButtonState.Pressed && padStateP2.Buttons.LeftStick == ButtonState.Released)
                {
                    pad2_LeftStickButton(false);
                }
                if (padStateP2.Buttons.RightStick == ButtonState.Pressed && padOldStateP2.Buttons.RightStick == ButtonState.Released)
                {
                    pad2_RightStickButton(true);
                }
                else if (padOldStateP2.Buttons.RightStick == ButtonState.Pressed && padStateP2.Buttons.RightStick == ButtonState.Released)
                {
                    pad2_RightStickButton(false);
                }

                if (padStateP2.DPad.Down == ButtonState.Pressed && padOldStateP2.DPad.Down == ButtonState.Released)
                {
                    pad2_DPadDown(true);
                }
                else if (padOldStateP2.DPad.Down == ButtonState.Pressed && padStateP2.DPad.Down == ButtonState.Released)
                {
                    pad2_DPadDown(false);
                }
                if (padStateP2.DPad.Left == ButtonState.Pressed && padOldStateP2.DPad.Left == ButtonState.Released)
                {
                    pad2_DPadLeft(true);
                }
                else if (padOldStateP2.DPad.Left == ButtonState.Pressed && padStateP2.DPad.Left == ButtonState.Released)
                {
                    pad2_DPadLeft(false);
                }
                if (padStateP2.DPad.Right == ButtonState.Pressed && padOldStateP2.DPad.Right == ButtonState.Released)
                {
                    pad2_DPadRight(true);
                }
                else if (padOldStateP2.DPad.Right == ButtonState.Pressed && padStateP2.DPad.Right == ButtonState.Released)
                {
                    pad2_DPadRight(false);
                }
                if (padStateP2.DPad.Up == ButtonState.Pressed && padOldStateP2.DPad.Up == ButtonState.Released)
                {
                    pad2_DPadUp(true);
                }
                else if (padOldStateP2.DPad.Up == ButtonState.Pressed && padStateP2.DPad.Up == ButtonState.Released)
                {
                    pad2_DPadUp(false);
                }
                #endregion

                #region "Trigger"

                if (padStateP2.Triggers.Left != padOldStateP2.Triggers.Left)
                {
                    pad2_LeftTrig(padStateP2.Triggers.Left);
                }
                if (padStateP2.Triggers.Right != padOldStateP2.Triggers.Right)
                {
                    pad2_RightTrig(padStateP2.Triggers.Right);
                }

                if (padStateP2.ThumbSticks.Left.X != padOldStateP2.ThumbSticks.Left.X)
                {
                    pad2_LeftStickX(-padStateP2.ThumbSticks.Left.X);

                }
                if (padStateP2.ThumbSticks.Left.Y != padOldStateP2.ThumbSticks.Left.Y)
                {
                    pad2_LeftStickY(padStateP2.ThumbSticks.Left.Y);
                }

                if (padStateP2.ThumbSticks.Right.X != padOldStateP2.ThumbSticks.Right.X)
                {
                    pad2_RightStickX(-padStateP2.ThumbSticks.Right.X); //inversion a cause de la technique utilisee
                }
                if (padStateP2.ThumbSticks.Right.Y != padOldStateP2.ThumbSticks.Right.Y)
                {
                    pad2_RightStickY(padStateP2.ThumbSticks.Right.Y);
                }

                #endregion

                padOldStateP2 = padStateP2;

            }

            // PLAYER 3 
            padStateP3 = GamePad.GetState(player3);
            if (padStateP3 != padOldStateP3)
            {
                #region "Buttons"

                if (padStateP3.Buttons.A == ButtonState.Pressed && padOldStateP3.Buttons.A == ButtonState.Released)
                {
                    pad3_A(true);
                }
                else if (padOldStateP3.Buttons.A == ButtonState.Pressed && padStateP3.Buttons.A == ButtonState.Released)
                {
                    pad3_A(false);
                }
                if (padStateP3.Buttons.B == ButtonState.Pressed && padOldStateP3.Buttons.B == ButtonState.Released)
                {
                    pad3_B(true);
                }
                else if (padOldStateP3.Buttons.B == ButtonState.Pressed && padStateP3.Buttons.B == ButtonState.Released)
                {
                    pad3_B(false);
                }
                if (padStateP3.Buttons.Y == ButtonState.Pressed && padOldStateP3.Buttons.Y == ButtonState.Released)
                {
                    pad3_Y(true);
                }
                else if (padOldStateP3.Buttons.Y == ButtonState.Pressed && padStateP3.Buttons.Y == ButtonState.Released)
                {
                    pad3_Y(false);
                }

                if (padStateP3.Buttons.X == ButtonState.Pressed && padOldStateP3.Buttons.X == ButtonState.Released)
                {
                    pad3_X(true);
                }
                else if (padOldStateP3.Buttons.X == ButtonState.Pressed && padStateP3.Buttons.X == ButtonState.Released)
                {
                    pad3_X(false);
                }
                if (padStateP3.Buttons.Start == ButtonState.Pressed && padOldStateP3.Buttons.Start == ButtonState.Released)
                {
                    pad3_Start(true);
                }
                else if (padOldStateP3.Buttons.Start == ButtonState.Pressed && padStateP3.Buttons.Start == ButtonState.Released)
                {
                    pad3_Start(false);
                }

                if (padStateP3.Buttons.Back == ButtonState.Pressed && padOldStateP3.Buttons.Back == ButtonState.Released)
                {
                    pad3_Back(true);
                }
                else if (padOldStateP3.Buttons.Back == ButtonState.Pressed && padStateP3.Buttons.Back == ButtonState.Released)
                {
                    pad3_Back(false);
                }
                if (padStateP3.Buttons.BigButton == ButtonState.Pressed && padOldStateP3.Buttons.BigButton == ButtonState.Released)
                {
                    pad3_BigButton(true);
                }
                else if (padOldStateP3.Buttons.BigButton == ButtonState.Pressed && padStateP3.Buttons.BigButton == ButtonState.Released)
                {
                    pad3_BigButton(false);
                }

                if (padStateP3.Buttons.LeftShoulder == ButtonState.Pressed && padOldStateP3.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad3_LeftShoulder(true);
                }
                else if (padOldStateP3.Buttons.LeftShoulder == ButtonState.Pressed && padStateP3.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad3_LeftShoulder(false);
                }
                if (padStateP3.Buttons.RightShoulder == ButtonState.Pressed && padOldStateP3.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad3_RightShoulder(true);
                }
                else if (padOldStateP3.Buttons.RightShoulder == ButtonState.Pressed && padStateP3.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad3_RightShoulder(false);
                }

                if (padStateP3.Buttons.LeftStick == ButtonState.Pressed && padOldStateP3.Buttons.LeftStick == ButtonState.Released)
                {
                    pad3_LeftStickButton(true);
                }
                else if (padOldStateP3.Buttons.LeftStick == ButtonState.Pressed && padStateP3.Buttons.LeftStick == ButtonState.Released)
                {
                    pad3_LeftStickButton(false);
                }
                if (padStateP3.Buttons.RightStick == ButtonState.Pressed && padOldStateP3.Buttons.RightStick == ButtonState.Released)
                {
                    pad3_RightStickButton(true);
                }
                else if (padOldStateP3.Buttons.RightStick == ButtonState.Pressed && padStateP3.Buttons.RightStick == ButtonState.Released)
                {
                    pad3_RightStickButton(false);
                }

                if (padStateP3.DPad.Down == ButtonState.Pressed && padOldStateP3.DPad.Down == ButtonState.Released)
                {
                    pad3_DPadDown(true);
                }
                else if (padOldStateP3.DPad.Down == ButtonState.Pressed && padStateP3.DPad.Down == ButtonState.Released)
                {
                    pad3_DPadDown(false);
                }
                if (padStateP3.DPad.Left == ButtonState.Pressed && padOldStateP3.DPad.Left == ButtonState.Released)
                {
                    pad3_DPadLeft(true);
                }
                else if (padOldStateP3.DPad.Left == ButtonState.Pressed && padStateP3.DPad.Left == ButtonState.Released)
                {
                    pad3_DPadLeft(false);
                }
                if (padStateP3.DPad.Right == ButtonState.Pressed && padOldStateP3.DPad.Right == ButtonState.Released)
                {
                    pad3_DPadRight(true);
                }
                else if (padOldStateP3.DPad.Right == ButtonState.Pressed && padStateP3.DPad.Right == ButtonState.Released)
                {
                    pad3_DPadRight(false);
                }
                if (padStateP3.DPad.Up == ButtonState.Pressed && padOldStateP3.DPad.Up == ButtonState.Released)
                {
                    pad3_DPadUp(true);
                }
                else if (padOldStateP3.DPad.Up == ButtonState.Pressed && padStateP3.DPad.Up == ButtonState.Released)
                {
                    pad3_DPadUp(false);
                }
                #endregion

                #region "Trigger"

                if (padStateP3.Triggers.Left != padOldStateP3.Triggers.Left)
                {
                    pad3_LeftTrig(padStateP3.Triggers.Left);
                }
                if (padStateP3.Triggers.Right != padOldStateP3.Triggers.Right)
                {
                    pad3_RightTrig(padStateP3.Triggers.Right);
                }

                if (padStateP3.ThumbSticks.Left.X != padOldStateP3.ThumbSticks.Left.X)
                {
                    pad3_LeftStickX(-padStateP3.ThumbSticks.Left.X);

                }
                if (padStateP3.ThumbSticks.Left.Y != padOldStateP3.ThumbSticks.Left.Y)
                {
                    pad3_LeftStickY(padStateP3.ThumbSticks.Left.Y);
                }

                if (padStateP3.ThumbSticks.Right.X != padOldStateP3.ThumbSticks.Right.X)
                {
                    pad3_RightStickX(-padStateP3.ThumbSticks.Right.X); //inversion a cause de la technique utilisee
                }
                if (padStateP3.ThumbSticks.Right.Y != padOldStateP3.ThumbSticks.Right.Y)
                {
                    pad3_RightStickY(padStateP3.ThumbSticks.Right.Y);
                }

                #endregion

                padOldStateP3 = padStateP3;

            }

            //PLAYER 4
            padStateP4 = GamePad.GetState(player4);
            if (padStateP4 != padOldStateP4)
            {
                #region "Buttons"

                if (padStateP4.Buttons.A == ButtonState.Pressed && padOldStateP4.Buttons.A == ButtonState.Released)
                {
                    pad4_A(true);
                }
                else if (padOldStateP4.Buttons.A == ButtonState.Pressed && padStateP4.Buttons.A == ButtonState.Released)
                {
                    pad4_A(false);
                }
                if (padStateP4.Buttons.B == ButtonState.Pressed && padOldStateP4.Buttons.B == ButtonState.Released)
                {
                    pad4_B(true);
                }
                else if (padOldStateP4.Buttons.B == ButtonState.Pressed && padStateP4.Buttons.B == ButtonState.Released)
                {
                    pad4_B(false);
                }
                if (padStateP4.Buttons.Y == ButtonState.Pressed && padOldStateP4.Buttons.Y == ButtonState.Released)
                {
                    pad4_Y(true);
                }
                else if (padOldStateP4.Buttons.Y == ButtonState.Pressed && padStateP4.Buttons.Y == ButtonState.Released)
                {
                    pad4_Y(false);
                }

                if (padStateP4.Buttons.X == ButtonState.Pressed && padOldStateP4.Buttons.X == ButtonState.Released)
                {
                    pad4_X(true);
                }
                else if (padOldStateP4.Buttons.X == ButtonState.Pressed && padStateP4.Buttons.X == ButtonState.Released)
                {
                    pad4_X(false);
                }
                if (padStateP4.Buttons.Start == ButtonState.Pressed && padOldStateP4.Buttons.Start == ButtonState.Released)
                {
                    pad4_Start(true);
                }
                else if (padOldStateP4.Buttons.Start == ButtonState.Pressed && padStateP4.Buttons.Start == ButtonState.Released)
                {
                    pad4_Start(false);
                }

                if (padStateP4.Buttons.Back == ButtonState.Pressed && padOldStateP4.Buttons.Back == ButtonState.Released)
                {
                    pad4_Back(true);
                }
                else if (padOldStateP4.Buttons.Back == ButtonState.Pressed && padStateP4.Buttons.Back == ButtonState.Released)
                {
                    pad4_Back(false);
                }
                if (padStateP4.Buttons.BigButton == ButtonState.Pressed && padOldStateP4.Buttons.BigButton == ButtonState.Released)
                {
                    pad4_BigButton(true);
                }
                else if (padOldStateP4.Buttons.BigButton == ButtonState.Pressed && padStateP4.Buttons.BigButton == ButtonState.Released)
                {
                    pad4_BigButton(false);
                }

                if (padStateP4.Buttons.LeftShoulder == ButtonState.Pressed && padOldStateP4.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad4_LeftShoulder(true);
                }
                else if (padOldStateP4.Buttons.LeftShoulder == ButtonState.Pressed && padStateP4.Buttons.LeftShoulder == ButtonState.Released)
                {
                    pad4_LeftShoulder(false);
                }
                if (padStateP4.Buttons.RightShoulder == ButtonState.Pressed && padOldStateP4.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad4_RightShoulder(true);
                }
                else if (padOldStateP4.Buttons.RightShoulder == ButtonState.Pressed && padStateP4.Buttons.RightShoulder == ButtonState.Released)
                {
                    pad4_RightShoulder(false);
                }

                if (padStateP4.Buttons.LeftStick == ButtonState.Pressed && padOldStateP4.Buttons.LeftStick == ButtonState.Released)
                {
                    pad4_LeftStickButton(true);
                }
                else if (padOldStateP4.Buttons.LeftStick == ButtonState.Pressed && padStateP4.Buttons.LeftStick == ButtonState.Released)
                {
                    pad4_LeftStickButton(false);
                }
                if (padStateP4.Buttons.RightStick == ButtonState.Pressed && padOldStateP4.Buttons.RightStick == ButtonState.Released)
                {
                    pad4_RightStickButton(true);
                }
                else if (padOldStateP4.Buttons.RightStick == ButtonState.Pressed && padStateP4.Buttons.RightStick == ButtonState.Released)
                {
                    pad4_RightStickButton(false);
                }

                if (padStateP4.DPad.Down == ButtonState.Pressed && padOldStateP4.DPad.Down == ButtonState.Released)
                {
                    pad4_DPadDown(true);
                }
                else if (padOldStateP4.DPad.Down == ButtonState.Pressed && padStateP4.DPad.Down == ButtonState.Released)
                {
                    pad4_DPadDown(false);
                }
                if (padStateP4.DPad.Left == ButtonState.Pressed && padOldStateP4.DPad.Left == ButtonState.Released)
                {
                    pad4_DPadLeft(true);
                }
                else if (padOldStateP4.DPad.Left == ButtonState.Pressed && padStateP4.DPad.Left == ButtonState.Released)
                {
                    pad4_DPadLeft(false);
                }
                if (padStateP4.DPad.Right == ButtonState.Pressed && padOldStateP4.DPad.Right == ButtonState.Released)
                {
                    pad4_DPadRight(true);
                }
                else if (padOldStateP4.DPad.Right == ButtonState.Pressed && padStateP4.DPad.Right == ButtonState.Released)
                {
                    pad4_DPadRight(false);
                }
                if (padStateP4.DPad.Up == ButtonState.Pressed && padOldStateP4.DPad.Up == ButtonState.Released)
                {
                    pad4_DPadUp(true);
                }
                else if (padOldStateP4.DPad.Up == ButtonState.Pressed && padStateP4.DPad.Up == ButtonState.Released)
                {
                    pad4_DPadUp(false);
                }
                #endregion

                #region "Trigger"

                if (padStateP4.Triggers.Left != padOldStateP4.Triggers.Left)
                {
                    pad4_LeftTrig(padStateP4.Triggers.Left);
                }
                if (padStateP4.Triggers.Right != padOldStateP4.Triggers.Right)
                {
                    pad4_RightTrig(padStateP4.Triggers.Right);
                }

                if (padStateP4.ThumbSticks.Left.X != padOldStateP4.ThumbSticks.Left.X)
                {
                    pad4_LeftStickX(-padStateP4.ThumbSticks.Left.X);

                }
                if (padStateP4.ThumbSticks.Left.Y != padOldStateP4.ThumbSticks.Left.Y)
                {
                    pad4_LeftStickY(padStateP4.ThumbSticks.Left.Y);
                }

                if (padStateP4.ThumbSticks.Right.X != padOldStateP4.ThumbSticks.Right.X)
                {
                    pad4_RightStickX(-padStateP4.ThumbSticks.Right.X); //inversion a cause de la technique utilisee
                }
                if (padStateP4.ThumbSticks.Right.Y != padOldStateP4.ThumbSticks.Right.Y)
                {
                    pad4_RightStickY(padStateP4.ThumbSticks.Right.Y);
                }

                #endregion

                padOldStateP4 = padStateP4;

            }

            #endregion

        }
        #endregion



    }
}
