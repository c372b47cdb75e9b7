/*
 * Entry point: runs the game loop, then disposes the game when Run returns.
 */
namespace TileMatch
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        private static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
