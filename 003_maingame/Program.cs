/*
 * Entry point: creates the game, runs it, then disposes it.
 */
namespace LD26
{
    static class Program
    {
        static void Main()
        {
            using (GameBase game = new GameBase())
                game.Run();
        }
    }
}
