/*
 * An entry of the timer system that holds a due time and what to call when it comes. It moves
 * between d6.timerRunList, its owner's schedList and d6.timerIdleList. StopSched unhooks it and
 * clears its targets so it can be reused. PauseSched keeps the time left and later rebuilds the
 * due time from it.
 */
using System;

namespace Griffon
{
    //evenement programme par d6.Schedule ou BaseObjet.Schedule
    public class ScheduleObjet
    {
        internal TimeSpan schedDate;
        internal BaseObjet obj;
        internal bool d6obj;
        internal int fonctionMode;
        internal CallbackContainer callback;
        internal voidMod voidmod;
        internal voidModBaseObjet voidmodbaseobj;
        internal string method;
        internal object[] param;

        internal bool isPaused;
        internal TimeSpan tempsRestant;

        //arrete l'evenement et le rend au scheduler
        public void StopSched()
        {
            d6.timerRunList.Remove(this);
            if (d6obj)
                d6.schedList.Remove(this);
            else if (obj != null)
                obj.schedList.Remove(this);

            isPaused = false;
            obj = null;
            callback = null;
            voidmod = null;
            voidmodbaseobj = null;
            method = null;
            param = null;

            if (!d6.timerIdleList.Contains(this))
                d6.timerIdleList.Add(this);
        }

        //gele ou relance le temps restant
        internal void PauseSched(bool pause)
        {
            // Pausing takes effect only if the entry was actually in timerRunList. Example: an
            // entry due at 10 s is paused at 7 s and resumed at 20 s. It keeps 3 s left, so its
            // new due time is 23 s.
            if (pause && !isPaused && d6.timerRunList.Remove(this))
            {
                tempsRestant = schedDate - d6.totalTime;
                isPaused = true;
            }
            else if (!pause && isPaused)
            {
                schedDate = d6.totalTime + tempsRestant;
                d6.timerRunList.Add(this);
                isPaused = false;
            }
        }
    }
}
