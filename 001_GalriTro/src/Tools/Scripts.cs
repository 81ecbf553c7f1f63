using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using GalriTro.Manager;

namespace GalriTro.Tools;
internal static class Scripts
{
    /// <summary>
    /// Parses text to a width
    /// </summary>
    /// <param name="text"></param>
    /// <param name="width"></param>
    /// <returns></returns>
    public static string ParseString(string text, int width)
    {
        // Greedy wrap against the pixel width of Game1.SpriteFont. Each line keeps a trailing
        // space, and that space counts toward the next measurement.
        string line = string.Empty, returnString = string.Empty;
        string[] wordArray = text.Split(' ');

        foreach (string word in wordArray)
        {
            if (Game1.SpriteFont.MeasureString(line + word).Length() > width)
            {
                returnString += line + "\n";
                line = string.Empty;
            }

            line += word + " ";
        }
        return returnString + line;
    }

    /// <summary>
    /// Shuffles a list
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    public static void Shuffle<T>(this IList<T> list)
    {
        // The seed comes from the clock, so two shuffles within the same tick produce the same
        // order.
        Random rng = new Random(DateTime.Now.Ticks.GetHashCode());
        int n = list.Count;

        while (n > 1)
        {
            n--;
            // k ranges over 0..n inclusive, so an element may keep its place. This is what makes
            // every order equally likely.
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Adjusts a value using a delta time shifter
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <param name="shift"></param>
    /// <returns></returns>
    public static float Approach(float start, float end, float shift)
    {
        // Moves toward end by shift * Game1.Delta and never overshoots. Example: start 0, end 10,
        // shift 5, Delta 0.5 gives 2.5.
        if (start < end)
            return Math.Min((float)(start + shift * Game1.Delta), end);

        return Math.Max((float)(start - shift * Game1.Delta), end);
    }

    /// <summary>
    /// Returns true if an object is present at some given coordinates
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="entities"></param>
    /// <param name="hash"></param>
    /// <returns></returns>
    public static bool PlaceMeetingPosition(int x, int y, int width, int height, Entity[] entities, int hash)
    {
        foreach (Entity e in entities)
        {
            // The hash skips the querying entity itself, and null slots in the array are ignored.
            if (e != null && e.GetHashCode() != hash && e.CollisionRectangle.Intersects(new Rectangle(x, y, width, height))) return true;
        }
        return false;
    }

    /// <summary>
    /// Function to create a rectangular texture
    /// </summary>
    public static Texture2D CreateRectangle(Rectangle rectangle, GraphicsDevice graphicsDevice)
    {
        // A texture can't have a zero or negative size, so callers must handle null. Only Width
        // and Height are used. The pixels are white so they can be tinted when drawn.
        if (rectangle.Width <= 0 || rectangle.Height <= 0) return null;

        Texture2D returningrectangle = new Texture2D(graphicsDevice, rectangle.Width, rectangle.Height);
        Color[] color = new Color[rectangle.Width * rectangle.Height];

        for (int i = 0; i < color.Length; i++) //loop through the pixels
        {
            color[i] = Color.White; //make the current pixel white
        }

        returningrectangle.SetData(color); //apply the colours
        return returningrectangle;
    }

    /// <summary>
    /// Returns true in case a line hits/intersects a rectangle
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <param name="r"></param>
    /// <param name="width"></param>
    /// <returns></returns>
    public static bool LineIntersectsRect(Point p1, Point p2, Rectangle r, int width)
    {
        // This tests the segment's bounding box, not the segment itself. Width applies only on an
        // axis where both points share a coordinate. Example: (5,0) to (5,10) with width 4 gives X
        // 3, Width 4, Y 0, Height 10.
        Rectangle rectangle = Rectangle.Empty;

        if (p1.X - p2.X > 0)
        {
            rectangle.X = p2.X;
            rectangle.Width = p1.X - p2.X;
        }
        else if (p1.X - p2.X < 0)
        {
            rectangle.X = p1.X;
            rectangle.Width = p2.X - p1.X;
        }
        else
        {
            rectangle.X = p1.X - (width / 2);
            rectangle.Width = width;
        }

        if (p1.Y - p2.Y > 0)
        {
            rectangle.Y = p2.Y;
            rectangle.Height = p1.Y - p2.Y;
        }
        else if (p1.Y - p2.Y < 0)
        {
            rectangle.Y = p1.Y;
            rectangle.Height = p2.Y - p1.Y;
        }
        else
        {
            rectangle.Y = p1.Y - (width / 2);
            rectangle.Height = width;
        }

        return rectangle.Intersects(r);
    }

    /// <summary>
    /// Generates outline for texture.
    /// </summary>
    /// <param name="srcTex">Source texture.</param>
    /// <param name="gd">Graphics device, needed to create new texture.</param>
    /// <returns>Outline texture.</returns>
    public static Texture2D GenerateOutlineTexture(Texture2D srcTex, GraphicsDevice gd)
    {
        // Create new texture.
        Texture2D dstTex = new Texture2D(gd, srcTex.Width + 2, srcTex.Height + 2);

        // Draw source texture in all four corners.
        Copy(srcTex, dstTex, -1, -1);
        // The four diagonal copies spread the silhouette by one pixel, which forms the border
        // inside the texture that is 2 pixels larger.
        Copy(srcTex, dstTex, 1, -1);
        Copy(srcTex, dstTex, 1, 1);
        Copy(srcTex, dstTex, -1, 1);

        return dstTex;
    }

    // Draw source texture to destination texture, with offset.
    private static void Copy(Texture2D srcTex, Texture2D dstTex,
      int xOffset, int yOffset)
    {
        Color[] sourceColors = new Color[srcTex.Width * srcTex.Height];
        Color[] destinationColors = new Color[dstTex.Width * dstTex.Height];

        // Get colors of destination texture.
        dstTex.GetData(destinationColors);

        // Get colors of source texture.
        srcTex.GetData(sourceColors);

        // Shifting the offsets from -1..1 to 0..2 keeps every write inside the larger destination.
        xOffset++;
        yOffset++;
        for (int y = 0; y < srcTex.Height; y++)
        {
            for (int x = 0; x < srcTex.Width; x++)
            {
                float sourceAlpha = sourceColors[x + y * (srcTex.Width)].A / 255.0f;
                float destAlpha = destinationColors[x + xOffset + (y + yOffset) * dstTex.Width].A / 255.0f;
                // Alphas add up across copies, so overlapping pixels stay opaque. The result is
                // white whatever the source colors were.
                destinationColors[x + xOffset + (y + yOffset) * dstTex.Width] = Color.White * (sourceAlpha + destAlpha);
            }
        }

        // Apply colors to destination texture.
        dstTex.SetData(destinationColors);
    }
}
