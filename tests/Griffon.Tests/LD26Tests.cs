/*
 * Runs the LD26 game end to end through a real GameBase, driving it with the keyboard, mouse and
 * pad calls on d6 and checking its statics (xgame) and its 2D and 3D sets. Title resets those
 * statics and pumps frames until the menu is up. Start adds Enter, which waits for the hero to
 * exist and then to get control. The tests cover walking, collisions, pickups, the guards' alert,
 * the safe zones, the documents, the ending and quitting. Each test starts from Title, because the
 * game's state lives in statics shared across tests.
 */
using System;
using System.Linq;
using Griffon;
using LD26;
using Microsoft.Xna.Framework;
using Xunit;

public class LD26Tests
{
    static bool TitleUp()
    {
        // The title counts as up only when both the MainMenu GUI and a visible fullscreen
        // "UIs/Titre" image are present.
        return d6.SetGui2D.OfType<MainMenu>().Any() && d6.Set2D.Any(o => o.image == "UIs/Titre" && o.visible && o.fullscreen);
    }

    static bool Shown(string image)
    {
        return d6.Set2D.Any(o => o.image == image && o.visible);
    }

    /// <summary>
    /// Calls frame at most frames times and stops early as soon as done holds. It then checks done
    /// one last time, so the result is true if the condition was met within the budget. With frames
    /// 0 it only evaluates done. Without an explicit frame it uses Ui.Frames(1).
    /// </summary>
    static bool Until(Func<bool> done, int frames, Action frame = null)
    {
        for (int i = 0; i < frames && !done(); i++)
            (frame ?? (() => Ui.Frames(1)))();
        return done();
    }

    static GameBase Title()
    {
        // Leftover guards, paths or globals from an earlier test would carry into the new game;
        // for example, the check that IAlist holds exactly 2 guards relies on this clearing.
        xgame.IAlist.Clear();   // the game's statics as a new process has them
        xgame.pathDict.Clear();
        xgame.CleanupGlobals();
        GameBase game = Ui.NewGame<GameBase>();
        // The result is not checked here; tests that need the title assert TitleUp themselves.
        Until(TitleUp, 60, game.RunOneFrame);
        return game;
    }

    // Enter on the title, Map1 loaded, then frames until the hero, dropped from above his entry, has landed
    static GameBase Start()
    {
        GameBase game = Title();
        Enter(game);
        return game;
    }

    static void Enter(GameBase game)
    {
        d6.keyboard_enter(true);
        // The hero exists only after Enter has taken effect. If he never appears, the lambda on
        // xgame.heros further down throws a NullReferenceException instead of timing out quietly.
        Until(() => xgame.heros != null, 20, game.RunOneFrame);
        game.RunOneFrame();
        Until(() => !xgame.heros.noControl, 400);
    }

    // the hero set at (x, z) walks north (-Z, where he and the camera look) for a number of frames
    static void Walk(float x, float z, int frames)
    {
        // The position is set directly, so each walk starts from a known point whatever came
        // before.
        xgame.heros.position = new Vector3(x, 0, z);
        d6.keyboard_up(true);
        Ui.Frames(frames);
        d6.keyboard_up(false);
    }

    static SceneObjet3D FlyingFace()
    {
        // Returns null when every face is still mounted, that is, when no face is in flight.
        return xgame.mainscene.Set3D.FirstOrDefault(o => o.nom == "face" && !o.isMounted);
    }

    [Fact]
    public void LD26OpensOnItsTitleScreen() => Ui.Run(() =>
    {
        GameBase game = Title();
        Assert.True(TitleUp());
        for (int i = 0; i < 10; i++)    // updated and drawn on the title
            game.RunOneFrame();
        Assert.True(TitleUp());

        d6.SetGaussianQuantity(4);      // a new bloom quantity reaches the blur
        // The effect's SampleWeights array must equal the recomputed weights right after
        // SetGaussianQuantity, without a frame in between.
        Assert.Equal(d6.sampleWeightsY, d6.BlurEffectY.Parameters["SampleWeights"].GetValueSingleArray());
        d6.SetGaussianQuantity(2);
    });

    [Fact]
    public void EnterStartsMap1WhereTheHeroLandsOnTheFloorAndGetsControl() => Ui.Run(() =>
    {
        Start();
        Assert.False(TitleUp());
        Assert.IsType<Map1>(xgame.mainscene.Map);
        Assert.Contains(xgame.heros, xgame.mainscene.Set3D);
        // Two guards are expected on Map1; this depends on Title having cleared IAlist.
        Assert.Equal(2, xgame.IAlist.Count);
        Assert.False(xgame.heros.noControl);
        Ui.Frames(30);
        // After landing, X and Z must be exactly the entry point: the drop is purely vertical.
        Assert.Equal(new Vector2(300, 2400), new Vector2(xgame.heros.positionX, xgame.heros.positionZ));
        Assert.InRange(xgame.heros.positionY, 0f, 1f);
    });

    [Fact]
    public void WalkingMovesTheHeroAndTheWallStopsHim() => Ui.Run(() =>
    {
        Start();
        d6.keyboard_up(true);
        Ui.Frames(30);
        // Starting from z 2400, 30 frames heading north cover between 100 and 400 units.
        Assert.InRange(xgame.heros.positionZ, 2000f, 2300f);
        Walk(300, -2600, 60);   // into the north wall, inner face at z -2900
        // The hero stops about 80 short of the wall's inner face at -2900, and X stays exactly at
        // 300: pushing straight into the wall adds no sideways drift.
        Assert.InRange(xgame.heros.positionZ, -2821f, -2819f);
        Assert.InRange(xgame.heros.positionY, 0f, 1f);
        Assert.Equal(300, xgame.heros.positionX);
    });

    [Fact]
    public void PickupsEnableJumpCrawlAndInvisibilityAndShowTheirMessages() => Ui.Run(() =>
    {
        Start();
        Heros heros = xgame.heros;
        d6.mouse_click(true);
        d6.keyboard_ctrl(true);
        d6.mouse_clickdroit(true);
        // Before any pickup, click, ctrl and right click change nothing: no jump, the world sphere
        // offset stays at 80 and the hero stays visible.
        Ui.Frames(10);
        Assert.InRange(heros.positionY, 0f, 1f);
        Assert.Equal(80, heros.worldSphereOffSet.Y);
        Assert.False(heros.isInvis);

        Walk(-1500, 1950, 20);
        // Each pickup sets its flag and shows its key-help image; the flag is what lets the
        // matching input work afterwards.
        Assert.True(heros.JumpPickup && Shown("UIs/jumpKB"));
        d6.mouse_click(true);
        Ui.Frames(15);
        Assert.True(heros.positionY > 100, "jumped to " + heros.positionY);
        // After rising above 100 in 15 frames, the hero must come back down to the floor within 60
        // more frames.
        Assert.True(Until(() => heros.positionY < 1, 60));

        Walk(-800, 1950, 20);
        Assert.True(heros.CrawlPickup && Shown("UIs/crouchKB"));
        d6.keyboard_ctrl(true);
        Assert.Equal(40, heros.worldSphereOffSet.Y);    // crawling: his world sphere at half height

        Walk(800, 1950, 20);
        Assert.True(heros.InvisPickup && Shown("UIs/invisKB"));
        d6.mouse_clickdroit(true);
        Assert.True(heros.isInvis && heros.Transparent);
    });

    [Fact]
    public void AGuardWhoSeesTheHeroThrowsHisFaceAndItsHitEndsInMissionFailedAndTheTitle() => Ui.Run(() =>
    {
        Start();
        // Single throws unless exactly one guard's name ends in "npc2_ouest".
        NPC guard = xgame.IAlist.Single(n => n.nom.EndsWith("npc2_ouest"));
        xgame.heros.position = new Vector3(1700, 0, 600);   // 500 in front of him
        // The guard first goes to Look within 10 frames and only then to Alerte within 30 more;
        // the face is in flight once he is alerted.
        Assert.True(Until(() => guard.statut == IAstatut.Look, 10));
        Assert.True(Until(() => guard.statut == IAstatut.Alerte, 30));
        Assert.NotNull(FlyingFace());
        Assert.True(Until(() => Shown("UIs/missionfailed"), 300));
        // The hit clears xgame.heros before the game returns to the title.
        Assert.Null(xgame.heros);
        Assert.True(Until(TitleUp, 300));
    });

    [Fact]
    public void AGuardOnAOnePointPathWithoutLoopStaysOnIt() => Ui.Run(() =>
    {
        Start();
        NPC guard = xgame.IAlist[0];
        // This trims the path to its first waypoint. pointNumber 1 then equals the list's Count,
        // so the guard already points past the last waypoint. The test checks that 5 frames later
        // both pointNumber and nextPoint are unchanged, with the same waypoint object.
        guard.pathCurrent.waypointList.RemoveRange(1, guard.pathCurrent.waypointList.Count - 1);
        guard.pathLoop = false;         // as a path named _noloop
        guard.pointNumber = 1;
        guard.nextPoint = guard.pathCurrent.waypointList[0];
        guard.position = guard.nextPoint.position;
        Ui.Frames(5);
        Assert.Equal(1, guard.pointNumber);
        Assert.Same(guard.pathCurrent.waypointList[0], guard.nextPoint);
    });

    [Fact]
    public void BackFromThePauseReturnsToTheTitleAndTheGameStartsAgain() => Ui.Run(() =>
    {
        GameBase game = Start();
        xgame.heros.SetPause(true);     // a pad's Start (with d6.stringInfos), then its Back
        d6.pad1_Back(true);
        Assert.True(Until(TitleUp, 120));
        Assert.True(Until(() => xgame.Fadetoblack.teinte.A == 0, 60));
        // The same GameBase is reused for the restart and the statics are not cleared, so this
        // checks that coming back from the pause leaves the game fit to start Map1 again.
        Enter(game);
        Assert.IsType<Map1>(xgame.mainscene.Map);
        Assert.False(xgame.heros.noControl);
    });

    [Fact]
    public void TheSafeZoneCallsTheGuardsFacesBack() => Ui.Run(() =>
    {
        Start();
        xgame.heros.position = new Vector3(1700, 0, 600);
        // The hero is placed at the spot from the guard test, so a face gets thrown within 40
        // frames.
        Assert.True(Until(() => FlyingFace() != null, 40));
        Walk(1500, 1950, 20);   // into safezone1
        // Entering the safe zone removes the flying face at once. The 300 frames after that must
        // bring no mission failure, and the hero must still exist.
        Assert.Null(FlyingFace());
        Ui.Frames(300);
        Assert.False(Shown("UIs/missionfailed"));
        Assert.NotNull(xgame.heros);
    });

    [Fact]
    public void TheDocumentsShowTheirMessageAndRevealSafezone4() => Ui.Run(() =>
    {
        Start();
        // safezone4 starts both hidden and without collision; picking up the documents turns on
        // both.
        Assert.False(xgame.safezone4.visible || xgame.safezone4.collisionON);
        Walk(-2400, 750, 20);
        Assert.True(xgame.heros.DocsPickup && Shown("UIs/documents"));
        Assert.True(xgame.safezone4.visible && xgame.safezone4.collisionON);
    });

    [Fact]
    public void TheFallBoxSendsTheHeroOntoThePlaneThenMissionAccomplishedAndTheTitle() => Ui.Run(() =>
    {
        Start();
        Heros heros = xgame.heros;
        Walk(2500, -1800, 10);
        // The fall box takes control away within 10 frames of walking. The hero is then mounted,
        // which is where the test name puts him on the plane, before the mission accomplished
        // image and the title.
        Assert.True(heros.noControl);
        Assert.True(Until(() => heros.isMounted, 30));
        Assert.True(Until(() => Shown("UIs/missionaccomplished"), 300));
        Assert.True(Until(TitleUp, 300));
    });

    [Fact]
    public void EscapeOnTheTitleQuits() => Ui.Run(() =>
    {
        GameBase game = Title();
        bool exiting = false;
        game.Exiting += (sender, args) => exiting = true;
        d6.keyboard_esc(true);      // the title quits on the key's release
        game.RunOneFrame();
        // Pressing Escape alone does not quit; the Exiting event fires only on the frame where the
        // key is released.
        Assert.False(exiting);
        d6.keyboard_esc(false);
        game.RunOneFrame();
        Assert.True(exiting);
        Assert.False(TitleUp());    // GameBase.OnExiting cleaned the scenes up (d6.QuitClean)
    });
}
