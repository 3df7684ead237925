/*
 * Caches one loaded sound per content path and hands out playable instances of it, reusing a
 * stopped instance before creating a new one. A shared static counter tracks the instances created
 * across all sounds. When the counter goes above 299, its setter sweeps every cached sound,
 * disposing stopped instances and recounting the rest, and a request that still exceeds the limit
 * gets null. Plain and 3D instances live in separate lists, so an instance used for 3D playback is
 * only reused for 3D playback. Delete stops any playing instance, disposes each one and drops the
 * sound from the cache.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Griffon
{
    public class SoundFX : IDeletable
    {
        internal static int d6SoundCount = 0;
        /// <summary>
        /// Setting a value above 299 triggers the sweep: the counter is zeroed, each cached sound's
        /// stopped instances are removed and disposed, and each remaining instance adds 1. Setting
        /// 300 while 40 instances are playing or paused leaves the counter at 40.
        /// </summary>
        internal static int soundCount
        {
            get
            {
                return d6SoundCount;
            }
            set
            {
                d6SoundCount = value;
                if (value > 299)
                {
                    d6SoundCount = 0;
                    foreach (SoundFX sfx in SoundFXSet.Values)
                    {
                        int count = sfx.InstanceList.Count;
                        for (int i = 0; i < count; i++)
                        {
                            SoundEffectInstance inst = sfx.InstanceList[i];
                            if (inst.State == SoundState.Stopped)
                            {
                                // Removing an item shifts later items down, so i and count both
                                // step back and the same index is checked again.
                                sfx.InstanceList.Remove(inst);
                                inst.Dispose();
                                count--;
                                i--;
                            }
                            else
                                d6SoundCount++;
                        }
                        count = sfx.Instance3DList.Count;
                        for (int i = 0; i < count; i++)
                        {
                            SoundEffectInstance inst = sfx.Instance3DList[i];
                            if (inst.State == SoundState.Stopped)
                            {
                                sfx.Instance3DList.Remove(inst);
                                inst.Dispose();
                                count--;
                                i--;
                            }
                            else
                                d6SoundCount++;
                        }
                    }
                }
            }
        }
        internal static Dictionary<string, SoundFX> SoundFXSet = new Dictionary<string, SoundFX>();

        /// <summary>
        /// The constructor is protected and registers each new sound in SoundFXSet, so this is the
        /// way in; for a path already loaded it returns the cached object and ignores scene and
        /// content.
        /// </summary>
        public static SoundFX CreateSound(string soundPath,SceneGraph scene,ContentManager content)
        {
            if (!SoundFXSet.ContainsKey(soundPath))
                return new SoundFX(soundPath, scene, content);
            return SoundFXSet[soundPath];
        }

        private bool d6Immortal;
        public bool immortal
        {
            get
            {
                return d6Immortal;
            }
            set
            {
                d6Immortal = value;
            }
        }

        public bool loop;
        public float volume = 1.0f;
        /// <summary>
        /// Loads the effect, then registers it under its path and in the scene's cleanSet;
        /// Dictionary.Add throws on a path already present, which CreateSound avoids by checking
        /// first.
        /// </summary>
        protected SoundFX(string soundPath, SceneGraph scene, ContentManager content)
        {
            Son = content.Load<SoundEffect>(soundPath);
            SoundFXSet.Add(soundPath, this);
            scene.cleanSet.Add(this);
            InstanceList = new List<SoundEffectInstance>();
            Instance3DList = new List<SoundEffectInstance>();
            this.path = soundPath;
        }
        internal List<SoundEffectInstance> InstanceList;
        internal List<SoundEffectInstance> Instance3DList;
        public SoundEffect Son;

        internal string path;

        /// <summary>
        /// Returns the first stopped instance in list, or a new one. Only new instances copy the
        /// current volume and loop, so a reused instance keeps the Volume and IsLooped it was
        /// created with.
        /// </summary>
        public SoundEffectInstance GetNewInstance(List<SoundEffectInstance> list)
        {
            SoundEffectInstance inst = null;
            foreach (SoundEffectInstance i in list)
            {
                if (i.State == SoundState.Stopped)
                {
                    inst = i;
                    break;
                }
            }
            if (inst == null)
            {
                // The increment can trigger the sweep, so the check below sees the recounted
                // number; when it still exceeds 299 the caller gets null and must handle it.
                soundCount++;
                if (soundCount > 299)
                {
                    d6.echo("more than 300 sounds playing, couldnt play this one");
                    return null;
                }
                inst = this.Son.CreateInstance();
                inst.Volume = this.volume;
                inst.IsLooped = this.loop;
                list.Add(inst);
            }
            return inst;
        }

        /// <summary>
        /// Returns null when d6.noSound is set or when no instance could be obtained.
        /// </summary>
        public SoundEffectInstance Play()
        {
            if (d6.noSound)
                return null;
            SoundEffectInstance inst = GetNewInstance(InstanceList);
            if (inst != null)
            {
                inst.Play();
            }
            return inst;
        }
        public SoundEffectInstance Play(AudioListener listener3D, AudioEmitter emitter3D)
        {
            if (d6.noSound)
                return null;
            SoundEffectInstance inst = GetNewInstance(Instance3DList);
            if (inst != null)
            {
                // The 3D settings are applied before playback starts.
                inst.Apply3D(listener3D, emitter3D);
                inst.Play();
            }
            return inst;
        }

        #region IDeletable Members

        /// <summary>
        /// Removes the sound from the cache, stops any instance still playing, disposes every
        /// instance in both lists and takes one off the counter for each. Both lists are then set
        /// to null, so this object must not be played again.
        /// </summary>
        public void Delete()
        {
            SoundFXSet.Remove(path);
            int count = InstanceList.Count;
            for (int i = 0; i < count; i++)
            {
                SoundEffectInstance sfx = InstanceList[i];
                if (!sfx.IsDisposed && sfx.State != SoundState.Stopped) sfx.Stop();
                InstanceList.Remove(sfx);
                sfx.Dispose();
                count--;
                i--;
                d6SoundCount--;
            }
            InstanceList.Clear();
            InstanceList.TrimExcess();
            InstanceList = null;
            count = Instance3DList.Count;
            for (int i = 0; i < count; i++)
            {
                SoundEffectInstance sfx = Instance3DList[i];
                if (!sfx.IsDisposed && sfx.State != SoundState.Stopped) sfx.Stop();
                Instance3DList.Remove(sfx);
                sfx.Dispose();
                count--;
                i--;
                d6SoundCount--;
            }
            Instance3DList.Clear();
            Instance3DList.TrimExcess();
            Instance3DList = null;
        }
        #endregion
    }
}
