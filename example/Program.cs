// The start program: builds the scene and plays the lines typed on standard input, one step each,
// printing what happened after each step. See Game.Run for the input.
using System;

var game = Game.Build();
string line;
while (!game.quit && (line = Console.ReadLine()) != null)
{
    game.Run(line);
    Console.Write(game.Report());
}
