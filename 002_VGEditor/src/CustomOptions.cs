/*
 * Stores per-tile gameplay options for the custom tile sheets and draws an on-screen panel for
 * editing the selected tile's options. The options live in two static lists: one for the main
 * sheet and one for the extra sheet. The entry at index TileID - 1 belongs to tile Game1.TileID,
 * and Game1.ExtraTilesSelected decides which list is used. Each frame, Update does three things in
 * order: it passes input to the buttons that fit the current mode, copies the stored values into
 * the checkboxes when the selected ID changes, and then writes any pressed button's state back
 * into the selected entry. Draw uses the same flags to choose which controls, previews and
 * collision overlay to show. ResizeTileList and ResizeExtraList change the list lengths, and the
 * constructor must run first because it creates both lists.
 */
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace VGEditor
{
    /// <summary>
    /// One instance drives the editing panel. Its button fields hold only the on-screen state,
    /// while the per-tile data stays in the static lists. Choosing another tile therefore re-reads
    /// the lists instead of keeping values in the buttons.
    /// </summary>
    class CustomOptions
    {
        /// <summary>
        /// Options for the main custom sheet. Entry k - 1 describes tile ID k, and cell 0 gets no
        /// entry because the constructor's loop starts at 1. The list is static, so every instance
        /// shares it, and constructing a new CustomOptions replaces it.
        /// </summary>
        static List<TileInfo> tileOptions;
        public static List<TileInfo> TileOptions { get => tileOptions; set => tileOptions = value; }

        /// <summary>
        /// Options for the extra sheet, used whenever Game1.ExtraTilesSelected is true. It uses the
        /// same ID-to-index rule as TileOptions and is also replaced by each constructor call.
        /// </summary>
        static List<ExtraInfo> extraOptions;
        public static List<ExtraInfo> ExtraOptions { get => extraOptions; set => extraOptions = value; }
        /// <summary>
        /// Screen rectangle of the panel. Every panel button, the tile preview and the text labels
        /// are placed relative to it, mostly from its horizontal centre and from a quarter or a
        /// half of its height.
        /// </summary>
        Rectangle collisionRect;

        /// <summary>
        /// Gates the panel. When it is false, Update handles only lava and snow and Draw draws only
        /// those two. Update itself sets it to false after rejecting an oversized smash texture,
        /// which closes the panel.
        /// </summary>
        public bool isActive;

        /// <summary>
        /// Several of these controls share a screen spot: spikeLeft and addOffsetLeft; spikeRight,
        /// addOffsetRight and smashHorizontal; spikeDown and smashVertical; and jumpThru and
        /// loadSmash share a top-left corner. Update feeds input to only one of these groups at a
        /// time, chosen by which of spike, smash and sticky is checked.
        /// </summary>
        Button solid, spike, smash, spikeLeft, spikeRight, spikeDown, spikeUp, sticky, addOffsetRight, addOffsetLeft, jumpBoost, fragile, 
            ricochet, slippery, water, layerUp, layerDown, alphaDown, alphaUp, splashable, jumpThru, loadSmash, smashHorizontal, smashVertical, 
            editCollision, collisionXUp, collisionXDown,  collisionWidthUp, collisionWidthDown, collisionYUp, collisionYDown, collisionHeightUp, 
            collisionHeightDown;

        /// <summary>
        /// These sit at fixed screen coordinates rather than relative to collisionRect. They are
        /// updated and drawn whatever isActive is. Being public static, they can be reached without
        /// an instance.
        /// </summary>
        public static Button lava, snow;

        /// <summary>
        /// Builds both option lists from the size of the custom sprite sheets and lays out every
        /// panel control around collisionRect. Static fields are replaced here, so any earlier
        /// option edits are discarded when a new instance is made.
        /// </summary>
        public CustomOptions(Rectangle collisionRect)
        {
            tileOptions = new List<TileInfo>();
            extraOptions = new List<ExtraInfo>();
            this.collisionRect = collisionRect;

            // The number of 16x16 cells is width * height / 256. Because the loop starts at 1, a
            // 64x64 sheet (4096 / 256 = 16 cells) yields 15 entries with IDs 1 to 15, and cell 0
            // gets no options.
            var sprite = SpriteManager.GetSprite("Custom");
            for (int i = 1; i < (sprite.Texture.Width * sprite.Texture.Height) / 256; i++)
            {
                tileOptions.Add(new TileInfo(i));
            }

            // Same sizing for the extra sheet, which fills ExtraOptions.
            sprite = SpriteManager.GetSprite("CustomExtra");
            for (int i = 1; i < (sprite.Texture.Width * sprite.Texture.Height) / 256; i++)
            {
                extraOptions.Add(new ExtraInfo(i));
            }

            // Lava and snow sit at absolute positions near the top of the screen, 40 pixels apart,
            // and are 24x24 instead of the 16x16 used by the panel checkboxes.
            snow = new Button(new Rectangle(434, 12, 24, 24), Color.White, "CheckBox", "Snow", false, 18, true, false);
            lava = new Button(new Rectangle(394, 12, 24, 24), Color.White, "CheckBox", "Lava", false, 18, true, false);

            // The main property row sits 16 pixels below the panel's vertical middle. Spike and
            // solid are 72 and 24 pixels left of centre, sticky and smash 24 and 72 pixels right,
            // so the four are spaced evenly around the centre.
            solid = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 - 24, collisionRect.Y + collisionRect.Height / 2 + 16, 16, 16), Color.White, "CheckBox", "Solid", false, 18, true);
            spike = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 - 72, collisionRect.Y + collisionRect.Height / 2 + 16, 16, 16), Color.White, "CheckBox", "Spike", false, 18, true);
            
            sticky = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 24, collisionRect.Y + collisionRect.Height / 2 + 16, 16, 16), Color.White, "CheckBox", "Sticky", false, 18, true);
            smash = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 72, collisionRect.Y + collisionRect.Height / 2 + 16, 16, 16), Color.White, "CheckBox", "Smash", false, 18, true);

            // The smash direction boxes reuse the spike-direction spots. Horizontal takes
            // spikeRight's rectangle and vertical takes spikeDown's, and the vertical one is
            // passed a 90-degree angle converted to radians.
            smashHorizontal = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 40, collisionRect.Y + collisionRect.Height / 4, 16, 16), Color.White, "CheckBox", ">", false, 18, true);
            smashVertical = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7, collisionRect.Y + collisionRect.Height / 4 + 24, 16, 16), Color.White, "CheckBox", ">", false, 18, true, false, SpriteEffects.None, 0, 0, MathHelper.ToRadians(90));

            // Jump Thru sits on the preview row, 96 pixels right of centre. Update only gives it
            // input while solid is checked and smash is not.
            jumpThru = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 96, collisionRect.Y + collisionRect.Height / 4, 16, 16), Color.White, "CheckBox", "Jump Thru", false, 18, true, false);

            // Shares jumpThru's top-left corner but is 24x24 and uses a different sprite. It is
            // only active while smash is checked, and jumpThru only while smash is not, so the two
            // never receive input in the same frame.
            loadSmash = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 96, collisionRect.Y + collisionRect.Height / 4, 24, 24), Color.White, "BackgroundIcon", "Load smash tile", true, 18, false, false);

            // Switches the panel between the property checkboxes and the collision-rectangle
            // arrows, both in Update and in Draw.
            editCollision = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 86, collisionRect.Y + collisionRect.Height / 4 - 38, 16, 16), Color.White, "CheckBox", "Edit collision", false, 18, true);
            // The collision arrows are 10x5 sprites. The X and width pairs sit left and right of
            // the preview centre on its row and are passed a 90-degree angle, while the Y and
            // height pairs are stacked above and below the preview. Each Down arrow uses
            // FlipVertically.
            collisionXUp = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 4 - 30, collisionRect.Y + collisionRect.Height / 4, 10, 5), Color.White, "Arrow", "X", false, 0, false, true, SpriteEffects.None, MathHelper.ToRadians(90), -10);
            collisionXDown = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 4 - 50, collisionRect.Y + collisionRect.Height / 4, 10, 5), Color.White, "Arrow", "", false, 0, false, true, SpriteEffects.FlipVertically, MathHelper.ToRadians(90), 0);
            collisionWidthUp = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 4 + 78, collisionRect.Y + collisionRect.Height / 4, 10, 5), Color.White, "Arrow", "Width", false, 0, false, true, SpriteEffects.None, MathHelper.ToRadians(90), -25, 0);
            collisionWidthDown = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 4 + 28, collisionRect.Y + collisionRect.Height / 4, 10, 5), Color.White, "Arrow", "", false, 0, false, true, SpriteEffects.FlipVertically, MathHelper.ToRadians(90), 0);
            // YUp sits above YDown. Because screen Y grows downward, the handlers in Update make
            // YDown add 1 to the rectangle's Y and YUp subtract 1.
            collisionYUp = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 5, collisionRect.Y + collisionRect.Height / 4 - 58, 10, 5), Color.White, "Arrow", "Y", false, 9, false, true);
            collisionYDown = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 5, collisionRect.Y + collisionRect.Height / 4 - 40, 10, 5), Color.White, "Arrow", "", false, 0, false, true, SpriteEffects.FlipVertically);
            // Same arrangement for height: the lower arrow, collisionHeightDown, makes the
            // rectangle taller, and collisionHeightUp makes it shorter.
            collisionHeightUp = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 5, collisionRect.Y + collisionRect.Height / 4 + 20, 10, 5), Color.White, "Arrow", "Height", false, 9, false, true);
            collisionHeightDown = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 5, collisionRect.Y + collisionRect.Height / 4 + 38, 10, 5), Color.White, "Arrow", "", false, 0, false, true, SpriteEffects.FlipVertically);

            // The four spike-direction boxes surround the preview centre. Left and right are 40
            // pixels out on its row, down is 24 pixels below it and up is 48 pixels above it.
            spikeLeft = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 - 40, collisionRect.Y + collisionRect.Height / 4, 16, 16), Color.White, "CheckBox", "Left", false, 18, true);
            spikeRight = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 40, collisionRect.Y + collisionRect.Height / 4, 16, 16), Color.White, "CheckBox", "Right", false, 18, true);
            spikeDown = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7, collisionRect.Y + collisionRect.Height / 4 + 24, 16, 16), Color.White, "CheckBox", "Down", false, 18, true, false, SpriteEffects.None, 0, 0);
            spikeUp = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7, collisionRect.Y + collisionRect.Height / 4 - 48, 16, 16), Color.White, "CheckBox", "Up", false, 18, true);

            // These reuse the spike left and right spots but work as momentary step buttons.
            // Update clears their checkbox state right after applying each press.
            addOffsetLeft = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 - 40, collisionRect.Y + collisionRect.Height / 4, 16, 16), Color.White, "CheckBox", "Left", false, 18, true);
            addOffsetRight = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 40, collisionRect.Y + collisionRect.Height / 4, 16, 16), Color.White, "CheckBox", "Right", false, 18, true);

            // Jump Boost is centred 64 pixels below the panel middle. Splashable and ricochet
            // share that row, 96 pixels left and right of it.
            jumpBoost = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7, collisionRect.Y + collisionRect.Height / 2 + 64, 16, 16), Color.White, "CheckBox", "Jump Boost", false, 18, true);

            splashable = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 - 96, collisionRect.Y + collisionRect.Height / 2 + 64, 16, 16), Color.White, "CheckBox", "Splashable", false, 18, true);
            ricochet = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 96, collisionRect.Y + collisionRect.Height / 2 + 64, 16, 16), Color.White, "CheckBox", "Ricochet ", false, 18, true);

            // The third property row is 112 pixels below the middle: slippery in the centre, water
            // 64 pixels right and fragile 64 pixels left.
            slippery = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7, collisionRect.Y + collisionRect.Height / 2 + 112, 16, 16), Color.White, "CheckBox", "Slippery", false, 18, true);
            water = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 + 64, collisionRect.Y + collisionRect.Height / 2 + 112, 16, 16), Color.White, "CheckBox", "Water", false, 18, true);
            fragile = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 7 - 64, collisionRect.Y + collisionRect.Height / 2 + 112, 16, 16), Color.White, "CheckBox", "Fragile", false, 18, true);

            // The layer arrows sit 60 pixels in from the panel's left edge, 30 pixels apart, and
            // Draw writes the layer value between them. The alpha pair below follows the same
            // pattern, with its text written by Draw.
            layerUp = new Button(new Rectangle(collisionRect.X + 60, collisionRect.Y + 4, 10, 5), Color.White, "Arrow", "", false, 0, false, true);
            layerDown = new Button(new Rectangle(collisionRect.X + 60, collisionRect.Y + 34, 10, 5), Color.White, "Arrow", "", false, 0, false, true, SpriteEffects.FlipVertically);

            alphaUp = new Button(new Rectangle(collisionRect.X + 60, collisionRect.Y + 48, 10, 5), Color.White, "Arrow", "", false, 0, false, true);
            alphaDown = new Button(new Rectangle(collisionRect.X + 60, collisionRect.Y + 78, 10, 5), Color.White, "Arrow", "", false, 0, false, true, SpriteEffects.FlipVertically);
        }

        /// <summary>
        /// When the size changes, brings TileOptions to entries - 1 items, following the
        /// constructor's rule that entry k - 1 holds ID k, so entries is a cell count. Growing from
        /// 15 with entries = 20 adds IDs 16 to 19, leaving 19 items. Shrinking from 15 with entries
        /// = 10 removes indices 14 down to 9, leaving 9. Surviving entries keep their settings, and
        /// when entries equals the current count nothing changes.
        /// </summary>
        public void ResizeTileList(int entries)
        {
            int oldEntries = tileOptions.Count;
            if (entries > tileOptions.Count)
            {
                // Adds entries - oldEntries - 1 new items, numbering their IDs on from the last
                // existing one.
                for (int i = 0; i < entries - oldEntries - 1; i++)
                {
                    tileOptions.Add(new TileInfo(i + oldEntries + 1));
                }
            }
            else if (entries < tileOptions.Count)
            {
                // Walks from the end so RemoveAt never shifts an index that is still to be
                // visited, and stops after removing index entries - 1.
                for (int i = tileOptions.Count - 1; i >= entries - 1; i--)
                {
                    tileOptions.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Mirror of ResizeTileList for ExtraOptions, with the same counting: after growing or
        /// shrinking, the list holds entries - 1 items whose IDs run from 1 upward.
        /// </summary>
        public void ResizeExtraList(int entries)
        {
            int oldEntries = extraOptions.Count;
            if (entries > extraOptions.Count)
            {
                for (int i = 0; i < entries - oldEntries - 1; i++)
                {
                    extraOptions.Add(new ExtraInfo(i + oldEntries + 1));
                }
            }
            else if (entries < extraOptions.Count)
            {
                for (int i = extraOptions.Count - 1; i >= entries - 1; i--)
                {
                    extraOptions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Tile ID whose stored options were last copied into the checkboxes. It starts at 0, so
        /// the first non-zero Game1.TileID always triggers a copy.
        /// </summary>
        int lastID;
        /// <summary>
        /// Runs in three stages. First it updates the buttons that fit the current mode. Next, if
        /// Game1.TileID changed, it loads the selected entry into the checkboxes. Last, for each
        /// button whose Pressed is set, it writes into the entry at TileID - 1. Because loading
        /// happens before writing, on a frame where the selection changes the handlers see the
        /// newly loaded values rather than the previous tile's.
        /// </summary>
        public void Update()
        {
            // Lava and snow receive input even while the panel is inactive.
            lava.Update(Vector2.Zero);
            snow.Update(Vector2.Zero);

            if (isActive)
            {
                // In property mode only solid, splashable and the layer arrows are common to both
                // sheets. In collision mode only the eight arrows receive input.
                if (!editCollision.check)
                {
                    solid.Update(Vector2.Zero);
                    splashable.Update(Vector2.Zero);
                    layerUp.Update(Vector2.Zero);
                    layerDown.Update(Vector2.Zero);
                }
                else
                {
                    collisionXUp.Update(Vector2.Zero);
                    collisionXDown.Update(Vector2.Zero);
                    collisionWidthUp.Update(Vector2.Zero);
                    collisionWidthDown.Update(Vector2.Zero);
                    collisionYUp.Update(Vector2.Zero);
                    collisionYDown.Update(Vector2.Zero);
                    collisionHeightUp.Update(Vector2.Zero);
                    collisionHeightDown.Update(Vector2.Zero);
                }
                // Updated in both modes, so the user can always switch back out of collision
                // editing.
                editCollision.Update(Vector2.Zero);

                // The remaining properties exist only on the extra sheet and are hidden during
                // collision editing.
                if (Game1.ExtraTilesSelected && !editCollision.check)
                {
                    spike.Update(Vector2.Zero);
                    smash.Update(Vector2.Zero);
                    sticky.Update(Vector2.Zero);
                    jumpBoost.Update(Vector2.Zero);
                    fragile.Update(Vector2.Zero);
                    ricochet.Update(Vector2.Zero);
                    slippery.Update(Vector2.Zero);
                    water.Update(Vector2.Zero);
                    alphaUp.Update(Vector2.Zero);
                    alphaDown.Update(Vector2.Zero);
                    // Each sub-group needs its own parent to be the only one of spike, smash and
                    // sticky that is checked. This matters because the sub-groups occupy the same
                    // screen spots.
                    if (spike.check && !smash.check && !sticky.check)
                    {
                        spikeLeft.Update(Vector2.Zero);
                        spikeRight.Update(Vector2.Zero);
                        spikeDown.Update(Vector2.Zero);
                        spikeUp.Update(Vector2.Zero);
                    }
                    if (smash.check && !spike.check && !sticky.check)
                    {
                        smashHorizontal.Update(Vector2.Zero);
                        smashVertical.Update(Vector2.Zero);
                    }
                    // Jump Thru needs a solid, non-smash tile, while the smash texture loader
                    // replaces it whenever smash is checked.
                    if (solid.check && !smash.check)
                    {
                        jumpThru.Update(Vector2.Zero);
                    }
                    else if (smash.check)
                    {
                        loadSmash.Update(Vector2.Zero);
                    }
                    if (sticky.check && !smash.check && !spike.check)
                    {
                        addOffsetLeft.Update(Vector2.Zero);
                        addOffsetRight.Update(Vector2.Zero);
                    }
                }

                // ID 0 has no entry; index -1 would be out of range. So while no tile is selected,
                // none of the loading or writing below runs.
                if (Game1.TileID != 0)
                {
                    // Copies stored values into the checkboxes only on a selection change, so the
                    // user's clicks are not overwritten on every frame.
                    if (Game1.TileID != lastID)
                    {
                        // The main sheet only stores solid and splashable. The other checkboxes
                        // keep their old state but are neither updated nor drawn in this mode.
                        if (!Game1.ExtraTilesSelected)
                        {
                            solid.check = tileOptions[Game1.TileID - 1].solid;
                            splashable.check = tileOptions[Game1.TileID - 1].splashable;
                        }
                        else
                        {
                            solid.check = extraOptions[Game1.TileID - 1].solid;

                            // Wherever code changes a checkbox, it sets check, index and lastIndex
                            // together, with index 1 for checked and 0 for unchecked.
                            spike.check = extraOptions[Game1.TileID - 1].spike;
                            spike.index = spike.check ? 1 : 0;
                            spike.lastIndex = spike.index;

                            smash.check = extraOptions[Game1.TileID - 1].smash;
                            smash.index = smash.check ? 1 : 0;
                            smash.lastIndex = smash.index;

                            // The entry's spikeDir uses the codes 1 left, 2 down, 3 right and 4
                            // up. Any other value, such as 0, leaves all four direction boxes
                            // unchecked.
                            spikeLeft.check = extraOptions[Game1.TileID - 1].spikeDir == 1;
                            spikeLeft.index = spikeLeft.check ? 1 : 0;
                            spikeLeft.lastIndex = spikeLeft.index;

                            spikeRight.check = extraOptions[Game1.TileID - 1].spikeDir == 3;
                            spikeRight.index = spikeRight.check ? 1 : 0;
                            spikeRight.lastIndex = spikeRight.index;

                            spikeDown.check = extraOptions[Game1.TileID - 1].spikeDir == 2;
                            spikeDown.index = spikeDown.check ? 1 : 0;
                            spikeDown.lastIndex = spikeDown.index;

                            spikeUp.check = extraOptions[Game1.TileID - 1].spikeDir == 4;
                            spikeUp.index = spikeUp.check ? 1 : 0;
                            spikeUp.lastIndex = spikeUp.index;

                            // The entry's index field stores the smash direction: 0 checks
                            // horizontal and 1 checks vertical.
                            smashHorizontal.check = extraOptions[Game1.TileID - 1].index == 0;
                            smashHorizontal.index = smashHorizontal.check ? 1 : 0;
                            smashHorizontal.lastIndex = smashHorizontal.index;

                            smashVertical.check = extraOptions[Game1.TileID - 1].index == 1;
                            smashVertical.index = smashVertical.check ? 1 : 0;
                            smashVertical.lastIndex = smashVertical.index;

                            sticky.check = extraOptions[Game1.TileID - 1].sticky;
                            sticky.index = sticky.check ? 1 : 0;
                            sticky.lastIndex = sticky.index;

                            jumpBoost.check = extraOptions[Game1.TileID - 1].jumpBoost;
                            jumpBoost.index = jumpBoost.check ? 1 : 0;
                            jumpBoost.lastIndex = jumpBoost.index;

                            fragile.check = extraOptions[Game1.TileID - 1].fragile;
                            fragile.index = fragile.check ? 1 : 0;
                            fragile.lastIndex = fragile.index;

                            ricochet.check = extraOptions[Game1.TileID - 1].ricochet;
                            ricochet.index = ricochet.check ? 1 : 0;
                            ricochet.lastIndex = ricochet.index;

                            slippery.check = extraOptions[Game1.TileID - 1].slippery;
                            slippery.index = slippery.check ? 1 : 0;
                            slippery.lastIndex = slippery.index;

                            water.check = extraOptions[Game1.TileID - 1].water;
                            water.index = water.check ? 1 : 0;
                            water.lastIndex = water.index;

                            // Only check is set here, because the index and lastIndex of
                            // splashable and solid are set once after both branches.
                            splashable.check = extraOptions[Game1.TileID - 1].splashable;

                            jumpThru.check = extraOptions[Game1.TileID - 1].jumpThru;
                            jumpThru.index = jumpThru.check ? 1 : 0;
                            jumpThru.lastIndex = jumpThru.index;
                        }

                        // Placed after the branch because solid and splashable exist on both
                        // sheets and need the same index update.
                        splashable.index = splashable.check ? 1 : 0;
                        splashable.lastIndex = splashable.index;

                        solid.index = solid.check ? 1 : 0;
                        solid.lastIndex = solid.index;
                    }

                    // Recorded after the comparison so that the copy above happens once per change
                    // of ID.
                    lastID = Game1.TileID;

                    // Lets the user pick a PNG to use as this extra tile's smash texture. Only
                    // reachable when loadSmash is active, which requires smash to be checked.
                    if (loadSmash.Pressed)
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        // RestoreDirectory puts the process's current directory back after the
                        // dialog closes, so the relative start folder and other relative paths
                        // keep resolving the same way.
                        ofd.InitialDirectory = "Custom" + Path.DirectorySeparatorChar.ToString() + "Tilesets";
                        ofd.Filter = "png files|*.png*";
                        ofd.RestoreDirectory = true;
                        // If the dialog is cancelled, path stays empty and File.Exists returns
                        // false for it, so the whole block is skipped.
                        string path = "";
                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            path = ofd.FileName;
                        }

                        if (File.Exists(path))
                        {
                            // The stream is disposed on both the failure path and the success
                            // path.
                            FileStream fs = new FileStream(path, FileMode.Open);
                            try
                            {
                                // Decodes the file into a texture on the game's graphics device
                                // and stores it straight into the entry. Any decoding exception is
                                // caught below.
                                extraOptions[Game1.TileID - 1].smashTexture = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, fs);
                            }
                            catch
                            {
                                fs.Dispose();
                                // The warning box is centred in the back buffer divided by
                                // Game1.Scale. For example, a 1280x720 buffer at scale 2 with a
                                // 200-pixel message gives a 208x64 box at (216, 148).
                                Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("Failed to load texture!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("Failed to load texture!").X + 8, 64), "Failed to load texture!"));
                                // Leaves Update for this frame, so none of the later press
                                // handlers run.
                                return;
                            }
                            // Textures up to 32x32 are kept. A wider or taller one, such as 48x16,
                            // is disposed and cleared from the entry, the panel closes via
                            // isActive, and a warning is shown.
                            if (extraOptions[Game1.TileID - 1].smashTexture.Width > 32 || extraOptions[Game1.TileID - 1].smashTexture.Height > 32)
                            {
                                extraOptions[Game1.TileID - 1].smashTexture.Dispose();
                                extraOptions[Game1.TileID - 1].smashTexture = null;
                                isActive = false;
                                Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - 
                                    ((int)Game1.Font.MeasureString("Image to big, maximum size is 32x32px!").X + 8) / 2, 
                                    Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, 
                                    (int)Game1.Font.MeasureString("Image to big, maximum size is 32x32px!").X + 8, 
                                    64), 
                                    "Image to big, " +
                                    "maximum size is 32x32px!"));
                            }

                            // Reached after a successful decode, whether or not the size check
                            // rejected the texture.
                            fs.Dispose();
                        }
                    }

                    // Writes solid to whichever sheet is selected. Only the extra sheet has a
                    // jumpThru flag tied to it.
                    if (solid.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].solid = solid.check;
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].solid = solid.check;
                            // Jump Thru is only kept on solid tiles. Unchecking solid clears it
                            // both in the entry and on its checkbox, which stays hidden until
                            // solid is checked again.
                            if (!solid.check)
                            {
                                extraOptions[Game1.TileID - 1].jumpThru = false;
                                jumpThru.check = false;
                                jumpThru.index = jumpThru.check ? 1 : 0;
                                jumpThru.lastIndex = jumpThru.index;
                            }
                        }
                    }
                    if (jumpThru.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].jumpThru = jumpThru.check;
                    }
                    // Spike, sticky and smash are mutually exclusive. Pressing one stores its new
                    // state and clears the other two in both the entry and the UI, even when the
                    // press unchecks it.
                    if (spike.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].spike = spike.check;

                        extraOptions[Game1.TileID - 1].sticky = false;
                        sticky.check = extraOptions[Game1.TileID - 1].sticky;
                        sticky.index = sticky.check ? 1 : 0;
                        sticky.lastIndex = sticky.index;

                        extraOptions[Game1.TileID - 1].smash = false;
                        smash.check = extraOptions[Game1.TileID - 1].smash;
                        smash.index = smash.check ? 1 : 0;
                        smash.lastIndex = smash.index;
                    }
                    // Same rule as spike: a sticky press always clears spike and smash.
                    if (sticky.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].sticky = sticky.check;

                        extraOptions[Game1.TileID - 1].spike = false;
                        spike.check = extraOptions[Game1.TileID - 1].spike;
                        spike.index = spike.check ? 1 : 0;
                        spike.lastIndex = spike.index;

                        extraOptions[Game1.TileID - 1].smash = false;
                        smash.check = extraOptions[Game1.TileID - 1].smash;
                        smash.index = smash.check ? 1 : 0;
                        smash.lastIndex = smash.index;
                    }
                    // Moves the collision rectangle right by one pixel and keeps it inside the
                    // 16-pixel tile. For example, X = 10 with Width = 6 becomes X = 11; since 11 +
                    // 6 = 17 > 16, Width shrinks to 5.
                    if (collisionXUp.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.X = Math.Min(tileOptions[Game1.TileID - 1].collisionRect.X + 1, 15);
                            tileOptions[Game1.TileID - 1].collisionRect.Width = tileOptions[Game1.TileID - 1].collisionRect.Width + tileOptions[Game1.TileID - 1].collisionRect.X > 16 
                                ? 16 - tileOptions[Game1.TileID - 1].collisionRect.X 
                                : tileOptions[Game1.TileID - 1].collisionRect.Width;
                        }
                        else
                        {
                            // On the extra sheet, a loaded smash texture sets the limit instead of
                            // 16. A 32-pixel-wide texture lets X reach 31, while without a texture
                            // X stops at 15.
                            int maxX = 15;
                            if (extraOptions[Game1.TileID - 1].smashTexture != null)
                            {
                                maxX = extraOptions[Game1.TileID - 1].smashTexture.Width - 1;
                            }
                            extraOptions[Game1.TileID - 1].collisionRect.X = Math.Min(extraOptions[Game1.TileID - 1].collisionRect.X + 1, maxX);
                            extraOptions[Game1.TileID - 1].collisionRect.Width = extraOptions[Game1.TileID - 1].collisionRect.Width + extraOptions[Game1.TileID - 1].collisionRect.X > maxX + 1
                                ? maxX + 1 - extraOptions[Game1.TileID - 1].collisionRect.X
                                : extraOptions[Game1.TileID - 1].collisionRect.Width;
                        }
                    }
                    // Width is left unchanged, so moving left can never push the right edge past
                    // the tile. X stops at 0.
                    if (collisionXDown.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.X = Math.Max(tileOptions[Game1.TileID - 1].collisionRect.X - 1, 0);
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].collisionRect.X = Math.Max(extraOptions[Game1.TileID - 1].collisionRect.X - 1, 0);
                        }
                    }
                    // Y grows downward on screen, so the lower arrow adds 1 to Y. Height is then
                    // trimmed exactly as width is trimmed for X.
                    if (collisionYDown.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.Y = Math.Min(tileOptions[Game1.TileID - 1].collisionRect.Y + 1, 15);
                            tileOptions[Game1.TileID - 1].collisionRect.Height = tileOptions[Game1.TileID - 1].collisionRect.Height + tileOptions[Game1.TileID - 1].collisionRect.Y > 16 
                                ? 16 - tileOptions[Game1.TileID - 1].collisionRect.Y 
                                : tileOptions[Game1.TileID - 1].collisionRect.Height;
                        }
                        else
                        {
                            // Uses the smash texture's height as the limit when one is loaded;
                            // otherwise the limit is 16 pixels.
                            int maxY = 15;
                            if (extraOptions[Game1.TileID - 1].smashTexture != null)
                            {
                                maxY = extraOptions[Game1.TileID - 1].smashTexture.Height - 1;
                            }
                            extraOptions[Game1.TileID - 1].collisionRect.Y = Math.Min(extraOptions[Game1.TileID - 1].collisionRect.Y + 1, maxY);
                            extraOptions[Game1.TileID - 1].collisionRect.Height = extraOptions[Game1.TileID - 1].collisionRect.Height + extraOptions[Game1.TileID - 1].collisionRect.Y > maxY + 1
                                ? maxY + 1 - extraOptions[Game1.TileID - 1].collisionRect.Y
                                : extraOptions[Game1.TileID - 1].collisionRect.Height;
                        }
                    }
                    // Moves the rectangle up by one pixel, stopping at 0. Height is unchanged.
                    if (collisionYUp.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.Y = Math.Max(tileOptions[Game1.TileID - 1].collisionRect.Y - 1, 0);
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].collisionRect.Y = Math.Max(extraOptions[Game1.TileID - 1].collisionRect.Y - 1, 0);
                        }
                    }
                    // Widens by one pixel but never past the tile's right edge. For example, X = 4
                    // with Width = 12 stays 12, because 16 - 4 = 12.
                    if (collisionWidthUp.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.Width = Math.Min(tileOptions[Game1.TileID - 1].collisionRect.Width + 1, 16 - tileOptions[Game1.TileID - 1].collisionRect.X);
                        }
                        else
                        {
                            // A loaded smash texture's width replaces the 16-pixel cell width as
                            // the right-edge limit.
                            int tileWidth = 16;
                            if (extraOptions[Game1.TileID - 1].smashTexture != null)
                            {
                                tileWidth = extraOptions[Game1.TileID - 1].smashTexture.Width;
                            }
                            extraOptions[Game1.TileID - 1].collisionRect.Width = Math.Min(extraOptions[Game1.TileID - 1].collisionRect.Width + 1, tileWidth - extraOptions[Game1.TileID - 1].collisionRect.X);
                        }
                    }
                    // Narrows by one pixel, keeping the width at least 1.
                    if (collisionWidthDown.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.Width = Math.Max(tileOptions[Game1.TileID - 1].collisionRect.Width - 1, 1);
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].collisionRect.Width = Math.Max(extraOptions[Game1.TileID - 1].collisionRect.Width - 1, 1);
                        }
                    }
                    // The lower height arrow makes the rectangle taller, up to the tile's bottom
                    // edge at 16 - Y.
                    if (collisionHeightDown.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.Height = Math.Min(tileOptions[Game1.TileID - 1].collisionRect.Height + 1, 16 - tileOptions[Game1.TileID - 1].collisionRect.Y);
                        }
                        else
                        {
                            // The limit becomes the smash texture's height when one is loaded.
                            int tileHeight = 16;
                            if (extraOptions[Game1.TileID - 1].smashTexture != null)
                            {
                                tileHeight = extraOptions[Game1.TileID - 1].smashTexture.Height;
                            }
                            extraOptions[Game1.TileID - 1].collisionRect.Height = Math.Min(extraOptions[Game1.TileID - 1].collisionRect.Height + 1, tileHeight - extraOptions[Game1.TileID - 1].collisionRect.Y);
                        }
                    }
                    // The upper height arrow makes the rectangle shorter, keeping the height at
                    // least 1.
                    if (collisionHeightUp.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                        {
                            tileOptions[Game1.TileID - 1].collisionRect.Height = Math.Max(tileOptions[Game1.TileID - 1].collisionRect.Height - 1, 1);
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].collisionRect.Height = Math.Max(extraOptions[Game1.TileID - 1].collisionRect.Height - 1, 1);
                        }
                    }
                    // Smash direction behaves like a radio pair that always keeps one choice.
                    // Checking vertical stores 1. Unchecking it stores 0 and re-checks horizontal,
                    // so the tile never ends up with neither direction.
                    if (smashVertical.Pressed)
                    {
                        smashHorizontal.check = false;
                        smashHorizontal.index = 0;
                        smashHorizontal.lastIndex = 0;

                        if (smashVertical.check)
                        {
                            extraOptions[Game1.TileID - 1].index = 1;
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].index = 0;
                            smashHorizontal.check = extraOptions[Game1.TileID - 1].index == 0;
                            smashHorizontal.index = smashHorizontal.check ? 1 : 0;
                            smashHorizontal.lastIndex = smashHorizontal.index;
                        }
                    }
                    // Mirror of the vertical handler: unchecking horizontal falls back to
                    // vertical, with index 1.
                    if (smashHorizontal.Pressed)
                    {
                        smashVertical.check = false;
                        smashVertical.index = 0;
                        smashVertical.lastIndex = 0;

                        if (smashHorizontal.check)
                        {
                            extraOptions[Game1.TileID - 1].index = 0;
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].index = 1;
                            smashVertical.check = extraOptions[Game1.TileID - 1].index == 1;
                            smashVertical.index = smashVertical.check ? 1 : 0;
                            smashVertical.lastIndex = smashVertical.index;
                        }
                    }
                    // The spike directions are exclusive too: pressing one clears the other three
                    // checkboxes. Unlike smash, unchecking stores 0, which leaves the spike with
                    // no direction.
                    if (spikeLeft.Pressed)
                    {
                        spikeRight.check = false;
                        spikeRight.index = 0;
                        spikeRight.lastIndex = 0;

                        spikeDown.check = false;
                        spikeDown.index = 0;
                        spikeDown.lastIndex = 0;

                        spikeUp.check = false;
                        spikeUp.index = 0;
                        spikeUp.lastIndex = 0;

                        if (spikeLeft.check)
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 1;
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 0;
                        }
                    }
                    // Same rule with code 4 for up.
                    if (spikeUp.Pressed)
                    {
                        spikeRight.check = false;
                        spikeRight.index = 0;
                        spikeRight.lastIndex = 0;

                        spikeDown.check = false;
                        spikeDown.index = 0;
                        spikeDown.lastIndex = 0;

                        spikeLeft.check = false;
                        spikeLeft.index = 0;
                        spikeLeft.lastIndex = 0;

                        if (spikeUp.check)
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 4;
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 0;
                        }
                    }
                    // Same rule with code 3 for right.
                    if (spikeRight.Pressed)
                    {
                        spikeLeft.check = false;
                        spikeLeft.index = 0;
                        spikeLeft.lastIndex = 0;

                        spikeDown.check = false;
                        spikeDown.index = 0;
                        spikeDown.lastIndex = 0;

                        spikeUp.check = false;
                        spikeUp.index = 0;
                        spikeUp.lastIndex = 0;

                        if (spikeRight.check)
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 3;
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 0;
                        }
                    }
                    // Same rule with code 2 for down.
                    if (spikeDown.Pressed)
                    {
                        spikeRight.check = false;
                        spikeRight.index = 0;
                        spikeRight.lastIndex = 0;

                        spikeLeft.check = false;
                        spikeLeft.index = 0;
                        spikeLeft.lastIndex = 0;

                        spikeUp.check = false;
                        spikeUp.index = 0;
                        spikeUp.lastIndex = 0;

                        if (spikeDown.check)
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 2;
                        }
                        else
                        {
                            extraOptions[Game1.TileID - 1].spikeDir = 0;
                        }
                    }
                    // Steps offsetX down by one within -8 to 8. For example, -8 stays -8. The
                    // checkbox is then reset, so every click counts as a single step.
                    if (addOffsetLeft.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].offsetX = Math.Max(extraOptions[Game1.TileID - 1].offsetX - 1, -8);
                        addOffsetLeft.check = false;
                        addOffsetLeft.index = 0;
                        addOffsetLeft.lastIndex = 0;
                    }
                    // Steps offsetX up by one, stopping at 8, and resets the checkbox the same
                    // way.
                    if (addOffsetRight.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].offsetX = Math.Min(extraOptions[Game1.TileID - 1].offsetX + 1, 8);
                        addOffsetRight.check = false;
                        addOffsetRight.index = 0;
                        addOffsetRight.lastIndex = 0;
                    }
                    // These flags have no interactions with other flags; each press just copies
                    // the checkbox state into the entry.
                    if (jumpBoost.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].jumpBoost = jumpBoost.check;
                    }
                    if (fragile.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].fragile = fragile.check;
                    }
                    if (ricochet.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].ricochet = ricochet.check;
                    }
                    if (slippery.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].slippery = slippery.check;
                    }
                    if (water.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].water = water.check;
                    }
                    // Smash stores its state and, like spike and sticky, clears the other two.
                    if (smash.Pressed)
                    {
                        extraOptions[Game1.TileID - 1].smash = smash.check;
                        if (!smash.check)
                        {
                            // Without a smash texture the limits are 16 pixels again. So a
                            // rectangle that reaches beyond 16 in either axis is reset to the full
                            // cell. For example, X = 10 with Width = 20 reaches 30 and is reset to
                            // (0, 0, 16, 16).
                            if (extraOptions[Game1.TileID - 1].collisionRect.Width + extraOptions[Game1.TileID - 1].collisionRect.X > 16 || extraOptions[Game1.TileID - 1].collisionRect.Height + extraOptions[Game1.TileID - 1].collisionRect.Y > 16)
                            {
                                extraOptions[Game1.TileID - 1].collisionRect = new Rectangle(0, 0, 16, 16);
                            }
                        }

                        extraOptions[Game1.TileID - 1].sticky = false;
                        sticky.check = extraOptions[Game1.TileID - 1].sticky;
                        sticky.index = sticky.check ? 1 : 0;
                        sticky.lastIndex = sticky.index;

                        extraOptions[Game1.TileID - 1].spike = false;
                        spike.check = extraOptions[Game1.TileID - 1].spike;
                        spike.index = spike.check ? 1 : 0;
                        spike.lastIndex = spike.index;
                    }
                    // Splashable exists on both sheets and is written to whichever one is
                    // selected.
                    if (splashable.Pressed)
                    {
                        if (!Game1.ExtraTilesSelected)
                            tileOptions[Game1.TileID - 1].splashable = splashable.check;
                        else
                            extraOptions[Game1.TileID - 1].splashable = splashable.check;
                    }
                    // Layer moves in 0.05 steps. Raising it stops at 1, so 0.98 becomes 1.
                    if (layerUp.Pressed)
                    {
                        if (Game1.ExtraTilesSelected)
                        {
                            extraOptions[Game1.TileID - 1].layer = Math.Min(extraOptions[Game1.TileID - 1].layer + 0.05f, 1f);
                        }
                        else
                        {
                            tileOptions[Game1.TileID - 1].layer = Math.Min(tileOptions[Game1.TileID - 1].layer + 0.05f, 1f);
                        }
                    }
                    // Lowering the layer stops at 0.1, not 0, so 0.12 becomes 0.1. Float steps can
                    // drift slightly, and Draw shows the value with two decimals.
                    if (layerDown.Pressed)
                    {
                        if (Game1.ExtraTilesSelected)
                        {
                            extraOptions[Game1.TileID - 1].layer = Math.Max(extraOptions[Game1.TileID - 1].layer - 0.05f, 0.1f);
                        }
                        else
                        {
                            tileOptions[Game1.TileID - 1].layer = Math.Max(tileOptions[Game1.TileID - 1].layer - 0.05f, 0.1f);
                        }
                    }
                    // Alpha exists only on the extra sheet. It moves in 0.025 steps within 0 to 1,
                    // so 40 presses span the whole range.
                    if (alphaUp.Pressed && Game1.ExtraTilesSelected)
                    {
                        extraOptions[Game1.TileID - 1].alpha = Math.Min(extraOptions[Game1.TileID - 1].alpha + 0.025f, 1f);
                    }
                    if (alphaDown.Pressed && Game1.ExtraTilesSelected)
                    {
                        extraOptions[Game1.TileID - 1].alpha = Math.Max(extraOptions[Game1.TileID - 1].alpha - 0.025f, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Draws lava and snow in every case. When the panel is active, it draws a dark backdrop, a
        /// preview of the selected tile, its ID, and the controls for the current mode. The
        /// visibility rules mirror Update, so what is drawn is what receives input.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            snow.Draw(spriteBatch);
            lava.Draw(spriteBatch);
            if (isActive)
            {
                // Half-transparent black over the panel rectangle, drawn at layer depth 0.9 so the
                // preview and text can use higher depths.
                spriteBatch.Draw(Game1.Rectangle, collisionRect, null, Color.Black * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 0.9f);
                // A loaded smash texture is previewed only while smash is checked. In every other
                // case the biome sheet cell is shown.
                if (Game1.TileID != 0 && Game1.ExtraTilesSelected && extraOptions[Game1.TileID - 1].smashTexture != null && smash.check)
                {
                    var tex = extraOptions[Game1.TileID - 1].smashTexture;
                    // The origin at half the texture size centres it on the preview point at scale
                    // 1.
                    spriteBatch.Draw(tex, 
                        new Vector2(collisionRect.X + collisionRect.Width / 2, collisionRect.Y + collisionRect.Height / 4), 
                        null, 
                        Color.White, 
                        0, 
                        new Vector2(tex.Width / 2f, tex.Height / 2f), 
                        1, 
                        SpriteEffects.None, 
                        0.99f);
                }
                else
                {
                    // Takes the 16x16 cell numbered TileID from the biome sheet (with "Extra"
                    // appended for the extra sheet). Columns = width / 16, row = TileID / columns,
                    // and column = TileID - row * columns. With a 256-pixel-wide sheet, ID 18
                    // gives row 1, column 2, so the source is (32, 16). The cell is drawn at scale
                    // 2 around origin (8, 8), making it 32 pixels wide and centred on the point.
                    spriteBatch.Draw(SpriteManager.GetSprite(Game1.CurrentBiome.ToString() + (Game1.ExtraTilesSelected ? "Extra" : "")).Texture,
                    new Vector2(collisionRect.X + collisionRect.Width / 2, collisionRect.Y + collisionRect.Height / 4),
                    new Rectangle(16 * (Game1.TileID - (int)Math.Floor((float)(Game1.TileID / (SpriteManager.GetSprite(Game1.CurrentBiome.ToString() + (Game1.ExtraTilesSelected ? "Extra" : "")).Texture.Width / 16))) * (SpriteManager.GetSprite(Game1.CurrentBiome.ToString() + (Game1.ExtraTilesSelected ? "Extra" : "")).Texture.Width / 16)),
                    (int)Math.Floor((float)(Game1.TileID / (SpriteManager.GetSprite(Game1.CurrentBiome.ToString() + (Game1.ExtraTilesSelected ? "Extra" : "")).Texture.Width / 16))) * 16,
                    16, 16),
                    Color.White,
                    0,
                    new Vector2(8, 8),
                    2,
                    SpriteEffects.None,
                    0.99f);
                }
                // The tile ID is written 24 pixels above the preview centre and centred using half
                // its measured size.
                spriteBatch.DrawString(Game1.Font, Game1.TileID.ToString(), new Vector2(collisionRect.X + collisionRect.Width / 2, collisionRect.Y + collisionRect.Height / 4 - 24), Color.White, 0, Game1.Font.MeasureString(Game1.TileID.ToString()) / 2, 1, SpriteEffects.None, 1);

                // With no tile selected, only the backdrop, preview and ID are shown.
                if (Game1.TileID != 0)
                {
                    if (!editCollision.check)
                    {
                        solid.Draw(spriteBatch);
                        splashable.Draw(spriteBatch);
                        layerUp.Draw(spriteBatch);
                        layerDown.Draw(spriteBatch);
                        // Shows the selected sheet's layer value with two decimals, between the
                        // layer arrows.
                        spriteBatch.DrawString(Game1.Font, 
                            "Layer: " + string.Format("{0:0.00}", Game1.ExtraTilesSelected ? extraOptions[Game1.TileID - 1].layer : tileOptions[Game1.TileID - 1].layer),
                            new Vector2(collisionRect.X + 4, collisionRect.Y + 16),
                            Color.White,
                            0,
                            Vector2.Zero,
                            1,
                            SpriteEffects.None,
                            1); 
                    }
                    else
                    {
                        // The collision arrows replace the property controls while editing
                        // collision.
                        collisionXUp.Draw(spriteBatch);
                        collisionXDown.Draw(spriteBatch);
                        collisionWidthUp.Draw(spriteBatch);
                        collisionWidthDown.Draw(spriteBatch);
                        collisionYUp.Draw(spriteBatch);
                        collisionYDown.Draw(spriteBatch);
                        collisionHeightUp.Draw(spriteBatch);
                        collisionHeightDown.Draw(spriteBatch);
                    }
                    editCollision.Draw(spriteBatch);

                    // The extra sheet adds its own properties and a collision overlay whose scale
                    // depends on the smash texture.
                    if (Game1.ExtraTilesSelected)
                    {
                        if (!editCollision.check)
                        {
                            spike.Draw(spriteBatch);
                            sticky.Draw(spriteBatch);
                            jumpBoost.Draw(spriteBatch);
                            fragile.Draw(spriteBatch);
                            ricochet.Draw(spriteBatch);
                            slippery.Draw(spriteBatch);
                            water.Draw(spriteBatch);
                            alphaUp.Draw(spriteBatch);
                            alphaDown.Draw(spriteBatch);
                            smash.Draw(spriteBatch);
                            // Each sub-group is drawn whenever its parent checkbox is checked. The
                            // handlers in Update clear the other two parents whenever one of them
                            // is pressed.
                            if (spike.check)
                            {
                                spikeLeft.Draw(spriteBatch);
                                spikeRight.Draw(spriteBatch);
                                spikeDown.Draw(spriteBatch);
                                spikeUp.Draw(spriteBatch);
                            }
                            // The direction choice appears only for smash tiles.
                            if (smash.check)
                            {
                                smashHorizontal.Draw(spriteBatch);
                                smashVertical.Draw(spriteBatch);
                            }
                            // Uses the same either-or rule as Update, so Jump Thru and the texture
                            // loader never overlap.
                            if (solid.check && !smash.check)
                            {
                                jumpThru.Draw(spriteBatch);
                            }
                            else if (smash.check)
                            {
                                loadSmash.Draw(spriteBatch);
                            }
                            // The offset controls and the current offsetX value, centred 28 pixels
                            // below the preview, appear only for sticky tiles.
                            if (sticky.check)
                            {
                                addOffsetLeft.Draw(spriteBatch);
                                addOffsetRight.Draw(spriteBatch);
                                spriteBatch.DrawString(Game1.Font,
                                    "Offset X: " + extraOptions[Game1.TileID - 1].offsetX.ToString(),
                                    new Vector2(collisionRect.X + collisionRect.Width / 2, collisionRect.Y + collisionRect.Height / 4 + 28),
                                    Color.White,
                                    0,
                                    Game1.Font.MeasureString("Offset X: " + extraOptions[Game1.TileID - 1].offsetX.ToString()) / 2,
                                    1,
                                    SpriteEffects.None,
                                    1);
                            }
                            // Alpha is shown with three decimals to match its 0.025 step.
                            spriteBatch.DrawString(Game1.Font,
                                "Alpha: " + string.Format("{0:0.000}", extraOptions[Game1.TileID - 1].alpha),
                                new Vector2(collisionRect.X + 4, collisionRect.Y + 60),
                                Color.White,
                                0,
                                Vector2.Zero,
                                1,
                                SpriteEffects.None,
                                1);
                        }
                        else
                        {
                            // Collision overlay scaled to match the preview: 1 when a smash
                            // texture is loaded, 2 for a sheet cell. The -16 offset puts its
                            // origin at the top-left corner of the 32-pixel preview centred on the
                            // preview point. For example, a sheet tile with X = 4 and Width = 8 is
                            // shaded from 8 pixels into the preview, 16 pixels wide.
                            spriteBatch.Draw(Game1.Rectangle,
                                new Rectangle(
                                    extraOptions[Game1.TileID - 1].collisionRect.X * (extraOptions[Game1.TileID - 1].smashTexture != null ? 1 : 2) + collisionRect.X + collisionRect.Width / 2 - 16,
                                    extraOptions[Game1.TileID - 1].collisionRect.Y * (extraOptions[Game1.TileID - 1].smashTexture != null ? 1 : 2) + collisionRect.Y + collisionRect.Height / 4 - 16,
                                    extraOptions[Game1.TileID - 1].collisionRect.Width * (extraOptions[Game1.TileID - 1].smashTexture != null ? 1 : 2),
                                    extraOptions[Game1.TileID - 1].collisionRect.Height * (extraOptions[Game1.TileID - 1].smashTexture != null ? 1 : 2)),
                                null,
                                Color.Black * 0.5f,
                                0,
                                Vector2.Zero,
                                SpriteEffects.None,
                                1);
                        }
                    }
                    else
                    {
                        // Main-sheet tiles have no smash texture, so their overlay is always drawn
                        // at scale 2 to match the sheet-cell preview.
                        if (editCollision.check)
                        {
                            spriteBatch.Draw(Game1.Rectangle,
                                new Rectangle(
                                    tileOptions[Game1.TileID - 1].collisionRect.X * 2 + collisionRect.X + collisionRect.Width / 2 - 16,
                                    tileOptions[Game1.TileID - 1].collisionRect.Y * 2 + collisionRect.Y + collisionRect.Height / 4 - 16,
                                    tileOptions[Game1.TileID - 1].collisionRect.Width * 2,
                                    tileOptions[Game1.TileID - 1].collisionRect.Height * 2),
                                null,
                                Color.Black * 0.5f,
                                0,
                                Vector2.Zero,
                                SpriteEffects.None,
                                1);
                        }
                    }
                }
            }
        }
    }
}
