/*
 * Drives the real game one update at a time and checks its private state through reflection. Every
 * test starts from OpenGame, and many then reach the main game through EnterGame before they set
 * keys, step updates and assert on mode, cursor, tiles, score, level and drop timing. The held
 * keys are static keyboard state, so they stay in effect for every update until the next Hold
 * call. SetBoard rewrites the Level's own tile array in place and restarts the drop counter, so
 * the update counts in the tests are measured from that call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TileMatch.Tests
{
    /// <summary>
    /// Plays the real Game1 under Xvfb, one game update per RunOneFrame. The keys that
    /// Keyboard.GetState reports are set through MonoGame's internal Keyboard.SetKeys, and a known
    /// board is set through the Level's tiles.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Reaches non-public instance fields only, so a public or static field name is not found,
        /// GetField returns null and the following GetValue or SetValue call throws.
        /// </summary>
        const BindingFlags MEMBERS = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Get<T>(object _owner, string _name)
        {
            // The cast unboxes value types, so T must be the field's exact type; asking for long
            // from an int field throws InvalidCastException.
            return (T)_owner.GetType().GetField(_name, MEMBERS).GetValue(_owner);
        }

        static void Set(object _owner, string _name, object _value)
        {
            // The value must be assignable to the field's type, or SetValue throws
            // ArgumentException; the tests pass plain ints to int fields.
            _owner.GetType().GetField(_name, MEMBERS).SetValue(_owner, _value);
        }

        static void Hold(params Keys[] _keys)
        {
            // The list replaces the whole set of pressed keys, so Hold() with no arguments
            // releases everything, and a key is not added to those already held.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(_keys) });
        }

        static void Step(Game1 _game, int _frames)
        {
            // A count of zero or less runs no update.
            for (int i = 0; i < _frames; i++)
            {
                _game.RunOneFrame();
            }
        }

        // Holds the keys for one update, then releases them until the repeat delay has run out.
        static void Press(Game1 _game, params Keys[] _keys)
        {
            Hold(_keys);
            Step(_game, 1);
            Hold();
            // The release is needed so the next Press is seen as a new press rather than a held
            // key; each Press costs seven updates in all.
            Step(_game, 6);
        }

        static GlobalData.GameMode Mode(Game1 _game)
        {
            return Get<GlobalData.GameMode>(_game, "m_gameMode");
        }

        // Steps until the game reaches the mode, at most _maxFrames updates; returns the updates taken.
        static int StepUntil(Game1 _game, GlobalData.GameMode _mode, int _maxFrames)
        {
            int frames = 0;

            // If the game is already in the mode, no update runs and 0 is returned.
            while (Mode(_game) != _mode && frames < _maxFrames)
            {
                _game.RunOneFrame();
                frames++;
            }

            // Fails the test when _maxFrames updates pass without reaching the mode, instead of
            // looping forever.
            Assert.Equal(_mode, Mode(_game));
            return frames;
        }

        // The first frame runs Initialize and LoadContent, which load every asset.
        static Game1 OpenGame()
        {
            Game1 game = new Game1();
            // With a variable time step each RunOneFrame runs exactly one Update, however much
            // real time has passed; a fixed step could run zero or several updates in one frame
            // and make the counts in the tests unreliable.
            game.IsFixedTimeStep = false;
            game.RunOneFrame();
            return game;
        }

        // Enter counts on the title once it has been seen released.
        static void EnterGame(Game1 _game)
        {
            Hold();
            Step(_game, 1);
            Hold(Keys.Enter);
            StepUntil(_game, GlobalData.GameMode.GM_MAIN_GAME, 30);
            // Releasing Enter keeps it from still being held in the new game.
            Hold();
        }

        static Game1 StartGame()
        {
            Game1 game = OpenGame();
            EnterGame(game);
            return game;
        }

        // Empties the board and fills its bottom rows from the strings, top row first: a digit is a
        // colour, a dot an empty cell. The drop countdown starts again.
        static Tile[] SetBoard(Level _level, params string[] _rows)
        {
            Tile[] tiles = Get<Tile[]>(_level, "m_tiles");
            // The strings cover the bottom rows, so with two strings on a ten-wide board of 120
            // cells, first is 100 and the strings map to cells 100 to 119. Each string must be
            // exactly s_width characters long.
            int first = tiles.Length - _rows.Length * GlobalData.s_width;

            for (int i = 0; i < tiles.Length; i++)
            {
                // Cell 107 with first at 100 reads string 0, character 7; cells before first are
                // treated as '.'.
                char cell = i >= first ? _rows[(i - first) / GlobalData.s_width][(i - first) % GlobalData.s_width] : '.';

                // Every cell is emptied first, so nothing from the previous board is left above
                // the rows given.
                tiles[i].Reinitialise();

                if (cell != '.')
                {
                    // Turns the digit into its colour number: '3' becomes 3.
                    tiles[i].SetTextureReference(cell - '0');
                }
            }

            Set(_level, "m_updateCounter", 0);
            return tiles;
        }

        static int FirstFilled(Tile[] _tiles)
        {
            // A texture reference of -1 marks an empty cell; the result is -1 when the whole board
            // is empty.
            return Array.FindIndex(_tiles, _tile => _tile.GetTextureReference() != -1);
        }

        // The board that a game starts with: the bottom three rows random colours, the rest empty.
        static void AssertNewBoard(Level _level)
        {
            Tile[] tiles = Get<Tile[]>(_level, "m_tiles");

            for (int i = 0; i < tiles.Length; i++)
            {
                bool filled = i >= tiles.Length - 3 * GlobalData.s_width;
                // The range makes filled cells hold a colour from 0 to NUM_COLOURS - 1 and forces
                // every other cell to be exactly -1.
                Assert.InRange(tiles[i].GetTextureReference(), filled ? 0 : -1, filled ? GlobalData.NUM_COLOURS - 1 : -1);
            }
        }

        // The cell index and the drawn position of the cursor agree.
        static void AssertCursor(Player _player, int _index)
        {
            Assert.Equal(_index, Get<int>(_player, "m_positionRef"));
            // The position follows from the index: cell 106 on a ten-wide board is column 6, row
            // 10.
            Assert.Equal(GlobalData.HORIZONTAL_OFFSET + _index % GlobalData.s_width * GlobalData.SPRITE_SIZE, Get<int>(_player, "m_x"));
            Assert.Equal(GlobalData.VERTICAL_OFFSET + _index / GlobalData.s_width * GlobalData.SPRITE_SIZE, Get<int>(_player, "m_y"));
        }

        [Fact]
        public void StartOpensTheWindowOnTheTitleScreenWithEveryAssetLoaded()
        {
            // The using block disposes the game, releasing its window and graphics device, before
            // the next test opens another.
            using (Game1 game = OpenGame())
            {
                Assert.Equal(GlobalData.GameMode.GM_MAIN_MENU, Mode(game));
                Assert.Equal(600, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(400, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            }
        }

        [Fact]
        public void EnterFadesFromTheTitleIntoANewGame()
        {
            using (Game1 game = OpenGame())
            {
                Hold(Keys.Enter);
                // The fade from the title takes 20 to 22 updates, measured from the first update
                // with Enter held.
                Assert.InRange(StepUntil(game, GlobalData.GameMode.GM_MAIN_GAME, 30), 20, 22);

                Player player = Get<Player>(game, "m_player");
                Level level = Get<Level>(game, "m_level");
                AssertNewBoard(level);
                Assert.Equal(0, player.GetScore());
                Assert.Equal(1, player.GetLevel());
                Assert.Equal(0, Get<int>(level, "m_updateCounter"));
                // A new game drops a tile every 120 updates, counted from 0.
                Assert.Equal(120, Get<int>(level, "m_updateFrames"));
            }
        }

        [Fact]
        public void ArrowKeysStepTheCursorRepeatEverySixUpdatesAndStopAtTheEdges()
        {
            using (Game1 game = StartGame())
            {
                Player player = Get<Player>(game, "m_player");

                // The cursor starts on 105; Right moves it on the first update held and then once
                // every six updates.
                Hold(Keys.Right);
                Step(game, 6);
                AssertCursor(player, 106);
                Step(game, 1);
                AssertCursor(player, 107);
                // From 107, thirty more updates would allow five more steps, but the row ends at
                // 109, so the cursor stops there.
                Step(game, 30);
                AssertCursor(player, 109);

                Hold(Keys.Down);
                Step(game, 30);
                // Down from 109 stops at 119, the bottom-right cell.
                AssertCursor(player, 119);

                Hold(Keys.Left, Keys.Up);
                // 120 updates is long enough to reach the top-left corner from 119 and then stay
                // there.
                Step(game, 120);
                AssertCursor(player, 0);
            }
        }

        [Fact]
        public void ASelectsSwapsWithTheCellBesideAndDCancels()
        {
            using (Game1 game = StartGame())
            {
                Player player = Get<Player>(game, "m_player");
                // Cells 100 to 109 hold 1,2,3,4,5,0,.,2,3,4 and cells 110 to 119 hold
                // 0,1,2,3,4,5,0,1,2,3.
                Tile[] tiles = SetBoard(Get<Level>(game, "m_level"),
                    "123450.234",
                    "0123450123");

                // The cursor starts on cell 105; moving right with it selected stops beside it.
                Press(game, Keys.A);
                // Cell 105 holds colour 0, and its index is kept as the selection.
                Assert.Equal(105, Get<int>(player, "m_triggerRef"));
                Press(game, Keys.Right);
                Press(game, Keys.Right);
                AssertCursor(player, 106);

                // Into an empty cell beside: the tile moves and its old cell fades out.
                Press(game, Keys.A);
                // Cell 106 was empty, so it takes colour 0 from 105 rather than trading colours
                // with it.
                Assert.Equal(0, tiles[106].GetTextureReference());
                Assert.True(tiles[105].IsBeingRemoved());
                Assert.Equal(-1, Get<int>(player, "m_triggerRef"));

                Press(game, Keys.A);
                Press(game, Keys.Right);
                Press(game, Keys.A);
                // Both cells are filled, so they exchange colours: 106 had 0 and 107 had 2.
                Assert.Equal(2, tiles[106].GetTextureReference());
                Assert.Equal(0, tiles[107].GetTextureReference());

                Press(game, Keys.A);
                Press(game, Keys.D);
                Assert.Equal(-1, Get<int>(player, "m_triggerRef"));

                // A tile is not pushed up into the empty cell above it.
                Press(game, Keys.A);
                Press(game, Keys.Up);
                AssertCursor(player, 97);
                Press(game, Keys.A);
                Assert.Equal(-1, tiles[97].GetTextureReference());
                // Both cells keep their contents: 97 stays empty and 107 keeps colour 0.
                Assert.Equal(0, tiles[107].GetTextureReference());

                // A selected cell that empties drops the selection.
                Press(game, Keys.Down);
                Press(game, Keys.A);
                Assert.Equal(107, Get<int>(player, "m_triggerRef"));
                // Emptying the tile directly, outside the game's own moves, checks that the player
                // notices on the very next update.
                tiles[107].Reinitialise();
                Step(game, 1);
                Assert.Equal(-1, Get<int>(player, "m_triggerRef"));
            }
        }

        [Fact]
        public void SpaceDropsATileIntoAFreeTopRowColumnAndRestartsTheTimer()
        {
            using (Game1 game = StartGame())
            {
                Level level = Get<Level>(game, "m_level");
                Tile[] tiles = SetBoard(level, "0123450123");
                Step(game, 30);

                // Falling tiles fill every top-row cell but the last; falling, they don't end the game.
                for (int i = 0; i < GlobalData.s_width - 1; i++)
                {
                    // Colours alternate 0 and 1, so no two neighbouring top-row tiles share a
                    // colour.
                    tiles[i].SetTextureReference(i % 2);
                }

                Hold(Keys.Space);
                Step(game, 1);
                Assert.NotEqual(-1, tiles[9].GetTextureReference());
                Assert.True(tiles[9].IsFalling());
                // A drop resets the drop counter, just as a timed drop does.
                Assert.Equal(0, Get<int>(level, "m_updateCounter"));
                Assert.Equal(GlobalData.GameMode.GM_MAIN_GAME, Mode(game));

                // A held Space drops no second tile.
                Step(game, 10);
                // The counter went up once for each of the ten updates, so the held Space was not
                // taken as another press.
                Assert.Equal(10, Get<int>(level, "m_updateCounter"));
            }
        }

        [Fact]
        public void ATileDropsEachIntervalAndFallsUntilItRests()
        {
            using (Game1 game = StartGame())
            {
                Player player = Get<Player>(game, "m_player");
                Level level = Get<Level>(game, "m_level");
                Tile[] tiles = SetBoard(level, "0123450123");

                Step(game, 120);
                // After 120 updates the timed drop has placed one tile somewhere in the top row.
                int dropped = FirstFilled(tiles);
                Assert.InRange(dropped, 0, GlobalData.s_width - 1);
                Step(game, 1);
                // One update later the new tile has moved down 4 pixels from the top row.
                Assert.Equal(GlobalData.VERTICAL_OFFSET + 4, tiles[dropped].GetY());

                Step(game, 100);
                // The bottom row is full, so the tile comes to rest ten rows down, in the row just
                // above it.
                Tile rested = tiles[dropped + 10 * GlobalData.s_width];
                Assert.NotEqual(-1, rested.GetTextureReference());
                Assert.False(rested.IsFalling());
                Assert.Equal(GlobalData.VERTICAL_OFFSET + 10 * GlobalData.SPRITE_SIZE, rested.GetY());

                // Five removed raise the level after this update's count has passed the new interval.
                SetBoard(level, "0000012345");
                // At 114 the counter is still below the old interval of 120, so only the level-up
                // can make this update pass the interval.
                Set(level, "m_updateCounter", 114);
                Step(game, 1);
                Assert.Equal(2, player.GetLevel());
                Assert.Equal(110, Get<int>(level, "m_updateFrames"));
                Step(game, 1);
                // The counter passed 110 on the previous update, so this update drops a tile and
                // resets it to 0.
                Assert.Equal(0, Get<int>(level, "m_updateCounter"));
                Assert.InRange(FirstFilled(tiles), 0, GlobalData.s_width - 1);

                for (int i = 0; i < 20; i++)
                {
                    level.SpeedUp();
                }
                Assert.Equal(10, Get<int>(level, "m_updateFrames"));
            }
        }

        [Fact]
        public void AGroupOfFourFadesScoresAndLetsTheTileAboveFall()
        {
            using (Game1 game = StartGame())
            {
                Player player = Get<Player>(game, "m_player");
                Level level = Get<Level>(game, "m_level");
                // Cells 110 to 113 form the group of four zeros; 108 and 109 are zeros too, but
                // nothing joins them to it.
                Tile[] tiles = SetBoard(level,
                    "3.......00",
                    "0000111232");

                // Cells 109 and 110 follow each other in the array but not on the board.
                Step(game, 1);
                Assert.Equal(400, player.GetScore());
                Assert.Equal(1, player.GetLevel());
                Assert.True(tiles[110].IsBeingRemoved() && tiles[113].IsBeingRemoved());
                Assert.False(tiles[114].IsBeingRemoved() || tiles[109].IsBeingRemoved());
                Assert.Equal(0, Get<int>(level, "m_scoreReference"));
                // The score popup is placed between the group's first and last tile, on the
                // group's row.
                Assert.InRange(Get<int>(level, "m_scoreX"), tiles[110].GetX(), tiles[113].GetX());
                Assert.Equal(tiles[110].GetY(), Get<int>(level, "m_scoreY"));

                Step(game, 40);
                // The 3 from cell 100 has fallen into the cleared cell 110 below it.
                Assert.Equal(3, tiles[110].GetTextureReference());
                Assert.Equal(-1, tiles[100].GetTextureReference());
                Assert.Equal(-1, tiles[113].GetTextureReference());
                // In 40 updates the popup has risen 40 pixels.
                Assert.Equal(tiles[110].GetY() - 40, Get<int>(level, "m_scoreY"));

                // Ten or more: 3500 and 100 for each tile past nine; the popup caps at 12plus.
                SetBoard(level,
                    "0000......",
                    "0000000000");
                Step(game, 1);
                // Fourteen connected zeros score 3500 + 5 × 100 = 4000 on top of the earlier 400.
                Assert.Equal(400 + 4000, player.GetScore());
                // A group of four uses popup 0 and fourteen use popup 9, the highest, which any
                // group of twelve or more shares.
                Assert.Equal(9, Get<int>(level, "m_scoreReference"));
            }
        }

        [Fact]
        public void ASettledTopRowTileEndsTheGameAndTheNextGameStartsFresh()
        {
            using (Game1 game = StartGame())
            {
                Player player = Get<Player>(game, "m_player");
                Level level = Get<Level>(game, "m_level");

                // Column 0 is full to the top row, and five removed raise the level.
                string[] rows = new string[GlobalData.s_height];
                for (int i = 0; i < rows.Length; i++)
                {
                    // int plus string concatenates, so the rows give column 0 the colours 0 and 1
                    // in turn, and no two cells next to each other in that column match.
                    rows[i] = (i % 2) + ".........";
                }
                // The five 2s in the bottom row are removed in the same update that finds column 0
                // full.
                rows[rows.Length - 1] = "1222223434";

                SetBoard(level, rows);
                Step(game, 1);
                Assert.Equal(GlobalData.GameMode.GM_GAME_OVER, Mode(game));
                // Five tiles score 550.
                Assert.Equal(550, player.GetScore());
                Assert.Equal(2, player.GetLevel());

                // Without any key pressed, the game-over screen lasts 180 to 250 updates before it
                // returns to the title.
                Assert.InRange(StepUntil(game, GlobalData.GameMode.GM_MAIN_MENU, 250), 180, 250);
                EnterGame(game);
                AssertNewBoard(level);
                Assert.Equal(0, player.GetScore());
                Assert.Equal(1, player.GetLevel());
                // The count of removed tiles, which the level depends on, starts again at zero.
                Assert.Equal(0, Get<int>(player, "m_totalBlocksRemoved"));
                Assert.Equal(120, Get<int>(level, "m_updateFrames"));
                Assert.Equal(0, Get<int>(level, "m_updateCounter"));

                // Enter leaves the game-over screen without waiting.
                SetBoard(level, rows);
                Step(game, 1);
                Hold(Keys.Enter);
                Assert.InRange(StepUntil(game, GlobalData.GameMode.GM_MAIN_MENU, 30), 1, 30);
            }
        }

        [Fact]
        public void EachTileTakesTheShapeOfItsSameColourNeighbours()
        {
            using (Game1 game = OpenGame())
            {
                Level level = Get<Level>(game, "m_level");
                Tile[] tiles = SetBoard(level,
                    "0.........",
                    "0.........",
                    "..........",
                    "..........",
                    ".....1....",
                    "....111...",
                    ".....1....",
                    "..........",
                    "..........",
                    "..........",
                    "..........",
                    "..........");
                // Level's private shape method is called directly, by reflection, with a cell
                // index.
                MethodInfo shape = typeof(Level).GetMethod("CalculateSurroundingTiles", MEMBERS);

                // 15 draws white_middle, 4 white_down and 2 white_up.
                Assert.Equal(15, shape.Invoke(level, new object[] { 55 }));
                Assert.Equal(4, shape.Invoke(level, new object[] { 0 }));
                Assert.Equal(2, shape.Invoke(level, new object[] { GlobalData.s_width }));

                // The board drawn as the game draws it: each tile in its colour's own channels.
                RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 600, 400);
                game.GraphicsDevice.SetRenderTarget(target);
                GlobalData.s_spriteBatch.Begin();
                level.Render();
                GlobalData.s_spriteBatch.End();
                // The back buffer is bound again before the pixels are read back from the target.
                game.GraphicsDevice.SetRenderTarget(null);
                Color[] pixels = new Color[600 * 400];
                target.GetData(pixels);
                // Pixels are stored row by row, 600 to a row, so the sample is 16 pixels right of
                // and below the top-left corner of tile 55, which has colour 1.
                Assert.Equal(Color.Green, pixels[(tiles[55].GetY() + 16) * 600 + tiles[55].GetX() + 16]);
            }
        }
    }
}
