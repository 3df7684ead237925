/*
 * Holds a parameterless callback and the scene it belongs to, so the callback can be stored and
 * fired later. voidCallback does nothing while no callback is set.
 */
using System;

namespace Griffon
{
    public class CallbackContainer
    {
        public SceneGraph scene;
        internal voidMod callback;

        public CallbackContainer()
        {
        }

        public CallbackContainer(SceneGraph scene, voidMod callback)
        {
            this.scene = scene;
            this.callback = callback;
        }

        public void setCallback(voidMod callback)
        {
            this.callback = callback;
        }

        public void voidCallback()
        {
            if (callback != null)
                callback();
        }
    }
}
