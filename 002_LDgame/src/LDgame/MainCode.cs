/*
 * Sets up the game window and runs the frame loop. The constructor sizes the back buffer to the
 * desktop's current display mode but keeps the window non-fullscreen with vsync on. LoadContent
 * copies that size into the d6 resolution fields and then calls d6.awakening with
 * ldgame.GameStart. After that, every Update and Draw runs the base and d6 passes between ldgame's
 * before and after hooks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Griffon;
using Microsoft.Xna.Framework.GamerServices;

namespace LDgame
{
    public class GameBase : Game
    {
        /// <summary>
        /// Set to this in the constructor, so other code can reach the running instance statically.
        /// </summary>
        public static GameBase game;
        public GraphicsDeviceManager graphics;
        public GameBase()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            if (d6.XBOX)
                Components.Add(new GamerServicesComponent(this));
            game = this;

            // A 1920x1080 desktop, for example, gives a 1920x1080 windowed back buffer.
            DisplayMode dp = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            graphics.PreferredBackBufferWidth = dp.Width;
            graphics.PreferredBackBufferHeight = dp.Height;

            graphics.IsFullScreen = false;
            graphics.SynchronizeWithVerticalRetrace = true;
        }
        protected sealed override void LoadContent()
        {
            d6.GuiResX = graphics.PreferredBackBufferWidth;
            d6.GuiResY = graphics.PreferredBackBufferHeight;

            d6.RenderResX = graphics.PreferredBackBufferWidth;
            d6.RenderResY = graphics.PreferredBackBufferHeight;

            // Integer division by four on each axis, so 1920x1080 gives 480x270.
            d6.PostResX = graphics.PreferredBackBufferWidth/4;
            d6.PostResY = graphics.PreferredBackBufferHeight/4;
            d6.awakening(graphics, this, Content, ldgame.GameStart);
            d6.game.Window.BeginScreenDeviceChange(true);
            d6.game.Window.EndScreenDeviceChange(d6.game.Window.ScreenDeviceName);
        }
        protected sealed override void Update(GameTime gametime)
        {
            // The ldgame hooks bracket both the base update and d6's update, so they run before
            // and after all of them each frame.
            ldgame.BeforeUpdate();
                base.Update(gametime);
                d6.Update(gametime);
            ldgame.AfterUpdate();
        }
        protected sealed override void Draw(GameTime gametime)
        {
            ldgame.BeforeDraw();
                base.Draw(gametime);
                d6.Draw(gametime);
            ldgame.AfterDraw();
        }
    }
}
