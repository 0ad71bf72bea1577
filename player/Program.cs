// The start of the game: `dotnet run --project player`, with commands on standard input (see README).
using System;

namespace TribeCodePlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var player = new GamePlayer(Console.Out);
            if (!player.Start())
            {
                Console.Error.WriteLine("The loading did not finish.");
                return 1;
            }
            Console.Out.WriteLine("ready");
            player.Run(Console.In);
            return 0;
        }
    }
}
