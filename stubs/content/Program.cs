// Placeholder content for the Griffon games (shared/assets.md): blank art, silent sounds, box models, maps with their
// markers, one 3-bone skeleton with its animation data; the shaders are the stand-ins of Shaders.cs.
// dotnet GriffonContent.dll <LDgame|LD26> <outputContentDir>
using System.Numerics;

namespace GriffonContent
{
    internal static class Program
    {
        static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }

        // marker: small box, Tag = [AABB]
        static Mesh Marque(string nom, Vector3 c, float r) { return new Mesh(nom, true).Box(c - new Vector3(r), c + new Vector3(r)); }
        static Mesh Sphere(string nom, Vector3 c, float r) { return new Mesh(nom).Box(c, r); }

        // floor slab (top at y) and four 600-high walls inside its edges
        static Mesh Decor(float s, float y)
        {
            return new Mesh("decor", true).Box(V(-s, y - 100, -s), V(s, y, s))
                .Box(V(-s, y, -s), V(s, y + 600, -s + 100)).Box(V(-s, y, s - 100), V(s, y + 600, s))
                .Box(V(-s, y, -s + 100), V(-s + 100, y + 600, s - 100)).Box(V(s - 100, y, -s + 100), V(s, y + 600, s - 100));
        }

        // legs on Root, torso on Spine1, head on Head
        static Mesh Corps(float l)
        {
            return new Mesh("corps").Box(V(-l, 0, -15), V(l, 90, 15), false, 0).Box(V(-l, 90, -18), V(l, 165, 18), false, 1)
                .Box(V(-18, 170, -18), V(18, 210, 18), false, 2);
        }

        static void Main(string[] args)
        {
            Write.root = args[1];
            foreach (string n in new[] { "MotionBlur", "GaussianBlur", "Glow", "ShadowFilter", "Combine" })
                Write.Effect("Shaders/Post/" + n, Shaders.Mgfx("Post/" + n));
            Write.Font("Fonts/DefaultFont");
            Write.Texture("UIs/white", 1, 1, new byte[] { 255, 255, 255, 255 });
            Write.Model("Models/Body_collision", "Basic", false,
                Sphere("d6world", V(0, 80, 0), 80), Sphere("d6hit", V(0, 100, 0), 80), Sphere("d6bound", V(0, 100, 0), 150));
            Write.BindPose("Models/Body_bindpose");
            // Any first argument other than LD26 builds the LDgame set. args[1], read above, is
            // the output folder.
            if (args[0] == "LD26") LD26(); else LDgame();
        }

        static void LD26()
        {
            Write.Picture("UIs/Titre", 320, 180, 0x203060FF, 0x101830FF, "LD26|PRESS ENTER");
            Write.Picture("UIs/missionfailed", 320, 180, 0x701010FF, 0x000000FF, "MISSION FAILED");
            Write.Picture("UIs/missionaccomplished", 320, 180, 0x106020FF, 0x000000FF, "MISSION ACCOMPLISHED");
            string[] messages = { "jump", "JUMP: PAD B", "jumpKB", "JUMP: LEFT CLICK", "crouch", "CRAWL: PAD A", "crouchKB", "CRAWL: CTRL",
                "invis", "INVISIBLE: PAD X", "invisKB", "INVISIBLE: RIGHT CLICK", "documents", "DOCUMENTS|A NEW SAFE ZONE IS OPEN" };
            // Entries come in name/text pairs, hence the step of 2. For the seven pairs, i / 4
            // gives 0, 0, 1, 1, 2, 2, 3.
            for (int i = 0; i < messages.Length; i += 2)
                Write.Picture("UIs/" + messages[i], 320, 180, 0, 0x000000A0, messages[i + 1], i / 4);
            foreach (string n in "PickUp safe avion aviongo pas1 pas2 pas3 saut2 fall1 invis3 invis2 FaceLaunch FaceON7_ VolFace".Split(' '))
                Write.Sound("Sons/" + n);

            Write.Model("Maps/sky", "Static", false, new Mesh("ciel").Box(V(-250, -250, -250), V(250, 250, 250), true));
            Write.Model("Maps/map_collision", "Basic", false, Decor(3000, 0));
            Write.Model("Maps/map", "Interior", false, Decor(3000, 0),
                Marque("entry1_nord", V(300, 60, 2400), 20),
                Marque("npc1_path_sud", V(-2000, 100, -1000), 20), Marque("path1_1", V(-2000, 100, -1000), 20),
                Marque("path1_2", V(-1000, 100, -1000), 20), Marque("path1_3", V(-1000, 100, -2000), 20),
                Marque("npc2_ouest", V(2200, 100, 600), 20),
                Marque("jump", V(-1500, 60, 1800), 115), Marque("crawl", V(-800, 60, 1800), 115),
                Marque("invis", V(800, 60, 1800), 115), Marque("safezone1", V(1500, 60, 1800), 115),
                Marque("documents", V(-2400, 60, 600), 115), Marque("safezone4", V(2000, 60, -1000), 115),
                Marque("avion", V(0, 450, -2700), 20), new Mesh("fall", true).Box(V(2200, 0, -2500), V(2800, 400, -1900)));

            // Body and NPC share the same three-box mesh and differ only in the half-width passed
            // to Corps.
            Write.Model("Models/Body", "Skinned", true, Corps(25));
            Write.Model("Models/NPC", "Skinned", true, Corps(35));
            Write.BindPose("Models/NPC_bindpose");
            Write.Anim("Models/Body_pose2", 60, 0);
            Write.Anim("Models/Body_jump", 30, 0.1f);
            Write.Anim("Models/Body_crawl_idle", 60, 0);
            Write.Anim("Models/Body_crawl", 60, 0.2f);
            Write.Anim("Models/Course", 60, 0.15f);
            Write.Anim("Models/NPC_idle", 60, 0);
            Write.Anim("Models/NPC_alert", 60, 0.05f);
            Write.Anim("Models/NPC_marche", 60, 0.1f);

            Write.Model("Models/face", "Static", false, new Mesh("visage").Box(V(-15, -15, -15), V(15, 15, 15)),
                Sphere("d6action_collision1", Vector3.Zero, 15), Sphere("d6bound", Vector3.Zero, 30));
            Write.Model("Models/FaceBig", "Static", false, new Mesh("visage").Box(V(-20, -20, -20), V(20, 20, 20)));
            Write.Model("Models/documents", "Static", false, new Mesh("papiers").Box(V(-12, -4, -16), V(12, 4, 16)));
            Write.Model("Models/pickup", "Static", false, new Mesh("bonus").Box(V(-12, -12, -12), V(12, 12, 12)));
            Write.Model("Models/avion", "Static", false, new Mesh("carlingue").Box(V(-200, -40, -40), V(200, 40, 40)).Box(V(-40, -10, -250), V(40, 10, 250)),
                Sphere("d6action_main", Vector3.Zero, 150), Sphere("d6bound", Vector3.Zero, 300));
        }

        static void LDgame()
        {
            Write.Picture("UIs/start", 320, 180, 0x304818FF, 0x182408FF, "LDGAME|PRESS ENTER");
            foreach (string n in "comp1 comp1_chat comp1_game comp2 comp2_chat comp2_game comp3 comp3_chat comp3_game comp4 comp4_chat comp4_game comp5 comp5_chat comp5_game".Split(' '))
                Write.Picture("Textures/" + n, 160, 90, n.EndsWith("chat") ? 0x208040FFu : n.EndsWith("game") ? 0x802020FFu : 0x203080FFu, 0x000000FF, n.ToUpper().Replace('_', ' '));
            Write.Sound("Sons/step");

            Write.Model("Sky/sky", "Static", false, new Mesh("ciel").Box(V(-20000, -20000, -20000), V(20000, 20000, 20000), true));
            Write.Model("Maps/map1_collision", "Basic", false, Decor(2000, 2));
            Write.Model("Maps/map1", "Interior", false, Decor(2000, 2),
                Marque("entry1_nord", V(300, 100, 1500), 20),
                new Mesh("ecran1", true).Box(V(-300, 2, -1300), V(300, 302, -900)),
                new Mesh("lit1", true).Box(V(900, 2, -300), V(1300, 302, 300)),
                Marque("mob1", V(-1000, 100, 0), 20));
            Write.Model("Maps/map1_back", "Interior", false, new Mesh("fond").Box(V(-2000, -100, -2000), V(2000, 0, 2000)));
            Write.Model("Models/screen", "Static", false,
                new Mesh("moniteur").Quad(V(-300, 450, -1350), V(300, 450, -1350), V(300, 100, -1350), V(-300, 100, -1350), Vector3.UnitZ));
            Write.Model("Maps/solchute", "Interior", false, new Mesh("sol").Box(V(-5000, -100, -5000), V(5000, 0, 5000)));
            Write.Model("Maps/worldchute", "Static", false, new Mesh("monde").Box(V(-1500, 0, -1500), V(1500, 800, 1500)));

            Write.Model("Models/Body4", "Skinned", true, Corps(25));
            Write.Model("Models/Body", "Skinned", true, Corps(25));
            Write.Model("Models/Body_female", "Skinned", true, Corps(22));
            Write.Anim("Models/Body_pose", 60, 0);
            Write.Anim("Models/Body_pose2", 60, 0);
            Write.Anim("Models/Body_walk", 60, 0.1f);
            Write.Anim("Models/Body_course2", 120, 0.15f);
            Write.Anim("Models/Body_pose_female", 60, 0);
            Write.Anim("Models/Body_marche_female", 60, 0.1f);
            Write.Anim("Models/Body_stabbed", 60, 0.3f);
        }
    }
}
