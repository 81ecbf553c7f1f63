/*
 * Starts the editor by running Game1 and disposes it once Run returns.
 */
using System;

namespace VGEditor
{
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			using (Game1 game = new Game1())
			{
				game.Run();
			}
		}
	}
}
