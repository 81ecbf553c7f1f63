/*
 * Starts the game and runs it until it exits. Any exception that escapes is written as text to
 * log.txt, replacing that file's previous contents.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO;
using GalriTro.Time;
using GalriTro.Manager;
using GalriTro.Tools;
using GalriTro.Input;

namespace GalriTro
{
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // The using block disposes the game even when Run throws, before the catch writes
                // the error.
                using (Game1 game = new Game1(args))
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                File.WriteAllText("log.txt", e.ToString());
            }
        }
    }
}
