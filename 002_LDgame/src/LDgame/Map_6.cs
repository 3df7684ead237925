/*
 * Plays the closing fall sequence and returns to the menu. LoadMap reloads the sky, places a floor
 * model and a world model at Y 15000, moves the world along +Y with finito as the completion
 * callback, and resets the camera. finito turns the fade overlay opaque black and schedules fin
 * after a delay of 5000. fin unloads the scene, opens a new MainMenu and fades the overlay's alpha
 * back to 0.
 */
using Griffon;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace LDgame
{
    public class Map_6 : Map
    {
        public Map_6()
        {
            Chapter = "bleh";
        }
        public override Map GetThis()
        {
            return new Map_6();
        }
        protected override bool LoadObjets(ModelMesh mesh)
        {
            return ldgame.LoadObjetsCommuns(mesh, scenegraph);
        }
        protected override void LoadMap(SceneGraph scene)
        {
            d6.Unload2DScene();
            ldgame.bgscene.Unload(false);
            ldgame.MapDirectLoad(ldgame.bgscene, new Map_sky());
            Interieur map = new Interieur()
            {
                scenegraph = scene,
                nom = "map",
                scale = 1f,
                modele = "Maps/solchute"
            };
            SceneObjet3D world = new SceneObjet3D()
            {
                scenegraph = scene,
                nom = "map",
                positionY = 15000f,
                scale = 1f,
                modele = "Maps/worldchute",
                shadowEmit = true
            };

           // The callback container ties finito to this scene.
           world.Moveto(new Vector3(0f, 1f, 0f), 8000f, new CallbackContainer(scene, new voidMod(finito)));

            // Angular velocity is cleared so leftover spin from the previous map does not carry
            // over. The camera is then placed at (0, 200, 5000), pitched 25 and not turned.
            ldgame.camera.velocityAngular = Vector3.Zero;
            ldgame.camera.position = new Vector3(0f, 200f, 5000f);
            ldgame.camera.rotationX = 25f;
            ldgame.camera.rotationY = 0f;
        }
        public void finito()
        {
            // Alpha 255 makes the overlay fully opaque at once.
            ldgame.fadetoblack.teinte = new Color(0, 0, 0, 255);
            d6.Schedule(5000, () => { fin(scenegraph); });
        }
        /// <summary>
        /// Static and given the scene explicitly, so the scheduled lambda only needs scenegraph.
        /// The scene is unloaded before the menu is built, and then the black overlay fades back
        /// over 1000.
        /// </summary>
        public static void fin(SceneGraph scene)
        {
            scene.Unload(true);
            new MainMenu();
            ldgame.fadetoblack.FadeAlpha(1000, 0);
        }
        public override void OnDelete()
        {
        }
    }
}
