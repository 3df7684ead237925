/*
 * Shows the title screen and waits for a player to pick an input. The constructor creates a
 * fullscreen start image at layer depth 0.3. It then binds the start button of all four gamepads
 * and the keyboard's Enter key to start handlers, and Escape to QuitGame. A pad handler records
 * which PlayerIndex pressed start, while Enter marks the keyboard as the player's input. Both then
 * go through StartGame, which loads Map_1 into the main scene.
 */
using Microsoft.Xna.Framework;
using Griffon;
using Microsoft.Xna.Framework.Input;

namespace LDgame
{
    public class MainMenu : GUI
    {
        public MainMenu()
        {

            
            SceneObjet2D titre = new SceneObjet2D()
            {
                gui = this,
                image = "UIs/start",
                positionX = 0,
                positionY = 0,
                layerDepth = 0.3f,
                fullscreen = true,
            };
           

            // Called before the menu assigns its own handlers below.
            ldgame.SetNoControle();
            d6.pad1_Start = p1start;
            d6.pad2_Start = p2start;
            d6.pad3_Start = p3start;
            d6.pad4_Start = p4start;

            d6.keyboard_enter = clavierStart;
            d6.keyboard_esc = QuitGame;

        }
        /// <summary>
        /// Each start handler does nothing when val is false. For example, start pressed on pad
        /// three sets player1 to PlayerIndex.Three and begins the game.
        /// </summary>
        public void p1start(bool val)
        {
            if (!val) return;
            ldgame.SetNoControle();
            d6.player1 = PlayerIndex.One;
            StartGame();
        }
        public void p2start(bool val)
        {
            if (!val) return;
            ldgame.SetNoControle();
            d6.player1 = PlayerIndex.Two;
            StartGame();
        }
        
        public void p3start(bool val)
        {
            if (!val) return;
            ldgame.SetNoControle();
            d6.player1 = PlayerIndex.Three;
            StartGame();
        }
        
        public void p4start(bool val)
        {
            if (!val) return;
            ldgame.SetNoControle();
            d6.player1 = PlayerIndex.Four;
            StartGame();
        }
        /// <summary>
        /// The keyboard path sets KeyboardPlayer and leaves player1 unchanged.
        /// </summary>
        public void clavierStart(bool val)
        {
            if (!val) return;
            ldgame.SetNoControle();
            ldgame.KeyboardPlayer = true;
            StartGame();
        }
        /// <summary>
        /// This is static and calls SetNoControle itself, so it can run without a menu instance,
        /// even though each handler has already made that call.
        /// </summary>
        public static void StartGame()
        {
            ldgame.SetNoControle();
            ldgame.ChangeMap(ldgame.mainscene, new Map_1(), 1); 
        }
        /// <summary>
        /// Unlike the start handlers, this returns when val is true and exits only on a false
        /// value.
        /// </summary>
        public void QuitGame(bool val)
        {
            if (val) return;
            d6.game.Exit();
        }
        
    }
}
