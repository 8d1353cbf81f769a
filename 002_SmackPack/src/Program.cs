/*
 * Entry point: passes a level path and a name to SmackPackGame.Start, ignoring command-line
 * arguments.
 */
namespace SmackPack
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            SmackPackGame.Start("Levels/Rock4U/menu", "Rock4U");
        }
    }
}
