using Griffon;

namespace LDgame
{
    public class Map_1 : Map
    {
        public Map_1()
        {
            Chapter = "bleh";
        }

        public override Map GetThis()
        {
            return new Map_1();
        }

        protected override bool LoadObjets(Microsoft.Xna.Framework.Graphics.ModelMesh mesh)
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
                meshLoadCallback = LoadObjets,
                scale = 1f,
                ModeleColNom = "Maps/map1_collision",
                modele = "Maps/map1"
            };

            Interieur back = new Interieur()
            {
                scenegraph = scene,
                nom = "map",
                positionY = 50000f,
                scale = 1f,
                modele = "Maps/map1_back"
            };



        }

        public override void OnDelete()
        {
        }

       
    }
   
}
