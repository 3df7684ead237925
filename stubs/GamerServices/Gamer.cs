// Stand-in for XNA's GamerServices (Xbox Live / avatars), not available in MonoGame.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
    }

    public class SignedInGamer : Gamer
    {
        private SignedInGamer()
        {
        }

        // Nobody signs in here
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamerCollection
    {
        internal SignedInGamerCollection()
        {
        }

        // null: no gamer signed in on that pad
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
