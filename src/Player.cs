/*
 * Moves a cursor over the tile grid, lets the player pick a tile and swap it with a neighbour, and
 * keeps the score and level. The cursor is held twice: as a cell index m_positionRef (column + row
 * * s_width) and as the pixel position m_x, m_y used for drawing, and each move updates both
 * together. Update reads the keyboard and calls into Level to test cells, swap tiles and add a
 * tile. AddBlocksRemoved feeds the removal count that raises the level and calls Level.SpeedUp.
 * Initialise must run after GlobalData.s_content is set and before Render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TileMatch
{
    class Player
    {
        private Texture2D m_texture;
        private Texture2D m_selectedTexture;

        /// <summary>
        /// Pixel position of the cursor: column * SPRITE_SIZE + HORIZONTAL_OFFSET across, and row *
        /// SPRITE_SIZE + VERTICAL_OFFSET down.
        /// </summary>
        private int m_x;
        private int m_y;

        /// <summary>
        /// Calls left before input is read again. Each accepted action sets it to m_updateDelay, so
        /// a held arrow key moves the cursor once every six Update calls.
        /// </summary>
        private int m_updateCounter;
        private int m_updateDelay;

        private int m_positionRef;
        /// <summary>
        /// Cell index of the selected tile, or -1 for no selection. m_triggerX and m_triggerY hold
        /// the cursor's pixel position at the moment of selection and are drawn only while it is
        /// set.
        /// </summary>
        private int m_triggerRef;

        private int m_triggerX;
        private int m_triggerY;

        private SpriteFont m_gameFont;
        private int m_score;
        private int m_level;

        private Texture2D m_scoreTexture;

        /// <summary>
        /// Shared press latch for A and Space: it is set when either key acts and cleared only when
        /// both are up, so each press triggers one action.
        /// </summary>
        private bool m_actionDown;
        /// <summary>
        /// Running total of removed blocks across the game; its multiples of 5 decide the level.
        /// </summary>
        private int m_totalBlocksRemoved;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Player()
        {
            m_updateCounter = 0;
            m_updateDelay = 6;

            // Starts at column 5, row 10, which is the same cell as m_positionRef below.
            m_x = 5 * GlobalData.SPRITE_SIZE + GlobalData.HORIZONTAL_OFFSET;
            m_y = 10 * GlobalData.SPRITE_SIZE + GlobalData.VERTICAL_OFFSET;

            m_positionRef = 105; // i.e. 5 + (10 * 10) = 105

            m_triggerRef = -1;

            m_triggerX = -1;
            m_triggerY = -1;

            m_score = 0;
            m_level = 1;

            m_actionDown = false;
        }

        /// <summary>
        /// Initialise the player.
        /// </summary>
        public void Initialise()
        {
            m_texture = GlobalData.s_content.Load<Texture2D>("Tiles/CursorBig");
            m_selectedTexture = GlobalData.s_content.Load<Texture2D>("Tiles/CursorBigSelected");
            m_scoreTexture = GlobalData.s_content.Load<Texture2D>("Menu_Items/score");
            m_gameFont = GlobalData.s_content.Load<SpriteFont>("gamefont");
        }

        /// <summary>
        /// Update any user input
        /// </summary>
        public void Update( Level _level )
        {
            /*Check if a tile has been removed and deselect the selected tile*/
            if ( m_triggerRef != -1 )
            {
                // A selection ends as soon as Level reports its cell as free, so a swap is not
                // started from a cell that has emptied.
                if ( _level.IsPositionFree( m_triggerRef ) )
                {
                    m_triggerRef = -1;
                }
            }

            if ( m_updateCounter > 0 )
            {
                m_updateCounter--;
            }

            // Everything below, including the release checks for A and Space, runs only once the
            // delay has run out.
            if ( m_updateCounter == 0 )
            {
                /*Keyboard actions*/
                if ( Keyboard.GetState().IsKeyDown( Keys.Left ) )
                {
                    // Blocks moving left past column 0.
                    if ( m_positionRef % GlobalData.s_width > 0 )
                    {// Check that it's ok to move the cursor to this position

                        if ( m_triggerRef == -1 )
                        {// If no tile is currently selected

                            m_positionRef--;
                            m_x -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef + GlobalData.s_width )
                        {
                            // With a selection, the cursor may only sit on the selected cell or
                            // one of its four orthogonal neighbours. Each branch moves it to the
                            // cell on the chosen side of the selection, and any position not
                            // matched, such as already being left of it, ignores the key. Here the
                            // selection is directly below, so the cursor steps diagonally
                            // down-left: from 104 with the selection at 114, it goes to 113.
                            m_positionRef = m_triggerRef - 1;

                            m_x -= GlobalData.SPRITE_SIZE;
                            m_y += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef )
                        {
                            m_positionRef = m_triggerRef - 1;

                            m_x -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef - 1 )
                        {
                            // The selection is just to the left, so the cursor lands on it rather
                            // than passing it.
                            m_positionRef = m_triggerRef;

                            m_x -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef - GlobalData.s_width )
                        {
                            m_positionRef = m_triggerRef - 1;

                            m_x -= GlobalData.SPRITE_SIZE;
                            m_y -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                    }
                }
                // The pad's left stick pushed right moves the cursor as the Right key does.
                if ( Keyboard.GetState().IsKeyDown( Keys.Right ) || GamePad.GetState( PlayerIndex.One ).ThumbSticks.Left.X > 0 )
                {
                    // Column 9 is the right edge, matching the left-edge test above.
                    if ( m_positionRef % GlobalData.s_width < 9 )
                    {// Check that it's ok to move the cursor to this position

                        if ( m_triggerRef == -1 )
                        {// If no tile is currently selected

                            m_positionRef++;
                            m_x += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef + GlobalData.s_width )
                        {
                            // Mirror of the Left branches: each case places the cursor on the cell
                            // right of the selection, or onto the selection when it lies just to
                            // the right.
                            m_positionRef = m_triggerRef + 1;

                            m_x += GlobalData.SPRITE_SIZE;
                            m_y += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef )
                        {
                            m_positionRef = m_triggerRef + 1;

                            m_x += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef + 1 )
                        {
                            m_positionRef = m_triggerRef;

                            m_x += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef - GlobalData.s_width )
                        {
                            m_positionRef = m_triggerRef + 1;

                            m_x += GlobalData.SPRITE_SIZE;
                            m_y -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                    }
                }
                if ( Keyboard.GetState().IsKeyDown( Keys.Up ) )
                {
                    // Only rows below the top row can move up. With a selection, each case moves
                    // the cursor to the cell above the selection, or onto it when it lies directly
                    // above.
                    if ( m_positionRef >= GlobalData.s_width )
                    {// Check that it's ok to move the cursor to this position

                        if ( m_triggerRef == -1 )
                        {// If no tile is currently selected

                            m_positionRef -= GlobalData.s_width;
                            m_y -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef - 1 )
                        {
                            // Selection just to the left: from 55 with the selection at 54, the
                            // cursor goes to 44, one up and one left.
                            m_positionRef = m_triggerRef - GlobalData.s_width;

                            m_x -= GlobalData.SPRITE_SIZE;
                            m_y -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef )
                        {
                            m_positionRef = m_triggerRef - GlobalData.s_width;

                            m_y -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef + 1 )
                        {
                            m_positionRef = m_triggerRef - GlobalData.s_width;

                            m_x += GlobalData.SPRITE_SIZE;
                            m_y -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef - GlobalData.s_width )
                        {
                            m_positionRef = m_triggerRef;

                            m_y -= GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                    }
                }
                if ( Keyboard.GetState().IsKeyDown( Keys.Down ) )
                {
                    // Moves only when the cursor is above the last row as counted by
                    // GlobalData.TOTAL_TILES. The cases mirror Up, using the row below the
                    // selection.
                    if ( m_positionRef < GlobalData.TOTAL_TILES - GlobalData.s_width )
                    {// Check that it's ok to move the cursor to this position

                        if ( m_triggerRef == -1 )
                        {// If no tile is currently selected

                            m_positionRef += GlobalData.s_width;
                            m_y += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef - 1 )
                        {
                            m_positionRef = m_triggerRef + GlobalData.s_width;

                            m_x -= GlobalData.SPRITE_SIZE;
                            m_y += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef )
                        {
                            m_positionRef = m_triggerRef + GlobalData.s_width;

                            m_y += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef + 1 )
                        {
                            m_positionRef = m_triggerRef + GlobalData.s_width;

                            m_x += GlobalData.SPRITE_SIZE;
                            m_y += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                        else if ( m_triggerRef == m_positionRef + GlobalData.s_width )
                        {
                            m_positionRef = m_triggerRef;

                            m_y += GlobalData.SPRITE_SIZE;

                            m_updateCounter = m_updateDelay;
                        }
                    }
                }
                if ( Keyboard.GetState().IsKeyDown( Keys.A ) )
                {
                    if ( !m_actionDown )
                    {
                        if ( m_triggerRef == -1 )
                        {
                            // A free cell cannot be selected, so a press on an empty cell does
                            // nothing.
                            if ( !_level.IsPositionFree( m_positionRef ) )
                            {
                                m_triggerRef = m_positionRef;

                                // The highlight is drawn at this stored position, which stays put
                                // while the cursor moves around the selection.
                                m_triggerX = m_x;
                                m_triggerY = m_y;

                                m_updateCounter = m_updateDelay;
                            }
                        }
                        else
                        {
                            // Pressing A on the selected cell itself keeps the selection. On any
                            // other cell, which movement limits to a neighbour, the tiles are
                            // swapped through Level.SwitchTiles.
                            if ( m_positionRef != m_triggerRef )
                            {
                                /*Switch the trigger tile with the current position tile*/
                                _level.SwitchTiles( m_triggerRef, m_positionRef );

                                m_triggerRef = -1;

                                m_updateCounter = m_updateDelay;
                            }
                        }
                    }

                    // Set even when the press did nothing, so one long hold of A cannot select and
                    // then swap.
                    m_actionDown = true;
                }

                if ( Keyboard.GetState().IsKeyUp( Keys.A ) && Keyboard.GetState().IsKeyUp(Keys.Space))
                {
                    m_actionDown = false;
                }

                // D drops the selection without swapping.
                if ( Keyboard.GetState().IsKeyDown( Keys.D ) )
                {
                    m_triggerRef = -1;
                }

                // Space asks Level to add the next tile once per press. Unlike the other actions,
                // it does not set the input delay.
                if ( !m_actionDown && Keyboard.GetState().IsKeyDown(Keys.Space))
                {
                    _level.AddNextTile();

                    m_actionDown = true;
                }

                /*Gamepad actions*/
                if ( GamePad.GetState( PlayerIndex.One ).IsButtonDown( Buttons.A ) )
                {
                }
            }
        }

        /// <summary>
        /// Render the player's cursor.
        /// </summary>
        public void Render()
        {
            GlobalData.s_spriteBatch.Draw( m_texture, new Vector2( m_x, m_y ), Color.White );

            // The cursor is drawn first, so the selected highlight appears on top of it when both
            // share a cell.
            if ( m_triggerRef != -1 )
            {
                GlobalData.s_spriteBatch.Draw( m_selectedTexture, new Vector2( m_triggerX, m_triggerY ), Color.White );
            }

            OutputScore();
            OutputLevel();
        }

        private void OutputScore()
        {
            // Each panel is a backing texture with a caption above it and the value drawn inside,
            // at fixed screen coordinates.
            GlobalData.s_spriteBatch.Draw( m_scoreTexture, new Vector2( 40, 50 ), Color.White );
            GlobalData.s_spriteBatch.DrawString( m_gameFont, "Score", new Vector2( 120, 34 ), Color.White );
            GlobalData.s_spriteBatch.DrawString( m_gameFont, m_score.ToString(), new Vector2( 45, 54 ), Color.White );
        }
        private void OutputLevel()
        {
            GlobalData.s_spriteBatch.Draw( m_scoreTexture, new Vector2( 40, 120 ), Color.White );
            GlobalData.s_spriteBatch.DrawString( m_gameFont, "Level", new Vector2( 120, 104 ), Color.White );
            GlobalData.s_spriteBatch.DrawString( m_gameFont, m_level.ToString(), new Vector2( 45, 124 ), Color.White );
        }

        /// <summary>
        /// Adds the given points unchanged; the value is only shown by Render and read back through
        /// GetScore.
        /// </summary>
        public void AddScore( int _score )
        {
            m_score += _score;
        }

        public int GetScore()
        {
            return m_score;
        }

        public int GetLevel()
        {
            return m_level;
        }

        /// <summary>
        /// Takes the number of blocks just cleared. The level check runs after every addition, so
        /// one call can raise the level several times.
        /// </summary>
        public void AddBlocksRemoved( Level _level, int _blocks )
        {
            m_totalBlocksRemoved += _blocks;

            CheckForLevelUp( _level );
        }
        private void CheckForLevelUp( Level _level )
        {
            // Levels up once for each multiple of 5 that the running total reaches or passes. For
            // example, 3 then 4 gives 7 and one level-up.
            while ( m_totalBlocksRemoved / 5 >= m_level )
            {
                m_level++;
                _level.SpeedUp();
            }
        }

        /// <summary>
        /// Returns to the constructor state, with the level-up count cleared for the next game.
        /// </summary>
        public void Reset()
        {
            m_updateCounter = 0;
            m_totalBlocksRemoved = 0;

            // Same start cell and pixel position as the constructor, so the cursor and its index
            // stay in step.
            m_x = 5 * GlobalData.SPRITE_SIZE + GlobalData.HORIZONTAL_OFFSET;
            m_y = 10 * GlobalData.SPRITE_SIZE + GlobalData.VERTICAL_OFFSET;

            m_positionRef = 105; // i.e. 5 + (10 * 10) = 105

            m_triggerRef = -1;

            m_triggerX = -1;
            m_triggerY = -1;

            m_score = 0;
            m_level = 1;

            m_actionDown = false;
        }
    }
}
