/*
 * Sets up the title screen: it shows a fullscreen title image, clears all pad bindings, then binds
 * each pad's Start, keyboard Enter and Escape to handlers. A Start press records which pad index
 * becomes player one. Enter instead turns on keyboard play with mouse movement. Every start path
 * ends in StartGame, which fades into Map1 at entry point 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Griffon;


namespace LD26
{
    public class MainMenu : GUI
    {

        public MainMenu()
        {
           



            SceneObjet2D titre = new SceneObjet2D();
            titre.gui = this;
            titre.image = "UIs/Titre";
            titre.positionX = 0;
            titre.positionY = 0;
            titre.layerDepth = 0.3f;
            titre.fullscreen = true;



             // Cleared first so no binding from an earlier scene stays active alongside the menu's
             // own.
             xgame.SetNoControle();

             d6.pad1_Start = p1start;
             d6.pad2_Start = p2start;
             d6.pad3_Start = p3start;
             d6.pad4_Start = p4start;

             d6.keyboard_enter = clavierStart;

             d6.keyboard_esc = QuitGame;

        }




         public void p1start(bool val)
        {
            // Acts only on a true value, so a call with false does nothing.
            if (!val) return;
            xgame.SetNoControle();
            d6.player1 = PlayerIndex.One;
            StartGame();

        }

        public void p2start(bool val)
        {
           
            if (!val) return;
            xgame.SetNoControle();
            d6.player1 = PlayerIndex.Two;
            StartGame();

        }

        public void p3start(bool val)
        {
            if (!val) return;
            xgame.SetNoControle();
            d6.player1 = PlayerIndex.Three;
            StartGame();
        }

        public void p4start(bool val)
        {
            if (!val) return;
            xgame.SetNoControle();
            d6.player1 = PlayerIndex.Four;
            StartGame();
        }


        public void clavierStart(bool val)
        {
            if (!val) return;
            xgame.SetNoControle();
            // Keyboard start leaves d6.player1 unchanged and sets the keyboard and mouse flags
            // instead.
            xgame.KeyboardPlayer = true;
            d6.activateMouseMove = true;
            StartGame();
        }


        public static void StartGame()
        {
            xgame.SetNoControle();
            xgame.ChangeMap(xgame.mainscene, new Map1(),1);
        }

        public void QuitGame(bool val)
        {
            // Unlike the start handlers, this one returns on true and exits the game only when
            // called with false.
            if (val) return;
            d6.game.Exit();
        }



    }

   


}
