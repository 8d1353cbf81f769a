/*
 * Entry point that starts SmackPackGame with a menu level path and a second string.
 */
namespace SmackPack
{
    static class Program
    {
        static void Main(string[] args)
        {
            SmackPackGame.Start("Levels/Catch22/menu", "Catch22");
        }
    }
}
