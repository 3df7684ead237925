/*
 * Tests SceneGraph behaviour with small scenes: Unload keeping immortal objects and dropping
 * schedules, the zone grid wrapping far positions, event boxes checked alongside floor collision,
 * an orbiting camera blocked by walls, and 2D and 3D movement. Body builds a falling collidable
 * character from two named spheres. Interieur objects get their collision from SetColModel with a
 * quad.
 */
using System.Collections.Generic;
using Griffon;
using Microsoft.Xna.Framework;
using Xunit;

public class SceneTests
{
    // a character as LD26 sets its hero: collision spheres of Models/Body_collision, gravity -6000
    static SceneObjet3D Body(SceneGraph scene, Vector3 position)
    {
        SceneObjet3D body = new SceneObjet3D { scenegraph = scene, gravity = -6000 };
        // The object gets two spheres: one of radius 50 centred 50 up, so its bottom is at the
        // object's position, and one of radius 150 centred 100 up.
        body.LoadMeshes(Ui.Spheres(("d6world", new BoundingSphere(new Vector3(0, 50, 0), 50)), ("d6bound", new BoundingSphere(new Vector3(0, 100, 0), 150))), false);
        body.SetPosition(position.X, position.Y, position.Z);
        return body;
    }

    [Fact]
    public void UnloadDeletesCleanSetObjectsAndKeepsImmortalOnes() => Ui.Run(() =>
    {
        SceneGraph scene = Ui.Scene();
        SceneObjet3D mortal = Body(scene, new Vector3(0, 0, 0));
        SceneObjet3D keeper = new SceneObjet3D { scenegraph = scene, immortal = true };
        int fired = 0;
        mortal.Schedule(100, () => fired++);
        keeper.Schedule(100, () => fired++);
        Ui.Frames(1);
        // A frame is needed before the mortal shows up in a zone, so there is something for Unload
        // to remove.
        Assert.Contains(scene.sceneZoneDico.Values, zone => zone.Contains(mortal));

        scene.Unload(true);
        Assert.DoesNotContain(mortal, scene.Set3D);
        Assert.DoesNotContain(mortal, scene.cleanSet);
        Assert.DoesNotContain(scene.sceneZoneDico.Values, zone => zone.Contains(mortal));
        Assert.Contains(keeper, scene.Set3D);
        Assert.Contains(keeper, scene.cleanSet);
        Assert.Contains(scene.defaultCam, scene.cleanSet);
        Ui.Frames(10);
        // The 60 px covered in 30 frames by the sprite in MovesKeepTheirSpeedDirectionAndTarget
        // implies 60 frames a second. At that rate 10 frames is about 167, past the 100 of both
        // schedules, so neither one fired after Unload.
        Assert.Equal(0, fired);     // the deleted object's schedule and the immortal's (reset) ones are gone

        keeper.Schedule(50, () => fired++);
        // A new schedule of 50 fires within 5 frames, about 83, so scheduling still works on the
        // kept object after Unload.
        Ui.Frames(5);
        Assert.Equal(1, fired);
    });

    [Fact]
    public void ZoneGridWrapsFarPositionsSoFarObjectsRegisterAndCollide() => Ui.Run(() =>
    {
        SceneGraph scene = Ui.Scene();
        // a 1000-unit floor around (-20000, -3000, 20000): negative and beyond the 16x16x16 grid of 1000-unit cells
        Interieur floor = new Interieur { scenegraph = scene };
        floor.SetPosition(-20000, -3000, 20000);
        floor.SetColModel(Ui.Quad(new Vector3(-500, 0, -500), new Vector3(1000, 0, 0), new Vector3(0, 0, 1000)));
        SceneObjet3D body = Body(scene, new Vector3(-20000, -2800, 20000));
        // The alias is offset by 16000 in X and Z, exactly 16 cells of 1000, so it wraps onto the
        // same cells as the body.
        SceneObjet3D alias = Body(scene, new Vector3(-4000, -2800, 4000));   // same cells once wrapped, no floor there

        Ui.Frames(2);
        Assert.Contains(floor.zoneList, zone => zone.Contains(body) && zone.Contains(alias));
        Ui.Frames(60);
        // The body rests on the floor at y -3000. The alias shares the floor's cells but lies
        // outside the actual quad, so it keeps falling.
        Assert.InRange(body.position.Y, -3001f, -2999f);
        Assert.True(alias.position.Y < -3500, "alias fell to " + alias.position.Y);
    });

    [Fact]
    public void AnEventListedBeforeTheFloorFiresAndTheBodyStillLandsOnTheFloor() => Ui.Run(() =>
    {
        SceneGraph scene = Ui.Scene();
        int entered = 0;
        SceneObjet3D zone = new SceneObjet3D { scenegraph = scene, memberGroup = 3 };    // as LD26's Create.EventBox, ahead of the map in the zones
        // The box spans y -100 to 400, so it holds the body's start at 200 and also the floor it
        // lands on.
        zone.SetAsEvent(new BoundingBox(new Vector3(-300, -100, -300), new Vector3(300, 400, 300)), o => entered++);
        Interieur floor = new Interieur { scenegraph = scene };
        floor.SetColModel(Ui.Quad(new Vector3(-500, 0, -500), new Vector3(1000, 0, 0), new Vector3(0, 0, 1000)));
        SceneObjet3D body = Body(scene, new Vector3(0, 200, 0));
        // Including group 3 is what lets the body meet the event zone; group 0 still lets it land
        // on the floor.
        body.collisionGroups = new List<int> { 0, 3 };
        Ui.Frames(60);
        Assert.True(entered > 0);
        Assert.InRange(body.position.Y, -1f, 1f);
    });

    [Fact]
    public void AnOrbitingCameraStopsAtTheNearestWallAndAMortalCameraIsDeleted() => Ui.Run(() =>
    {
        SceneGraph scene = Ui.Scene();
        SceneObjet3D target = new SceneObjet3D { scenegraph = scene };
        foreach (float z in new[] { 300f, 600f })    // two walls between the target and the camera, 900 behind it as LD26's
        {
            Interieur wall = new Interieur { scenegraph = scene };
            // Cross((0, 1000, 0), (1000, 0, 0)) points toward -Z, so both walls face the target at
            // the origin.
            wall.SetColModel(Ui.Quad(new Vector3(-500, -500, z), new Vector3(1000, 0, 0), new Vector3(0, 1000, 0)));
        }
        Camera3D camera = new Camera3D(scene) { orbitDistance = new Vector3(0, 0, 900) };
        Ui.Frames(1);
        camera.modeLock = true;
        camera.cibleObjet3D = target;
        Ui.Frames(1);
        // The camera stops about 25 short of the nearer wall at z 300, not at the one at 600 or at
        // the full 900.
        Assert.InRange(camera.position.Z, 274f, 276f);

        scene.Unload(true);
        // The camera is not immortal, so Unload removes it from Set3D.
        Assert.DoesNotContain(camera, scene.Set3D);
    });

    [Fact]
    public void MovesKeepTheirSpeedDirectionAndTarget() => Ui.Run(() =>
    {
        SceneGraph scene = Ui.Scene();
        SceneObjet2D sprite = new SceneObjet2D();
        sprite.SetPosition(100, 100);
        sprite.rotation = 90;
        sprite.velocityForward = new Vector2(120, 0);   // 120 a second along its facing, +Y
        Ui.Frames(30);
        // Rotation 90 turns the forward velocity onto +Y, so 30 frames at 120 a second move the
        // sprite 60 px, from y 100 to 160.
        Assert.True(Vector2.Distance(new Vector2(100, 160), sprite.position) < 0.1f, "forward to " + sprite.position);
        sprite.velocityForward = Vector2.Zero;
        sprite.SetVelocity(-30, 0);                     // half a pixel a frame, leftward
        Ui.Frames(60);
        // -30 a second over 60 frames is 30 px, which takes X from 100 to 70.
        Assert.InRange(sprite.positionX, 69.9f, 70.1f);

        SceneObjet3D obj = new SceneObjet3D { scenegraph = scene };
        obj.SetPosition(10, 0, 10);
        int arrived = 0;
        // The move has zero length. It must still arrive: after 2 frames the position is unchanged
        // and the callback has run exactly once.
        obj.Moveto(obj.position, 100, new CallbackContainer(scene, () => arrived++));
        Ui.Frames(2);
        Assert.Equal(new Vector3(10, 0, 10), obj.position);
        Assert.Equal(1, arrived);
    });
}
