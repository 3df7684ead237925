using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Griffon
{
    /// <summary>
    /// Result of a ray or sphere query. Node is the leaf that holds the triangle.
    /// </summary>
    public struct OCTreeIntersection
    {
        public Vector3 IntersectionPoint;
        public Vector3 IntersectionNormal;
        public OCTreeIntersectionType IntersectType;
        internal OCTreeNode Node;
    }

    internal class OCTreeNode
    {
        public BoundingBox Bounds;
        public Vector3[] Vertices;          // shared by the whole tree
        public int[] Indices;               // 3 per triangle, leaves only
        public Plane[] Planes;              // 1 per triangle, normal on the visible (walkable) side
        public OCTreeNode[] Children;
    }

    /// <summary>
    /// Splits a triangle set into an octree. Leaves keep their own index and plane arrays.
    /// </summary>
    internal class OCTreeBuilder
    {
        int maxTrianglesPerNode;
        int maxDepth;
        bool doubleSided;
        float epsilon;
        float closeDistance;

        public OCTreeBuilder(int maxTrianglesPerNode, int maxDepth, bool doubleSided, float epsilon, float closeDistance)
        {
            this.maxTrianglesPerNode = maxTrianglesPerNode;
            this.maxDepth = maxDepth;
            this.doubleSided = doubleSided;
            this.epsilon = epsilon;
            this.closeDistance = closeDistance;
        }

        // every triangle of every mesh part, in world space (Position first in the vertex, triangle lists)
        public OCTree Build(Model model, Matrix world)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> indices = new List<int>();
            Matrix[] bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bones);
            foreach (ModelMesh mesh in model.Meshes)
            {
                Matrix transform = bones[mesh.ParentBone.Index] * world;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    Vector3[] positions = new Vector3[part.NumVertices];
                    // Reads only the first 12 bytes of each vertex, starting at VertexOffset, so
                    // Position must be the first element.
                    part.VertexBuffer.GetData(part.VertexOffset * stride, positions, 0, part.NumVertices, stride);
                    int[] partIndices = new int[part.PrimitiveCount * 3];
                    // 16-bit indices are widened to int. StartIndex is counted in elements, hence
                    // the offsets of 2 or 4 bytes.
                    if (part.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                    {
                        ushort[] shortIndices = new ushort[partIndices.Length];
                        part.IndexBuffer.GetData(part.StartIndex * 2, shortIndices, 0, shortIndices.Length);
                        Array.Copy(shortIndices, partIndices, shortIndices.Length);
                    }
                    else
                        part.IndexBuffer.GetData(part.StartIndex * 4, partIndices, 0, partIndices.Length);

                    int first = vertices.Count;
                    foreach (Vector3 position in positions)
                        vertices.Add(Vector3.Transform(position, transform));
                    foreach (int index in partIndices)
                        indices.Add(first + index);
                }
            }
            return Build(vertices.ToArray(), indices);
        }

        internal OCTree Build(Vector3[] vertices, List<int> indices)
        {
            List<int> triangles = new List<int>();
            // Slots of degenerate triangles keep default planes and boxes. They are never listed
            // in triangles, so they are never read.
            Plane[] planes = new Plane[indices.Count / 3];
            BoundingBox[] boxes = new BoundingBox[planes.Length];
            for (int t = 0; t < planes.Length; t++)
            {
                Vector3 a = vertices[indices[t * 3]], b = vertices[indices[t * 3 + 1]], c = vertices[indices[t * 3 + 2]];
                // XNA front face is clockwise: the normal faces the side it is seen from
                Vector3 normal = Vector3.Cross(c - a, b - a);
                // Drops near-zero-area triangles. This keeps det in ClosestPoint, which equals the
                // squared normal length, away from zero.
                if (normal.Length() < epsilon)
                    continue;
                normal.Normalize();
                planes[t] = new Plane(normal, -Vector3.Dot(normal, a));
                boxes[t] = BoundingBox.CreateFromPoints(new Vector3[] { a, b, c });
                triangles.Add(t);
            }

            OCTree tree = new OCTree(doubleSided, epsilon, closeDistance);
            BoundingBox box = BoundingBox.CreateFromPoints(vertices);
            // Padding keeps boundary triangles inside. With a 1000-unit diagonal and epsilon 1e-5,
            // each side grows by about 0.01.
            Vector3 pad = new Vector3((box.Max - box.Min).Length() * epsilon + epsilon);
            tree.boundBox = new BoundingBox(box.Min - pad, box.Max + pad);
            tree.root = BuildNode(tree.boundBox, triangles, 0, vertices, indices, planes, boxes);
            return tree;
        }

        OCTreeNode BuildNode(BoundingBox box, List<int> triangles, int depth, Vector3[] vertices, List<int> indices, Plane[] planes, BoundingBox[] boxes)
        {
            OCTreeNode node = new OCTreeNode();
            node.Bounds = box;
            node.Vertices = vertices;
            // A node splits only when it holds more than maxTrianglesPerNode triangles and is
            // above maxDepth.
            if (triangles.Count > maxTrianglesPerNode && depth < maxDepth)
            {
                Vector3 mid = (box.Min + box.Max) * 0.5f;
                BoundingBox[] childBoxes = new BoundingBox[8];
                List<int>[] childTriangles = new List<int>[8];
                int total = 0;
                for (int k = 0; k < 8; k++)
                {
                    // Bits 0, 1 and 2 of k pick the upper half on X, Y and Z. For example, k = 5
                    // is upper X, lower Y, upper Z.
                    childBoxes[k] = new BoundingBox(
                        new Vector3((k & 1) == 0 ? box.Min.X : mid.X, (k & 2) == 0 ? box.Min.Y : mid.Y, (k & 4) == 0 ? box.Min.Z : mid.Z),
                        new Vector3((k & 1) == 0 ? mid.X : box.Max.X, (k & 2) == 0 ? mid.Y : box.Max.Y, (k & 4) == 0 ? mid.Z : box.Max.Z));
                    BoundingBox childBox = childBoxes[k];
                    // Triangles go to every child whose box overlaps their bounding box, so one
                    // triangle can sit in several leaves.
                    childTriangles[k] = triangles.FindAll(t => childBox.Intersects(boxes[t]));
                    total += childTriangles[k].Count;
                }
                // split only when it separates the triangles (not when most of them cross every child)
                if (total < triangles.Count * 2)
                {
                    List<OCTreeNode> children = new List<OCTreeNode>();
                    for (int k = 0; k < 8; k++)
                        if (childTriangles[k].Count > 0)
                            children.Add(BuildNode(childBoxes[k], childTriangles[k], depth + 1, vertices, indices, planes, boxes));
                    node.Children = children.ToArray();
                    return node;
                }
            }
            // Planes[i] matches Indices[3i..3i+2]. Queries rely on this alignment.
            node.Indices = new int[triangles.Count * 3];
            node.Planes = new Plane[triangles.Count];
            for (int i = 0; i < triangles.Count; i++)
            {
                node.Planes[i] = planes[triangles[i]];
                for (int j = 0; j < 3; j++)
                    node.Indices[i * 3 + j] = indices[triangles[i] * 3 + j];
            }
            return node;
        }
    }

    internal class OCTree : IDeletable
    {
        private bool d6Immortal = false;
        public bool immortal
        {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }

        public BoundingBox boundBox;
        internal OCTreeNode root;
        bool doubleSided;
        float epsilon;
        float closeDistance;                // gap kept between sphere and surface, in sphere radii
        List<OCTreeNode> leaves = new List<OCTreeNode>();

        internal OCTree(bool doubleSided, float epsilon, float closeDistance)
        {
            this.doubleSided = doubleSided;
            this.epsilon = epsilon;
            this.closeDistance = closeDistance;
        }

        public void Delete()
        {
            root = null;
            leaves.Clear();
        }

        // nearest triangle hit by the ray (front faces), None and a zero point when nothing is hit
        public bool GetIntersectingPolygon(ref Ray ray, out OCTreeIntersection intersection)
        {
            intersection = new OCTreeIntersection();
            float nearest = float.MaxValue;
            // nearest shrinks with each hit, so later boxes behind it are skipped.
            RayNode(root, ref ray, ref nearest, ref intersection);
            return intersection.IntersectType != OCTreeIntersectionType.None;
        }

        void RayNode(OCTreeNode node, ref Ray ray, ref float nearest, ref OCTreeIntersection intersection)
        {
            float? boxDistance = ray.Intersects(node.Bounds);
            // A box entered beyond the current nearest hit cannot hold a closer triangle.
            if (boxDistance == null || boxDistance.Value > nearest)
                return;
            if (node.Children != null)
            {
                foreach (OCTreeNode child in node.Children)
                    RayNode(child, ref ray, ref nearest, ref intersection);
                return;
            }
            for (int t = 0; t < node.Planes.Length; t++)
            {
                Plane plane = node.Planes[t];
                float facing = Vector3.Dot(plane.Normal, ray.Direction);
                // Single-sided mode keeps only faces turned toward the ray. Double-sided mode
                // skips only near-parallel faces.
                if (doubleSided ? Math.Abs(facing) < epsilon : facing > -epsilon)
                    continue;
                // Distance is measured in units of Direction's length, but the point computed from
                // it lies on the plane either way.
                float distance = -plane.DotCoordinate(ray.Position) / facing;
                if (distance < 0 || distance >= nearest)
                    continue;
                Vector3 point = ray.Position + ray.Direction * distance;
                Vector3 closest;
                // Only face hits count, within epsilon in barycentric terms. Grazing an edge or
                // corner is not a hit.
                if (ClosestPoint(node, t, point, out closest) != OCTreeIntersectionType.Inside)
                    continue;
                nearest = distance;
                intersection.IntersectionPoint = point;
                // The normal is flipped toward the ray origin for back faces hit in double-sided
                // mode.
                intersection.IntersectionNormal = facing < 0 ? plane.Normal : -plane.Normal;
                intersection.IntersectType = OCTreeIntersectionType.Inside;
                intersection.Node = node;
            }
        }

        // moves the sphere by velocity in steps of half a radius, pushing it out of the triangles it meets and sliding along them
        public void MoveSphere(ref BoundingSphere sphere, ref Vector3 velocity, float friction, ref List<OCTreeIntersection> colliders)
        {
            float radius = sphere.Radius;
            float gap = radius * closeDistance;
            Vector3 start = sphere.Center;
            // Steps are at most half a radius long. Radius 2 and speed 5 give 5 steps of 1. A zero
            // velocity still takes 1 step.
            int steps = Math.Max(1, (int)Math.Ceiling(velocity.Length() / (radius * 0.5f)));
            Vector3 step = velocity / steps;
            OCTreeIntersection contact;
            for (int s = 0; s < steps; s++)
            {
                sphere.Center += step;
                leaves.Clear();
                GatherLeaves(root, sphere.Center, radius * 2);
                bool pushed = true;
                // Up to 4 passes, because pushing out of one triangle can push into another. The
                // loop stops early once nothing moves.
                for (int pass = 0; pass < 4 && pushed; pass++)
                {
                    pushed = false;
                    foreach (OCTreeNode node in leaves)
                        for (int t = 0; t < node.Planes.Length; t++)
                        {
                            float distance;
                            if (!Touch(node, t, sphere.Center, radius + gap, out contact, out distance))
                                continue;
                            // Moves the centre to exactly radius + gap from the closest point.
                            // With radius 1, gap 0.005 and distance 0.8, the push is 0.205.
                            sphere.Center += contact.IntersectionNormal * (radius + gap - distance);
                            pushed = true;
                            float into = Vector3.Dot(step, contact.IntersectionNormal);
                            // Moving away from the surface or along it: no slide adjustment.
                            if (into >= 0)
                                continue;
                            // slide: keep the tangent part of the step, slowed by friction times the part lost against the surface
                            Vector3 slide = step - contact.IntersectionNormal * into;
                            float length = slide.Length();
                            // friction × into is negative and shortens the slide, clamped at zero.
                            // A slide of length 1 with into -0.5 and friction 1 leaves 0.5.
                            Vector3 slowed = length > 0 ? slide * (Math.Max(0, length + friction * into) / length) : slide;
                            // The push is already applied. This takes back only the part of the
                            // step removed by friction. The slowed step then carries into later
                            // steps.
                            sphere.Center += slowed - slide;
                            step = slowed;
                        }
                }
            }
            // velocity comes back as the displacement actually made after collisions.
            velocity = sphere.Center - start;

            leaves.Clear();
            // Contacts are reported with twice the gap, so a sphere resting at the gap still lists
            // the surface it rests on.
            GatherLeaves(root, sphere.Center, radius + gap * 2);
            HashSet<(int, int, int)> reported = new HashSet<(int, int, int)>();     // a triangle crossing several leaves is in each of them
            foreach (OCTreeNode node in leaves)
                for (int t = 0; t < node.Planes.Length; t++)
                {
                    float distance;
                    if (Touch(node, t, sphere.Center, radius + gap * 2, out contact, out distance) && reported.Add((node.Indices[t * 3], node.Indices[t * 3 + 1], node.Indices[t * 3 + 2])))
                        colliders.Add(contact);
                }
        }

        void GatherLeaves(OCTreeNode node, Vector3 center, float reach)
        {
            // The reach test uses a cube of half-size reach around the centre, not a sphere.
            if (!node.Bounds.Intersects(new BoundingBox(center - new Vector3(reach), center + new Vector3(reach))))
                return;
            if (node.Children == null)
                leaves.Add(node);
            else
                foreach (OCTreeNode child in node.Children)
                    GatherLeaves(child, center, reach);
        }

        // contact of triangle t with a sphere of radius reach: closest point, normal toward the centre, type
        bool Touch(OCTreeNode node, int t, Vector3 center, float reach, out OCTreeIntersection contact, out float distance)
        {
            contact = new OCTreeIntersection();
            distance = node.Planes[t].DotCoordinate(center);
            // Quick plane reject: behind a single-sided face, or farther than reach from the
            // plane.
            if ((distance < 0 && !doubleSided) || Math.Abs(distance) > reach)
                return false;
            contact.IntersectType = ClosestPoint(node, t, center, out contact.IntersectionPoint);
            // From here distance is to the closest point on the triangle, which is never less than
            // the plane distance.
            distance = Vector3.Distance(center, contact.IntersectionPoint);
            if (distance > reach)
                return false;
            // When the centre lies on the surface, the face normal is used to avoid dividing by a
            // near-zero distance.
            if (distance < epsilon)
                contact.IntersectionNormal = node.Planes[t].Normal;
            else
                contact.IntersectionNormal = (center - contact.IntersectionPoint) / distance;
            contact.Node = node;
            return true;
        }

        // closest point of triangle t to point: Inside (on the face), Edge or Point (a corner)
        OCTreeIntersectionType ClosestPoint(OCTreeNode node, int t, Vector3 point, out Vector3 closest)
        {
            Vector3 a = node.Vertices[node.Indices[t * 3]], b = node.Vertices[node.Indices[t * 3 + 1]], c = node.Vertices[node.Indices[t * 3 + 2]];
            // Projects the point onto the plane along the unit normal.
            closest = point - node.Planes[t].Normal * node.Planes[t].DotCoordinate(point);
            Vector3 ab = b - a, ac = c - a, ap = closest - a;
            float abab = Vector3.Dot(ab, ab), abac = Vector3.Dot(ab, ac), acac = Vector3.Dot(ac, ac);
            float apab = Vector3.Dot(ap, ab), apac = Vector3.Dot(ap, ac);
            float det = abab * acac - abac * abac;
            // Barycentric coordinates of the projection. For example, u 0.2 and v 0.3 lie inside
            // because their sum is at most 1.
            float u = (acac * apab - abac * apac) / det, v = (abab * apac - abac * apab) / det;
            if (u >= -epsilon && v >= -epsilon && u + v <= 1 + epsilon)
                return OCTreeIntersectionType.Inside;

            OCTreeIntersectionType type = OCTreeIntersectionType.None;
            float best = float.MaxValue;
            ClosestOnEdge(a, b, point, ref closest, ref best, ref type);
            ClosestOnEdge(b, c, point, ref closest, ref best, ref type);
            ClosestOnEdge(c, a, point, ref closest, ref best, ref type);
            return type;
        }

        static void ClosestOnEdge(Vector3 a, Vector3 b, Vector3 point, ref Vector3 closest, ref float best, ref OCTreeIntersectionType type)
        {
            float along = MathHelper.Clamp(Vector3.Dot(point - a, b - a) / (b - a).LengthSquared(), 0, 1);
            Vector3 candidate = a + (b - a) * along;
            float distance = Vector3.DistanceSquared(point, candidate);
            if (distance >= best)
                return;
            best = distance;
            closest = candidate;
            // The exact values 0 or 1 occur only where the clamp hit an end, so points past a
            // segment's ends report a corner.
            type = (along == 0 || along == 1) ? OCTreeIntersectionType.Point : OCTreeIntersectionType.Edge;
        }
    }
}
