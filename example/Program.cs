// The start: loads the main menu and runs the game, one typed command a line from stdin, until a
// quit is typed or the game asks to quit.
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Host.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
                if (!Host.Execute(line)) break;
            UnityEngine.Engine.UnloadAll();
        }
    }
}
