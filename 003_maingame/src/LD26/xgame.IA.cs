/*
 * Runs NPC AI round-robin. Each frame, unless the main scene is paused, six update steps are
 * spread over IAlist, starting at the saved cursor IAnum and skipping paused NPCs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Griffon;


namespace LD26
{
    public static partial class xgame
    {

        public static int IAnum = 0;

        public static List<NPC> IAlist = new List<NPC>();


        public static void OnUpdate()
        {
            if (mainscene.pause) return;
            
            if (IAlist.Count > 0) 
            {

                // With 4 NPCs and IAnum at 0, the steps update 0, 1, 2, 3, 0, 1 and leave IAnum at
                // 2. In short lists some NPCs update twice, and a cursor past a shrunken list
                // restarts at 0.
                if (IAnum >= IAlist.Count) IAnum = 0;
                if (!IAlist[IAnum].pause) IAlist[IAnum].IAupdate();
                IAnum++; if (IAnum >= IAlist.Count) IAnum = 0; if (!IAlist[IAnum].pause) IAlist[IAnum].IAupdate();
                IAnum++; if (IAnum >= IAlist.Count) IAnum = 0; if (!IAlist[IAnum].pause) IAlist[IAnum].IAupdate();
                IAnum++; if (IAnum >= IAlist.Count) IAnum = 0; if (!IAlist[IAnum].pause) IAlist[IAnum].IAupdate();
                IAnum++; if (IAnum >= IAlist.Count) IAnum = 0; if (!IAlist[IAnum].pause) IAlist[IAnum].IAupdate();
                IAnum++; if (IAnum >= IAlist.Count) IAnum = 0; if (!IAlist[IAnum].pause) IAlist[IAnum].IAupdate();
                IAnum++;
    
                
            }

        }

    }

}
