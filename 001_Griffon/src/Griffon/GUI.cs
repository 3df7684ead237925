using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Griffon
{
    //This class is high level abstraction where it doe everything(as all high level abstraction)
    //container for all sort of 2D stuff
    //you can create your own 2D scene container to make utilities instance
    public class GUI : IDeletable
    {
        bool d6Immortal = false;

        //mark as immortal
        public bool immortal
        {
            get { return d6Immortal; }
            // Only objects already in list2D get the flag. Objects added later keep their own
            // value.
            set { d6Immortal = value;
                foreach (SceneObjet2D item in list2D)
                {
                    item.immortal = value;
                }   
            }
        }

        //custom content manager access
        public ContentManager ContentCustom
        {
            get { return Content; }
            set
            {
                // Children get the value as given, null included, while this gui falls back to
                // d6.Content2D on null.
                foreach (SceneObjet2D item in list2D)
                {
                    item.ContentCustom = value;
                }

                if (value != null)
                {
                    this.Content = value;
                    customContent = true;
                }
                else
                {
                    Content = d6.Content2D;
                    customContent = false;
                }
            }
        }

        //content manager used by this gui
        internal ContentManager Content;
        internal Boolean customContent;

        //internal used for delete it from the scene graph
        public List<List<GUI>> listSet = new List<List<GUI>>();
        //internal list of 2D objects
        public List<SceneObjet2D> list2D = new List<SceneObjet2D>();

        //Custom method, automaticaly called
        //used to update objects info/checks/AI/draw rendering!
        //you can call base.update to have default behavior
        public virtual void Update()
        {
        }

        //Create the scene
        public GUI()
        {
            // Every gui registers itself globally on construction. DeleteRefs undoes the SetGui2D
            // entry.
            d6.SetGui2D.Add(this);
            d6.SetClear2D.Add(this);
        }

        //internal : use to add to a list
        public void AddtoList(List<GUI> list)
        {
            // Both Contains guards keep the two-way link duplicate-free, so a single Remove in
            // RemovefromList is enough.
            if (!list.Contains(this))
                list.Add(this);
            if (!listSet.Contains(list))
                listSet.Add(list);
        }

        //internal : use to remove to a list
        public void RemovefromList(List<GUI> list)
        {
            if (list.Contains(this))
                list.Remove(this);
            if (listSet.Contains(list))
                listSet.Remove(list);
        }

        //delete the scene/gui
        public void Delete()
        {
            // Immortal guis are reset and stay registered; OnDelete is not called.
            if (this.immortal)
            {
                ReInit();
                return;
            }

            OnDelete();

            DeleteRefs();
            Cleanup();
        }

    #region DeletableImplementation

        //unsubscribe the guiinstance to the other object
        internal virtual void DeleteRefs()
        {
            if (d6.SetGui2D.Contains(this))
                d6.SetGui2D.Remove(this);

            // RemovefromList removes item from listSet, so index 0 is taken again each pass and
            // the count drops by one. A foreach would throw on the modified list.
            while (listSet.Count > 0)
            {
                var item = listSet[0];
                RemovefromList(item);
            }                      
            listSet.TrimExcess();
        }

        //A bit of menory cleaning
        internal virtual void Cleanup()
        {
            list2D.Clear();
            list2D.TrimExcess();
            // After this, list2D is null, so the immortal and ContentCustom setters must not be
            // used on a deleted gui.
            list2D = null;
        }

        //re initialize the basic setting of this gui instance to be able to reuse it
        //the scenegraph
        internal virtual void ReInit()
        {

        }

        //Custom method, called only when delete is called and the object is not immortal
        //used for custom work
        public virtual void OnDelete()
        {
        }
    #endregion
    }
}
