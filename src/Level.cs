/*
 * Holds the tile grid for the running game and advances it once per frame. Update first clears
 * connected groups of four or more same-coloured tiles, then marks which tiles must fall, moves
 * falling tiles down a slot when they reach the next row, and on a frame-count timer drops a
 * random colour into a free top-row slot. Tiles live in one row-major array whose texture
 * reference is a colour index, or -1 for an empty slot. After each Update, Game1 reads the count
 * of tiles removed, scores them and calls PresentScore to start a rising score popup. Render draws
 * the backgrounds, every tile with a neighbour code, the countdown bar, the popup and a fade
 * overlay. Initialise must run after content is available and before Update or Render.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TileMatch
{
    class Level
    {
        //Member variables.
        int             m_width;

        /// <summary>
        /// Grid size in tiles, copied from GlobalData at construction; index i sits in column i %
        /// m_width and row i / m_width.
        /// </summary>
        int             m_height;

        /// <summary>
        /// One Tile per slot in row-major order with row 0 at the top; a texture reference of -1
        /// marks an empty slot.
        /// </summary>
        Tile[]          m_tiles;

        /// <summary>
        /// Frames since the last tile was dropped in; reset to 0 on each drop and by
        /// InitialiseRandomTiles.
        /// </summary>
        int             m_updateCounter;

        /// <summary>
        /// Drop interval in frames: 120 at the start of a game, lowered by 10 on each SpeedUp call
        /// down to a floor of 10.
        /// </summary>
        int             m_updateFrames;

        /// <summary>
        /// While this is 1, Update lowers GlobalData.s_fadeAlpha and Render draws the fade overlay;
        /// only the constructor sets it.
        /// </summary>
        int             m_fade;
        
        //Textures.
        Texture2D       m_gameBackground;

        Texture2D       m_backgroundOne;

        /// <summary>
        /// Indices of tiles cleared during the latest Update, kept until the next Update so Game1
        /// can score them and PresentScore can place the popup.
        /// </summary>
        List<int>       m_removeReferences;

        Texture2D       m_timerTexture;

        Texture2D       m_timerBackground;

        SpriteFont      m_gameFont;

        /// <summary>
        /// Score popup images: index 0 for a removal of 4 tiles, up to index 8 for 12, and index 9
        /// for more than 12.
        /// </summary>
        Texture2D[]     m_scoreTextures;

        /// <summary>
        /// Screen position of the score popup, taken from the first removed tile and moved up one
        /// pixel per frame.
        /// </summary>
        int             m_scoreX;

        int             m_scoreY;

        /// <summary>
        /// Frames the popup has been shown so far, compared with m_scoreDuration.
        /// </summary>
        int             m_scoreCounter;

        /// <summary>
        /// -1 while no popup shows; otherwise the index into m_scoreTextures.
        /// </summary>
        int             m_scoreReference;

        /// <summary>
        /// Popup lifetime in frames.
        /// </summary>
        int             m_scoreDuration;
        
        //Constructor.
        public Level()
        {
            m_fade = 1;

            m_width = GlobalData.s_width;

            m_height = GlobalData.s_height;

            m_tiles = new Tile[m_width * m_height];

            // Right-aligns the grid in the 600-pixel-wide back buffer Game1 requests, leaving 2
            // pixels at the edge; for example, 8 columns of 40-pixel sprites give 600 - 320 - 2 =
            // 278. The result is stored in GlobalData, where it is shared.
            GlobalData.HORIZONTAL_OFFSET = 600 - (m_width * GlobalData.SPRITE_SIZE) - 2;

            GlobalData.TOTAL_TILES = m_width * m_height;

            int x = GlobalData.HORIZONTAL_OFFSET;
            // Bottom-aligns the grid in the 400-pixel-high back buffer. x and y then step across
            // each row and wrap to the next row after m_width tiles, matching the row-major
            // indexing.
            int y = 400 - (m_height * GlobalData.SPRITE_SIZE);
            int counter = 0;

            for (int i = 0; i < m_tiles.Length; i++)
            {
                // -1 makes every slot start empty.
                m_tiles[i] = new Tile(x, y, -1);

                x += GlobalData.SPRITE_SIZE;

                counter++;

                if (counter >= m_width)
                {
                    counter = 0;

                    x = GlobalData.HORIZONTAL_OFFSET;
                    y += GlobalData.SPRITE_SIZE;
                }
            }

            m_removeReferences = new List<int>();

            m_updateFrames = 120;

            m_scoreTextures = new Texture2D[10];

            m_scoreX = -1;

            m_scoreY = -1;

            m_scoreCounter = 0;

            m_scoreReference = -1;

            m_scoreDuration = 60;
        }

        //Methods.
        public void Initialise()
        {
            // Loads through GlobalData.s_content, so it must run after Game1's constructor has set
            // that; Game1 calls it from LoadContent. Tile.Initialise comes first, and
            // InitialiseRandomTiles fills the starting rows last.
            Tile.Initialise();

            m_gameBackground = GlobalData.s_content.Load<Texture2D>("Menu_Items/game_background");

            m_backgroundOne = GlobalData.s_content.Load<Texture2D>("Menu_Items/game_bg_1");

            m_timerTexture = GlobalData.s_content.Load<Texture2D>("Menu_Items/timer");

            m_timerBackground = GlobalData.s_content.Load<Texture2D>("Menu_Items/score");

            m_gameFont = GlobalData.s_content.Load<SpriteFont>("gamefont");

            // The order matters: PresentScore turns a removal count into an index into this array
            // by subtracting 4.
            m_scoreTextures[0] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_4");

            m_scoreTextures[1] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_5");

            m_scoreTextures[2] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_6");

            m_scoreTextures[3] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_7");

            m_scoreTextures[4] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_8");

            m_scoreTextures[5] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_9");

            m_scoreTextures[6] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_10");

            m_scoreTextures[7] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_11");

            m_scoreTextures[8] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_12");

            m_scoreTextures[9] = GlobalData.s_content.Load<Texture2D>("Tiles/Score_12plus");

            InitialiseRandomTiles();
        }

        //INITIALISE RANDOM TILES.
        public void InitialiseRandomTiles()
        {
            int totalTiles = m_width * m_height;

            for (int i = 0; i < totalTiles; i++)
            {
                m_tiles[i].Reinitialise();
            }

            // First slot of the third row from the bottom; the loop below gives every slot in the
            // bottom three rows a random colour. For example, with 6 columns and 10 rows it fills
            // indices 42 to 59. Random colours can form a connected group of four or more, which
            // the next Update clears and Game1 then scores.
            int index = m_width * (m_height - 3);

            Random rnd = new Random();

            for (int i = 0; i < m_width * 3; i++)
            {
                m_tiles[index].SetTextureReference(rnd.Next(0, GlobalData.NUM_COLOURS));
                
                index++;
            }

            // A new game starts with the first interval and a full countdown.
            m_updateFrames = 120;

            m_updateCounter = 0;
        }

        //UPDATE.
        public bool Update()
        {
            bool deleted = false;

            // Removal runs before gravity, so cleared slots already count as empty when
            // positioning decides which tiles fall. Its list is what GetNumTilesRemoved reports to
            // Game1 after this call.
            CheckTilesForRemoval();

            //GRAVITY SETTINGS. FOR -BLOCK-.
            deleted = CheckTilesForPositioning();

            // UpdateTiles acts on the falling flags that were just set.
            UpdateTiles();

            m_updateCounter++;

            // Uses >=, not equality, so a counter that SpeedUp has left above the new, shorter
            // interval still spawns a tile and starts again.
            if (m_updateCounter >= m_updateFrames)
            {
                // Drops a random colour into a random free slot of the top row; the loop keeps
                // drawing columns until it finds an empty top slot. The tile is marked falling, so
                // the IsGameOver call that Game1 makes after this Update does not count it as
                // settled.
                Random rnd = new Random();

                int colourReference = rnd.Next(0, GlobalData.NUM_COLOURS);

                int position = rnd.Next(0, GlobalData.s_width);

                while (!IsPositionFree(position))
                {
                    position = rnd.Next(0, GlobalData.s_width);
                }

                m_tiles[position].SetTextureReference(colourReference);

                m_tiles[position].SetFalling(true);

                m_updateCounter = 0;
            }

            // Fades the overlay out by s_fadeSpeed per frame until alpha is no longer above 0.
            if (m_fade == 1)
            {
                if (GlobalData.s_fadeAlpha > 0.0f)
                {
                    GlobalData.s_fadeAlpha -= GlobalData.s_fadeSpeed;
                }
            }

            // The score popup rises one pixel per frame and hides once m_scoreCounter reaches
            // m_scoreDuration, 60 frames after PresentScore.
            if (m_scoreReference != -1)
            {
                m_scoreY -= 1;

                m_scoreCounter++;

                if (m_scoreCounter == m_scoreDuration)
                {
                    m_scoreCounter = 0;
                    m_scoreReference = -1;
                }
            }

            // True when CheckTilesForPositioning marked any tile as falling this frame; it does
            // not report whether tiles were removed.
            return deleted;
        }

        //RENDER.
        public void Render()
        {
            // The draw order sets the layering: both backgrounds, then the tiles, the timer and
            // the popup, with the fade overlay last so it covers everything.
            GlobalData.s_spriteBatch.Draw(m_backgroundOne, Vector2.Zero, Color.White);
            
            GlobalData.s_spriteBatch.Draw(m_gameBackground, Vector2.Zero, Color.White);

            for (int i = 0; i < m_tiles.Length; i++)
            {
                //Check what texture to render.
                int count = CalculateSurroundingTiles(i);

                // Empty slots get a neighbour code too, since -1 matches -1.
                m_tiles[i].Render(count);
            }

            OutputTimer();

            OutputScoring();

            OutputBackgroundFade();
        }

        //OUTPUT TIMER.
        private void OutputTimer()
        {
            GlobalData.s_spriteBatch.DrawString(m_gameFont, "Timer", new Vector2(120, 174), Color.White);

            GlobalData.s_spriteBatch.Draw(m_timerBackground, new Vector2(40, 190), Color.White);

            // Fraction of the interval still to run, scaled to a bar up to 200 pixels wide and 25
            // high, cut from the left of the timer texture. For example, with a 120-frame interval
            // and the counter at 30, percent is 0.75 and the bar is 150 pixels.
            float percent = (m_updateFrames - m_updateCounter) / (float)m_updateFrames;

            GlobalData.s_spriteBatch.Draw(m_timerTexture, new Vector2(40, 190), new Rectangle(0, 0, (int)(percent*200), 25), Color.White);
        }

        //OUTPUT SCORING.
        private void OutputScoring()
        {
            if (m_scoreReference != -1)
            {
                // Alpha starts at 0.85 and drops by 1/60 per frame; at frame 30 it is 0.85 - 0.5 =
                // 0.35.
                float alpha = 0.85f - (m_scoreCounter / (float)m_scoreDuration);

                GlobalData.s_spriteBatch.Draw(m_scoreTextures[m_scoreReference], new Vector2(m_scoreX, m_scoreY), new Color(1.0f, 1.0f, 1.0f, alpha));
            }
        }

        //OUTPUT BACKGROUND FADE.
        private void OutputBackgroundFade()
        {
            if (m_fade == 1)
            {
                GlobalData.s_spriteBatch.Draw(GlobalData.s_fadeOutTexture, Vector2.Zero, new Color(1.0f, 1.0f, 1.0f, GlobalData.s_fadeAlpha));
            }
        }

        //CALCULATE SURROUNDING TILES.
        private int CalculateSurroundingTiles(int _tile)
        {
            // Returns a code from 0 to 15 naming which of the four neighbours hold the same
            // texture reference as this tile, one distinct code per combination: none 0, right 1,
            // up 2, left 3, down 4, right+down+up 5, right+left+up 6, left+up+down 7,
            // right+down+left 8, right+down 9, right+up 10, left+up 11, left+down 12, right+left
            // 13, up+down 14, all four 15. Neighbours off the grid count as different.
            int returnRef = 0;

            int screenArea = m_height * m_width;

            // First index of the bottom row; only tiles before it have a neighbour underneath.
            int endPoint = screenArea - m_width;

            // The column test stops a tile on the right edge from matching the first tile of the
            // next row.
            if ((_tile % m_width != m_width - 1) && (_tile + 1 < screenArea) && (m_tiles[_tile + 1].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
            {
                returnRef = 1;

                if ((_tile < endPoint) && (m_tiles[_tile + m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                {
                    returnRef = 9;

                    if ((_tile % m_width != 0) && (m_tiles[_tile - 1].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                    {
                        returnRef = 8;

                        // Uses >= m_width, so every tile below the top row, index m_width too,
                        // compares with the tile above it.
                        if ((_tile >= m_width) && (m_tiles[_tile - m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 15;
                        }
                    }
                    else
                    {
                        if ((_tile >= m_width) && (m_tiles[_tile - m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 5;
                        }
                    }
                }
                else
                {
                    if ((_tile % m_width != 0) && (m_tiles[_tile - 1].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                    {
                        returnRef = 13;

                        if ((_tile >= m_width) && (m_tiles[_tile - m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 6;
                        }
                    }
                    else
                    {
                        if ((_tile >= m_width) && (m_tiles[_tile - m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 10;
                        }
                    }
                }
            }
            else
            {
                if ((_tile % m_width != 0) && (m_tiles[_tile - 1].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                {
                    returnRef = 3;

                    if ((_tile >= m_width) && (m_tiles[_tile - m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                    {
                        returnRef = 11;

                        if ((_tile < endPoint) && (m_tiles[_tile + m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 7;
                        }
                    }
                    else
                    {
                        if ((_tile < endPoint) && (m_tiles[_tile + m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 12;
                        }
                    }
                }
                else
                {
                    if ((_tile >= m_width) && (m_tiles[_tile - m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                    {
                        returnRef = 2;

                        if ((_tile < endPoint) && (m_tiles[_tile + m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 14;
                        }
                    }
                    else
                    {
                        if ((_tile < endPoint) && (m_tiles[_tile + m_width].GetTextureReference() == m_tiles[_tile].GetTextureReference()))
                        {
                            returnRef = 4;
                        }
                        else
                        {
                            returnRef = 0;
                        }
                    }
                }
            }

            return returnRef;
        }

        //SWITCH TILES.
        public void SwitchTiles(int _tileOne, int _tileTwo)
        {
            // Swaps the two tiles' texture references without touching their positions or falling
            // flags; a colour moved over an empty slot is later dropped by
            // CheckTilesForPositioning.
            int switchOneCopy = m_tiles[_tileOne].GetTextureReference();

            int switchTwoCopy = m_tiles[_tileTwo].GetTextureReference();

            if (switchTwoCopy != -1)
            {
                m_tiles[_tileOne].SetTextureReference(switchTwoCopy);

                m_tiles[_tileTwo].SetTextureReference(switchOneCopy);
            }
            else
            {
                // A move into an empty slot is refused only when that slot sits directly above
                // _tileOne, so a tile cannot be pushed up into empty space. Sideways or downward
                // moves into empty slots go ahead.
                if (_tileOne != _tileTwo + m_width)
                {
                    m_tiles[_tileOne].SetTextureReference(switchTwoCopy);

                    m_tiles[_tileTwo].SetTextureReference(switchOneCopy);
                }
            }
        }

        //IS GAME OVER.
        public bool IsGameOver()
        {
            // The game ends once any top-row slot holds a colour that is neither falling nor being
            // removed, which means a tile has come to rest in the top row.
            for (int i = 0; i < GlobalData.s_width; i++)
            {
                if ((m_tiles[i].GetTextureReference() != -1) && (!m_tiles[i].IsFalling()) && (!m_tiles[i].IsBeingRemoved()))
                {
                    return true;
                }
            }

            return false;
        }

        //IS POSITION FREE.
        public bool IsPositionFree(int _position)
        {
            if (m_tiles[_position].GetTextureReference() == -1)
            {
                return true;
            }

            return false;
        }
        
        //GET NUM TILES REMOVED.
        public int GetNumTilesRemoved()
        {
            return m_removeReferences.Count;
        }

        //CHECK TILES FOR REMOVAL.
        private void CheckTilesForRemoval()
        {
            // Cleared every frame, so the list only ever holds this frame's removals.
            m_removeReferences.Clear();

            List<int> adjacentTileRefs = new List<int>();

            //For every element in the array.
            for (int i = 0; i < m_tiles.Length; i++)
            {
                int currentReference = m_tiles[i].GetTextureReference();

                if ((!m_tiles[i].IsFalling()) && (!m_tiles[i].IsBeingRemoved()))
                {
                    //Checks adjacent tiles for matches and adds tiles to the refereneces list.
                    adjacentTileRefs.Clear();

                    // Fills adjacentTileRefs with the connected same-colour group around i. The
                    // starting tile is added back by its first matching neighbour, so four
                    // connected tiles yield a count of 4 and a lone tile yields 0.
                    TileHasAdjacentMatch(i, adjacentTileRefs);

                    // Only groups of four or more are removed, so GetNumTilesRemoved is either 0
                    // or at least 4. Several groups found in one frame add up to one total.
                    if (adjacentTileRefs.Count >= 4)
                    {
                        for (int j = 0; j < adjacentTileRefs.Count; j++)
                        {
                            m_removeReferences.Add(adjacentTileRefs[j]);
                        }
                    }
                }
            }

            //Iterate through the removal list and set tiles as removed.
            for (int i = 0; i < m_removeReferences.Count; i++)
            {
                // Clearing happens after the scan, so every group is found against the board as it
                // stood. Later start tiles of a group already listed add nothing, because the
                // m_removeReferences check skips its members.
                m_tiles[m_removeReferences[i]].SetTextureReference(-1);
            }
        }

        //TILE ADJACENT MATCH.
        private bool TileHasAdjacentMatch(int _tile, List<int> _adjacentTileRefs)
        {
            // Depth-first flood fill over the right, left, up and down neighbours that share this
            // tile's texture reference. It adds each newly reached index to _adjacentTileRefs and
            // recurses from it. Indices already in that list or in m_removeReferences are skipped,
            // which ends the recursion. The return value only says whether this call added a
            // neighbour; callers use the list.
            bool tileHasAnother;

            // Empty slots never start or join a group.
            if (m_tiles[_tile].GetTextureReference() == -1)
            {
                return false;
            }
            else
            {
                tileHasAnother = false;

                // A right neighbour exists only when the tile is not in the last column.
                if ((_tile % m_width != m_width - 1) && (_tile < (m_width*m_height) - 1))
                {
                    if (m_tiles[_tile].GetTextureReference() == m_tiles[_tile + 1].GetTextureReference())
                    {
                        if (!_adjacentTileRefs.Contains(_tile + 1) && !m_removeReferences.Contains(_tile + 1))
                        {
                            _adjacentTileRefs.Add(_tile + 1);

                            TileHasAdjacentMatch(_tile + 1, _adjacentTileRefs);

                            tileHasAnother = true;
                        }
                    }
                }

                if ((_tile % m_width != 0) && (_tile > 0))
                {
                    if (m_tiles[_tile].GetTextureReference() == m_tiles[_tile - 1].GetTextureReference())
                    {
                        if (!_adjacentTileRefs.Contains(_tile - 1) && !m_removeReferences.Contains(_tile - 1))
                        {
                            _adjacentTileRefs.Add(_tile - 1);

                            TileHasAdjacentMatch(_tile - 1, _adjacentTileRefs);

                            tileHasAnother = true;
                        }
                    }
                }

                if (_tile >= m_width)
                {
                    if (m_tiles[_tile].GetTextureReference() == m_tiles[_tile - m_width].GetTextureReference())
                    {
                        if (!_adjacentTileRefs.Contains(_tile - m_width) && !m_removeReferences.Contains(_tile - m_width))
                        {
                            _adjacentTileRefs.Add(_tile - m_width);

                            TileHasAdjacentMatch(_tile - m_width, _adjacentTileRefs);

                            tileHasAnother = true;
                        }
                    }
                }

                if (_tile < (m_width * m_height) - m_width)
                {
                    if (m_tiles[_tile].GetTextureReference() == m_tiles[_tile + m_width].GetTextureReference())
                    {
                        if (!_adjacentTileRefs.Contains(_tile + m_width) && !m_removeReferences.Contains(_tile + m_width))
                        {
                            _adjacentTileRefs.Add(_tile + m_width);

                            TileHasAdjacentMatch(_tile + m_width, _adjacentTileRefs);

                            tileHasAnother = true;
                        }
                    }
                }
 
                return tileHasAnother;
            }
        }

        //CHECK TILES FOR POSITIONING.
        private bool CheckTilesForPositioning()
        {
            bool falling = false;

            // Skips the bottom row, whose tiles have nothing below them and keep their falling
            // flag.
            for (int i = 0; i < m_tiles.Length - m_width; i++)
            {
                //Tile is not -1.
                if (m_tiles[i].GetTextureReference() != -1)
                {
                    // newY is the resting Y of the slot below. A tile falls when that slot is
                    // empty or its tile is still between rows, so a stack falls together.
                    int newY = ((i / m_width) + 1) * GlobalData.SPRITE_SIZE + GlobalData.VERTICAL_OFFSET;
                    
                    if ((m_tiles[i + m_width].GetTextureReference() == -1) || (m_tiles[i + m_width].GetY() != newY))
                    {
                        m_tiles[i].SetFalling(true);

                        falling = true;
                    }
                    else
                    {
                        m_tiles[i].SetFalling(false);
                    }
                }
            }

            return falling;
        }

        //UPDATE FALLING TILES.
        private void UpdateTiles()
        {
            //For every element in m_tiles.
            for (int i = 0; i < m_tiles.Length; i++)
            {
                m_tiles[i].Update();

                int tileRow = i / m_width;

                // Resting Y of the slot one row down.
                int maximumY = ((tileRow + 1) * GlobalData.SPRITE_SIZE) + GlobalData.VERTICAL_OFFSET;

                if (m_tiles[i].IsFalling())
                {
                    // When a falling tile reaches that Y, its colour moves into the slot below,
                    // and this slot is emptied and put back at its own row's Y. The match is
                    // exact, so the move happens only on the frame when Y equals maximumY. The
                    // next CheckTilesForPositioning sets the moved tile's falling state again.
                    if (m_tiles[i].GetY() == maximumY)
                    {
                        m_tiles[i + m_width].SetTextureReference(m_tiles[i].GetTextureReference());

                        m_tiles[i].SetTextureReference(-1);

                        m_tiles[i].SetFalling(false);

                        m_tiles[i].SetY((tileRow * GlobalData.SPRITE_SIZE) + GlobalData.VERTICAL_OFFSET);

                        m_tiles[i + m_width].SetY(maximumY);
                    }
                }
            }
        }

        //SPEED UP.
        public void SpeedUp()
        {
            // For example, 120 becomes 110, then 100 and so on, and the floor of 10 is reached
            // after 11 calls.
            m_updateFrames -= 10;

            if (m_updateFrames < 10)
            {
                m_updateFrames = 10;
            }
        }

        //PRESENT SCORE.
        public void PresentScore()
        {
            // Must only be called when tiles were removed this frame, since it reads
            // m_removeReferences[0]. The count is capped at 13 and reduced by 4 to index
            // m_scoreTextures: 7 removed gives index 3 for Score_7, and any count over 12 gives
            // index 9 for Score_12plus.
            m_scoreReference = m_removeReferences.Count;

            if (m_scoreReference > 12)
            {
                m_scoreReference = 13;
            }

            m_scoreReference -= 4;

            // The popup starts at the first removed tile's position.
            m_scoreX = m_tiles[m_removeReferences[0]].GetX();

            m_scoreY = m_tiles[m_removeReferences[0]].GetY();

            m_scoreCounter = 0;
        }

        //ADD NEXT TILE.
        public void AddNextTile()
        {
            // Performs the same drop as the timer step in Update for public callers; resetting
            // m_updateCounter restarts the countdown that OutputTimer shows.
            Random rnd = new Random();

            int colourReference = rnd.Next(0, GlobalData.NUM_COLOURS);

            int position = rnd.Next(0, GlobalData.s_width);

            while (!IsPositionFree(position))
            {
                position = rnd.Next(0, GlobalData.s_width);
            }

            m_tiles[position].SetTextureReference(colourReference);

            m_tiles[position].SetFalling(true);

            m_updateCounter = 0;
        }
    }
}
