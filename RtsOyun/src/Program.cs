/*
 * Entry point that creates the game, runs it, and disposes of it on exit.
 */
using RtsOyun;

class Program
{
    static void Main(string[] args)
    {
        using var game = new Game1();
        game.Run();
    }
}
