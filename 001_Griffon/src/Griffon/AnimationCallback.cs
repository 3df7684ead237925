/*
 * Pairs a delay with a voidMod delegate, given either in milliseconds or as a frame count at 60
 * frames per second. Callback runs the delegate if it is set, and Delete clears it so a later
 * Callback does nothing.
 */
using System;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;

namespace Griffon
{
    //Used in modal so can't be nested(used for callbacks)
    public class AnimationCallback : IDeletable
    {
        bool d6Immortal = false;

        //mark as immortal
        public bool immortal
        {
            get { return d6Immortal; }
            set { d6Immortal = value; }
        }

        public TimeSpan time;
        internal Boolean done = false;
        public voidMod callback;

        public AnimationCallback(float time, voidMod function)
        {
            //convert milliseconds
            this.time = TimeSpan.FromMilliseconds(time);
            this.callback = function;
        }

        public AnimationCallback(int frame, voidMod function)
        {
            //convert frames (60 per second)
            this.time = TimeSpan.FromTicks((long)frame * 166660);
            this.callback = function;
        }

        //the method !
        public void Callback()
        {
            if (callback != null)
                callback();
        }

        public void Delete()
        {
            callback = null;
        }
    }
}
