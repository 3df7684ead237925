/*
 * Builds an OCTree from a hand-made room of floor tiles, a wall and a lower floor. It tests sphere
 * movement (falling, resting, sliding along the wall) and ray picking against it. Room turns quads
 * into indexed triangles whose winding sets the facing side. The tests read the contacts and
 * intersections that MoveSphere and GetIntersectingPolygon report.
 */
using System.Collections.Generic;
using Griffon;
using Microsoft.Xna.Framework;
using Xunit;

public class OctreeTests
{
    // a floor at y 0 cut in 2048 triangles over [-1000, 1000]², a wall x = 300 facing -X, a lower floor at y -200
    static OCTree Room()
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        // Each quad adds 4 vertices and the triangles (0, 1, 2) and (2, 1, 3). For the floor,
        // Cross(v, u) = Cross(+Z, +X) = +Y, so it faces up. For the wall, Cross((0, 0, 2000), (0,
        // 1000, 0)) points toward -X.
        void Quad(Vector3 o, Vector3 u, Vector3 v)  // seen from the side of Cross(v, u), as the engine reads the winding
        {
            int first = vertices.Count;
            vertices.AddRange(new[] { o, o + u, o + v, o + u + v });
            indices.AddRange(new[] { first, first + 1, first + 2, first + 2, first + 1, first + 3 });
        }
        // 32 × 32 tiles of 62.5 cover the 2000-wide floor: 1024 quads, 2048 triangles.
        for (int x = 0; x < 32; x++)
            for (int z = 0; z < 32; z++)
                Quad(new Vector3(-1000 + x * 62.5f, 0, -1000 + z * 62.5f), new Vector3(62.5f, 0, 0), new Vector3(0, 0, 62.5f));
        Quad(new Vector3(300, 0, -1000), new Vector3(0, 1000, 0), new Vector3(0, 0, 2000));
        Quad(new Vector3(-1000, -200, -1000), new Vector3(2000, 0, 0), new Vector3(0, 0, 2000));
        // the engine's interior settings (Interieur.SetColModel)
        return new OCTreeBuilder(600, 15, false, 1e-5f, 0.005f).Build(vertices.ToArray(), indices);
    }

    [Fact]
    public void FallingSphereRestsOnTheFloorAndSlidesAlongTheWall()
    {
        OCTree room = Room();
        // The assertion requires the builder to have split the root, so the moves and rays below
        // go through child nodes.
        Assert.NotNull(room.root.Children);
        BoundingSphere sphere = new BoundingSphere(new Vector3(0, 300, 0), 50);
        List<OCTreeIntersection> contacts = new List<OCTreeIntersection>();
        for (int i = 0; i < 20; i++)    // falling at 150 units a frame, a 50 ms frame at the engine's top speed
        {
            Vector3 fall = new Vector3(0, -150, 0);
            room.MoveSphere(ref sphere, ref fall, 0.3f, ref contacts);
        }
        // Twenty falls of 150 would carry the centre from 300 to -2700. It must rest at about 50
        // instead, one radius above the y 0 floor, and the lower floor at -200 is never reached.
        Assert.InRange(sphere.Center.Y, 50f, 51f);
        Assert.Contains(contacts, c => Vector3.Distance(c.IntersectionNormal, Vector3.Up) < 1e-3f && c.IntersectionPoint.Y == 0);

        for (int i = 0; i < 20; i++)    // walking diagonally into the wall while gravity pulls down
        {
            contacts.Clear();
            Vector3 walk = new Vector3(30, -10, 30);
            room.MoveSphere(ref sphere, ref walk, 0.3f, ref contacts);
        }
        // Twenty steps of 30 would take X to 630. The wall at 300 stops the centre at 250, one
        // radius short. Z moves freely past 300, so the sphere slides along the wall.
        Assert.InRange(sphere.Center.X, 249f, 250.5f);
        Assert.InRange(sphere.Center.Y, 50f, 51f);
        Assert.True(sphere.Center.Z > 300, "slid along the wall to z " + sphere.Center.Z);
        // The wall contact reports -X as its normal, matching the winding worked out in Quad.
        Assert.Contains(contacts, c => Vector3.Distance(c.IntersectionNormal, Vector3.Left) < 1e-3f);
    }

    [Fact]
    public void RayFindsTheNearestFloorPointAndNormalAndAMissReportsNone()
    {
        OCTree room = Room();
        Ray down = new Ray(new Vector3(100, 500, -200), Vector3.Down);
        OCTreeIntersection hit;
        // The ray also crosses the lower floor at y -200; the reported hit must be the nearer one
        // at y 0.
        Assert.True(room.GetIntersectingPolygon(ref down, out hit));
        Assert.Equal(OCTreeIntersectionType.Inside, hit.IntersectType);
        Assert.True(Vector3.Distance(new Vector3(100, 0, -200), hit.IntersectionPoint) < 1e-3f);
        Assert.True(Vector3.Distance(Vector3.Up, hit.IntersectionNormal) < 1e-3f);

        Ray outside = new Ray(new Vector3(5000, 500, 0), Vector3.Down);
        // A miss returns false and still fills hit, with IntersectType None.
        Assert.False(room.GetIntersectingPolygon(ref outside, out hit));
        Assert.Equal(OCTreeIntersectionType.None, hit.IntersectType);
    }
}
