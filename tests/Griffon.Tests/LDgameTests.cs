/*
 * Runs the LDgame game end to end through a real GameBase and checks its statics (ldgame) after
 * keyboard, mouse and pad input sent through d6. Title resets KeyboardPlayer and waits for the
 * start screen. Until<T> waits for a map of type T with its fade finished. WalkInto walks the hero
 * until a trigger sets his contextualCall. The tests cover the title, walking and wall collision,
 * the screen's pictures, the beds chaining Map_1 to Map_6, the falling ending, wandering people,
 * the pad's pause and camera, and quitting.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Griffon;
using LDgame;
using Xunit;

public class LDgameTests
{
    static bool TitleUp()
    {
        return d6.SetGui2D.OfType<MainMenu>().Any() && d6.Set2D.Any(o => o.image == "UIs/start" && o.visible && o.fullscreen);
    }

    static GameBase Title()
    {
        // KeyboardPlayer is a static that Enter sets to true; resetting it here lets the pad test
        // see false after starting with pad Start.
        ldgame.KeyboardPlayer = false;
        GameBase game = Ui.NewGame<GameBase>();
        for (int i = 0; i < 60 && !TitleUp(); i++)
            game.RunOneFrame();
        return game;
    }

    // frames until the map asked for is up, its fade gone
    static void Until<T>(GameBase game) where T : Map
    {
        // Waits up to 200 frames for two things: the map is a T and the fade's alpha is 0. T = Map
        // matches any map, so Until<Map> only waits for the fade. The loop may also end on the
        // count, which is why the map type is asserted afterwards.
        for (int i = 0; i < 200 && !(ldgame.mainscene.Map is T && ldgame.fadetoblack.teinte.A == 0); i++)
            Ui.Frames(1);
        // One game frame runs after the wait before the type is asserted.
        game.RunOneFrame();
        Assert.IsAssignableFrom<T>(ldgame.mainscene.Map);
    }

    static GameBase Start()
    {
        GameBase game = Title();
        d6.keyboard_enter(true);
        Until<Map_1>(game);
        return game;
    }

    // the hero walks from p, looking along the camera's angle, until a trigger prompts him
    static void WalkInto(Vector3 p, float cameraY)
    {
        ldgame.heros.position = p;
        ldgame.camera.rotationY = cameraY;
        d6.keyboard_up(true);
        // Stops as soon as a trigger sets contextualCall, or after 60 frames.
        for (int i = 0; i < 60 && ldgame.heros.contextualCall == null; i++)
            Ui.Frames(1);
        d6.keyboard_up(false);
        Ui.Frames(1);
        // After releasing the key and one more frame, the prompt must still be set, so standing in
        // the trigger keeps it.
        Assert.NotNull(ldgame.heros.contextualCall);
    }

    [Fact]
    public void TitleScreenIsUp() => Ui.Run(() =>
    {
        GameBase game = Title();
        Assert.True(TitleUp());
        game.RunOneFrame();
        Assert.True(TitleUp());
        Assert.Null(ldgame.mainscene.Map);
    });

    [Fact]
    public void EnterStartsMap1WithTheHeroOnTheFloor() => Ui.Run(() =>
    {
        Start();
        Assert.False(TitleUp());
        Assert.True(ldgame.KeyboardPlayer);
        Assert.InRange(ldgame.heros.position.Y, 2f, 10f);   // fell from the entry (Y 100) onto the floor (top 2)
        Vector3 standing = ldgame.heros.position;
        Ui.Frames(60);
        // Standing still for 60 frames must leave the position exactly equal, with no sliding or
        // sinking on the floor.
        Assert.Equal(standing, ldgame.heros.position);
    });

    [Fact]
    public void WalkingFollowsTheCameraAndStopsAtTheWall() => Ui.Run(() =>
    {
        Start();
        Vector3 start = ldgame.heros.position;
        d6.keyboard_up(true);
        Ui.Frames(30);
        Assert.InRange(ldgame.heros.position.Z, -10000f, start.Z - 100);   // ahead, toward -Z
        // The expected results tie camera yaw to walking direction: rotationY 0 walks toward -Z,
        // and -90 walks toward +X.
        ldgame.camera.rotationY = -90;                                      // looks toward +X, the east wall at 1900
        Ui.Frames(400);
        d6.keyboard_up(false);
        // 400 frames would carry the hero far past the wall; he must stop before x 1900, at 1500
        // or more.
        Assert.InRange(ldgame.heros.position.X, 1500f, 1900f);
        Assert.InRange(ldgame.heros.position.Y, 2f, 10f);
    });

    [Fact]
    public void TheScreenCyclesItsThreePictures() => Ui.Run(() =>
    {
        Start();
        // The trigger in front of the screen is reached from (0, 2, -800) facing -Z.
        WalkInto(new Vector3(0, 2, -800), 0);
        string[] seen = new string[4];
        for (int i = 0; i < 4; i++)
        {
            seen[i] = ldgame.ecran.manualtexture.Name;
            d6.mouse_click(true);
            Ui.Frames(1);
        }
        // The name is read before each click, so the fourth entry shows the cycle wrapping after
        // three pictures.
        Assert.Equal(new[] { "Textures/comp1", "Textures/comp1_chat", "Textures/comp1_game", "Textures/comp1" }, seen);
    });

    [Fact]
    public void TheBedLeadsFromMap1ToMap6() => Ui.Run(() =>
    {
        GameBase game = Start();
        Type[] next = { typeof(Map_2), typeof(Map_3), typeof(Map_4), typeof(Map_5), typeof(Map_6) };
        foreach (Type t in next)
        {
            // The same walk is used on every map, so each of Map_1 to Map_5 is expected to have
            // its bed reachable from (800, 2, 0) heading +X.
            WalkInto(new Vector3(800, 2, 0), -90);
            d6.mouse_click(true);
            for (int i = 0; i < 200 && ldgame.mainscene.Map.GetType() != t; i++)
                Ui.Frames(1);
            Assert.IsType(t, ldgame.mainscene.Map);
            // Waits for the new map's fade to clear before the next walk, since T = Map accepts
            // any map.
            Until<Map>(game);
        }
    });

    [Fact]
    public void TheFallingWorldEndsOnTheTitle() => Ui.Run(() =>
    {
        GameBase game = Title();
        ldgame.ChangeMap(ldgame.mainscene, new Map_6(), 1);    // as Map_5's bed does
        Until<Map_6>(game);
        SceneObjet3D world = ldgame.mainscene.Set3D.Single(o => o.modele == "Maps/worldchute");
        // Y between 1000 and 14000 shows the world is still mid-fall when the fade has cleared.
        Assert.InRange(world.position.Y, 1000f, 14000f);       // falling, faded in and drawn
        Color[] shot = new Color[d6.MainRenderTarget.Width * d6.MainRenderTarget.Height];
        d6.MainRenderTarget.GetData(shot);
        // More than half of the render target's pixels must be non-black, which shows the scene is
        // drawn after the fade-in.
        Assert.True(shot.Count(c => c.R + c.G + c.B > 0) > shot.Length / 2);
        for (int i = 0; i < 200 && world.position.Y > 1; i++)
            Ui.Frames(1);
        // The fall must stop exactly at y 1, and the fade must be fully black (alpha 255) before
        // the title returns.
        Assert.Equal(1f, world.position.Y);
        Assert.Equal(255, ldgame.fadetoblack.teinte.A);
        for (int i = 0; i < 600 && !TitleUp(); i++)
            Ui.Frames(1);
        Assert.True(TitleUp());
    });

    [Fact]
    public void PeopleWanderInTheRooms() => Ui.Run(() =>
    {
        Start();
        // Assert.Single both checks that Map_1 has exactly one mob and returns it.
        NPC mob = Assert.Single(ldgame.moblist);
        Vector3 from = mob.position;
        for (int i = 0; i < 1200 && Vector2.Distance(new Vector2(mob.position.X, mob.position.Z), new Vector2(from.X, from.Z)) < 100; i++)
            Ui.Frames(1);
        // Distance is measured in X and Z only. At least 100 shows the mob has wandered, and at
        // most 3000 keeps him within the rooms.
        Assert.InRange(Vector2.Distance(new Vector2(mob.position.X, mob.position.Z), new Vector2(from.X, from.Z)), 100f, 3000f);
        Assert.InRange(mob.position.Y, 2f, 10f);
    });

    [Fact]
    public void PadStartPausesAndResumes() => Ui.Run(() =>
    {
        GameBase game = Title();
        d6.pad1_Start(true);
        Until<Map_1>(game);
        Assert.False(ldgame.KeyboardPlayer);
        NPC mob = ldgame.moblist[0];
        Vector3 p = mob.position;
        // p is refreshed before each frame, so the loop ends on the first frame in which the mob
        // moves, not merely once he is away from his start.
        for (int i = 0; i < 1200 && mob.position == p; i++)  // until he walks
        {
            p = mob.position;
            Ui.Frames(1);
        }
        d6.pad1_Start(true);
        // Pause takes effect on the Start call itself, with no frame in between.
        Assert.True(ldgame.mainscene.pause);
        p = mob.position;
        Ui.Frames(60);
        Assert.Equal(p, mob.position);
        d6.pad1_Start(true);
        Assert.False(ldgame.mainscene.pause);
        Ui.Frames(1);
        // The mob was walking when paused, so a single frame after unpausing must move him.
        Assert.NotEqual(p, mob.position);

        ldgame.camera.rotationX = 50;       // looking up to the limit, the right stick pulls down
        d6.pad1_RightStickY(-0.5f);
        Ui.Frames(5);
        // At rotationX 50 the camera is at its upward limit. A stick value of -0.5 must pull it
        // below 49 within 5 frames.
        Assert.True(ldgame.camera.rotationX < 49, "looks down to " + ldgame.camera.rotationX);
    });

    [Fact]
    public void EscapeQuits() => Ui.Run(() =>
    {
        GameBase game = Start();
        bool exiting = false;
        game.Exiting += (s, e) => exiting = true;
        d6.keyboard_esc(true);
        game.RunOneFrame();
        Assert.False(exiting);
        // Escape quits here too, from inside a map, and only on release.
        d6.keyboard_esc(false);     // on release
        game.RunOneFrame();
        Assert.True(exiting);
    });
}
