/*
 * Defines the IAstatut enumeration of behaviour states, with none as the zero default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Griffon;

namespace LDgame
{
    public enum IAstatut
    {
        none,
        Idle,
        Attack,
        Patrol,
        Poursuite,
        Prepare,
        Stop
    }
}
