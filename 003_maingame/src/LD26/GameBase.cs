/*
 * Hosts the game loop. The constructor sets a 1280x720 back buffer and registers the static
 * instance. LoadContent passes the resolutions to d6 together with xgame.GameStart. Each Update
 * and Draw brackets the base and d6 calls with xgame's Before and After hooks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using BlastProcessing;
using Griffon;

namespace LD26
{
	public class GameBase : Game
	{
		public static GameBase game;
		public GraphicsDeviceManager graphics;

		
		public GameBase()
		{
			graphics = new GraphicsDeviceManager(this);

			Content.RootDirectory = "Content";
			
			// Gamer services are added only when d6.XBOX is set.
			if( d6.XBOX ){ Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this)); }
			
			game = this;
			XACT.EnableXACT = false;
			xgame.fullscreen = false;
			
			// LoadContent reads these preferred sizes, so they must be set before the device is
			// created.
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			
			if(xgame.fullscreen)
			{
				DisplayMode dm = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
				graphics.PreferredBackBufferWidth = dm.Width;
				graphics.PreferredBackBufferHeight = dm.Height;
			}
			
			graphics.SynchronizeWithVerticalRetrace = true;
		}
		
		protected override sealed void LoadContent()
		{
			d6.GuiResX = graphics.PreferredBackBufferWidth;
			d6.GuiResY = graphics.PreferredBackBufferHeight;
			d6.RenderResX = graphics.PreferredBackBufferWidth;
			d6.RenderResY = graphics.PreferredBackBufferHeight;
			// The post resolution is a third of the back buffer using integer division: 1280/3 =
			// 426 and 720/3 = 240.
			d6.PostResX = graphics.PreferredBackBufferWidth/3;
			d6.PostResY = graphics.PreferredBackBufferHeight/3;
			d6.BaseAALevel = 0;

			d6.awakening(graphics, this, Content, xgame.GameStart);
			
			
			if( !d6.XBOX && xgame.fullscreen )
			{
				d6.game.Window.BeginScreenDeviceChange(true);
				d6.game.Window.EndScreenDeviceChange(d6.game.Window.ScreenDeviceName);
			}
			
		}
		
		protected override sealed void Update(GameTime gametime)
		{
			// Order is BeforeUpdate, then the base components, then d6.Update, then AfterUpdate.
			// Draw below follows the same pattern.
			xgame.BeforeUpdate();
			
			base.Update(gametime);
			d6.Update(gametime);

			xgame.AfterUpdate();
		}
		
		protected override sealed void Draw(GameTime gametime)
		{
			xgame.BeforeDraw();
			
			base.Draw(gametime);
			d6.Draw(gametime);
			
			xgame.AfterDraw();
		}
		
		protected override sealed void OnExiting(object sender, ExitingEventArgs args)
		{
			// d6.QuitClean runs before the base handler, while the game is still exiting.
			d6.QuitClean();
			base.OnExiting(sender, args);
		}
	}
}
