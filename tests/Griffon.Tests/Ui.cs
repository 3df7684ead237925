using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Griffon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// MonoGame binds its window and GL context to the thread that first opens them: every test touching them runs on this one thread
static class Ui
{
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Ui()
    {
        // The thread runs in the background, so the never-completed queue doesn't keep the process
        // alive. It runs one test at a time, in order.
        new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
    }

    public static void Run(Action test)
    {
        ExceptionDispatchInfo fault = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            // done is set after the catch, so a failing test still releases the caller. The fault
            // is captured there to be rethrown.
            work.Add(() => { try { test(); } catch (Exception e) { fault = ExceptionDispatchInfo.Capture(e); } done.Set(); });
            done.Wait();
        }
        // The fault is rethrown on xUnit's thread with its original stack trace, so the test fails
        // there.
        fault?.Throw();
    }

    static Host host;   // kept alive: its finalizer would shut SDL down under a running game

    class Host : Game
    {
        /// <summary>
        /// The manager registers itself with the game, which gives Host its GraphicsDevice, so the
        /// reference needn't be stored.
        /// </summary>
        public Host() { new GraphicsDeviceManager(this); }
    }

    // engine statics as a game leaves them: no scenes, 2D objects, updates or pending schedules
    public static void Reset()
    {
        d6.SceneGraphSet.Clear();
        d6.Set2D.Clear();
        d6.SetGui2D.Clear();
        d6.SetClear2D.Clear();
        d6.timerRunList.Clear();
        d6.schedList.Clear();
        d6.ListNoms.Clear();
        d6.onUpdate = null;
    }

    // a fresh scene on a live GraphicsDevice (the one of a game already run, else a bare window's)
    public static SceneGraph Scene()
    {
        // Only the first call opens a window. Later tests reuse the device, including one left by
        // a game.
        if (d6.GraphicsDevice == null)
        {
            host = new Host();
            host.RunOneFrame();
            d6.GraphicsDevice = host.GraphicsDevice;
            d6.ServiceProvider = host.Services;
        }
        // Reset runs after the device check, so every test starts without the previous test's
        // scenes, updates and schedules.
        Reset();
        return new SceneGraph();
    }

    // n frames of 1/60 s through the engine's update
    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            d6.Update(new GameTime(d6.totalTime, TimeSpan.FromTicks(166667)));
    }

    // a model holding only named spheres, as a collision model (d6world, d6bound...) is read
    public static Model Spheres(params (string nom, BoundingSphere sphere)[] spheres)
    {
        List<ModelMesh> meshes = new List<ModelMesh>();
        foreach ((string nom, BoundingSphere sphere) in spheres)
            meshes.Add(new ModelMesh(d6.GraphicsDevice, new List<ModelMeshPart>()) { Name = nom, BoundingSphere = sphere });
        return new Model(d6.GraphicsDevice, new List<ModelBone>(), meshes);
    }

    // a one-quad model (corner o, edges u and v, seen from the side of Cross(v, u)), as a map's collision model
    public static Model Quad(Vector3 o, Vector3 u, Vector3 v)
    {
        VertexBuffer vertices = new VertexBuffer(d6.GraphicsDevice, typeof(VertexPosition), 4, BufferUsage.None);
        vertices.SetData(new[] { new VertexPosition(o), new VertexPosition(o + u), new VertexPosition(o + v), new VertexPosition(o + u + v) });
        IndexBuffer indices = new IndexBuffer(d6.GraphicsDevice, IndexElementSize.SixteenBits, 6, BufferUsage.None);
        // Two triangles that share the edge between vertices 1 and 2 cover the quad.
        indices.SetData(new short[] { 0, 1, 2, 2, 1, 3 });
        // An identity bone at index 0 keeps the quad in the owner's local coordinates.
        ModelBone bone = new ModelBone { Transform = Matrix.Identity, Index = 0 };
        ModelMeshPart part = new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 4, PrimitiveCount = 2 };
        ModelMesh mesh = new ModelMesh(d6.GraphicsDevice, new List<ModelMeshPart> { part }) { ParentBone = bone };
        return new Model(d6.GraphicsDevice, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
    }

    // a new game, the last one disposed first (left to the finalizer, its render targets would wait for this thread while
    // the new game waits for the finalizers in GameStart and Map.StartLoad: a deadlock), its views dropped; that Dispose
    // also shuts the process's OpenAL down for good, so the games of the tests play no sound
    public static T NewGame<T>() where T : Game, new()
    {
        d6.game?.Dispose();
        d6.SceneViewSet.Clear();
        d6.noSound = true;
        Reset();
        return new T();
    }
}
