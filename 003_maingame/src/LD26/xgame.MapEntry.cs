/*
 * Map-entry state: EntryPoint is set by the three-argument ChangeMap, and CleanupGlobals resets
 * nameModifier.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Griffon;

namespace LD26
{
    public static partial class xgame
    {

        public static string nameModifier = "";
        public static int EntryPoint = 0;

    }



}
