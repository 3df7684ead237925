/*
 * Checks that schedules run on the engine time which d6.Update advances: a schedule fires once
 * after its delay, a stopped one never fires, and pausing a scene freezes the remaining time of
 * schedules on its objects and maps.
 */
using Griffon;
using Xunit;

public class SchedulerTests
{
    [Fact]
    public void ScheduleFiresOnceAfterItsTimeAndStopSchedCancels() => Ui.Run(() =>
    {
        Ui.Scene();
        int fired = 0, cancelled = 0;
        ScheduleObjet sched = d6.Schedule(100, () => fired++);
        ScheduleObjet stopped = d6.Schedule(50, () => cancelled++);
        stopped.StopSched();

        // Each frame is 166667 ticks, so the 100 ms delay falls between these two checks.
        Ui.Frames(5);   // 83 ms
        Assert.Equal(0, fired);
        Ui.Frames(2);   // 117 ms
        Assert.Equal(1, fired);
        Ui.Frames(10);
        Assert.Equal(1, fired);
        Assert.Equal(0, cancelled);
        // Fired and stopped schedules both end in the idle list, with nothing left running or
        // pending.
        Assert.Contains(sched, d6.timerIdleList);
        Assert.Contains(stopped, d6.timerIdleList);
        Assert.Empty(d6.timerRunList);
        Assert.Empty(d6.schedList);
    });

    [Fact]
    public void PausedSceneFreezesItsSchedulesAndResumesTheirRemainingTime() => Ui.Run(() =>
    {
        SceneGraph scene = Ui.Scene();
        SceneObjet3D obj = new SceneObjet3D { scenegraph = scene };
        SceneObjet3D asleep = new SceneObjet3D { scenegraph = scene };
        Map map = new Map(scene);
        int objFired = 0, mapFired = 0, asleepFired = 0;
        obj.Schedule(100, () => objFired++);
        map.Schedule(100, () => mapFired++);
        asleep.Schedule(100, () => asleepFired++);
        // Pausing the object itself, independent of its scene.
        asleep.pause = true;

        Ui.Frames(3);   // 50 ms done, 50 ms left
        scene.pause = true;
        Ui.Frames(30);
        Assert.Equal(0, objFired + mapFired);

        scene.pause = false;
        Ui.Frames(2);   // 33 of the 50 ms left
        Assert.Equal(0, objFired + mapFired);
        // Four frames, about 67 ms, cover the 50 ms left.
        Ui.Frames(2);
        Assert.Equal(1, objFired);
        Assert.Equal(1, mapFired);
        Ui.Frames(30);  // paused on its own, it stays paused when its scene resumes
        Assert.Equal(0, asleepFired);
    });
}
