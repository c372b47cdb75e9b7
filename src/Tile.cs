/*
 * Holds one grid cell's tile: a colour index (-1 for empty), a pixel position, a falling flag and
 * a fade used while the tile is being removed. The static Initialise loads sixteen shape textures
 * shared by every tile. It must run once, after GlobalData.s_content is set and before any Render.
 * Each call to Update moves a falling tile down or snaps a resting tile to its row, and advances
 * any fade. Render draws the tile tinted by its colour index, with the shape chosen by the
 * caller's _surrounding value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TileMatch
{
    class Tile
    {
        /// <summary>
        /// Shared by every tile and indexed by the _surrounding value passed to Render.
        /// </summary>
        private static Texture2D[] s_textures;

        /// <summary>
        /// Colour index from 0 to 5 that picks the tint in Render, or -1 when the cell is empty and
        /// drawn as nothing.
        /// </summary>
        private int m_textureReference;

        private int m_x;
        private int m_y;

        private bool m_falling;
        /// <summary>
        /// Pixels added to m_y per Update while falling. With SPRITE_SIZE 32, eight updates cover
        /// exactly one row, for example y 112 to 144.
        /// </summary>
        private int m_fallingSpeed;

        /// <summary>
        /// Set while the tile fades out. Update lowers m_alpha each call and empties the tile when
        /// the alpha reaches zero.
        /// </summary>
        private bool m_removed;
        private float m_alpha;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Tile( int _x, int _y, int _textureReference )
        {
            m_x = _x;
            m_y = _y;

            m_textureReference = _textureReference;
            m_falling = false;
            m_fallingSpeed = 4;

            m_alpha = 1.0f;
            m_removed = false;
        }

        /// <summary>
        /// Initialise the static variables.
        /// </summary>
        public static void Initialise()
        {
            // The array is rebuilt on every call, so calling Initialise again reloads all sixteen
            // textures through the content manager.
            s_textures = new Texture2D[16];
            s_textures[0] = GlobalData.s_content.Load<Texture2D>( "Tiles/whiteBig" );
            s_textures[1] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_right" );
            s_textures[2] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_up" );
            s_textures[3] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_left" );
            s_textures[4] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_down" );
            s_textures[5] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_3way_right" );
            s_textures[6] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_3way_up" );
            s_textures[7] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_3way_left" );
            s_textures[8] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_3way_down" );
            s_textures[9] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_corner_dr" );
            s_textures[10] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_corner_ur" );
            s_textures[11] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_corner_ul" );
            s_textures[12] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_corner_dl" );
            s_textures[13] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_hori" );
            s_textures[14] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_vert" );
            s_textures[15] = GlobalData.s_content.Load<Texture2D>( "Tiles/white_middle" );
        }

        /// <summary>
        /// Reinitialise the tile.
        /// </summary>
        public void Reinitialise()
        {
            // Empties the tile and cancels any fall or fade, but keeps its position.
            m_textureReference = -1;
            m_falling = false;

            m_alpha = 1.0f;
            m_removed = false;
        }

        /// <summary>
        /// Set the texture reference of the tile.
        /// </summary>
        public void SetTextureReference( int _textureReference )
        {
            // Any real index sets the colour at once and cancels a pending fade.
            if ( _textureReference != -1 )
            {
                m_textureReference = _textureReference;
                m_removed = false;
            }
            else
            {
                // Clearing a falling tile empties it at once. A resting tile is only marked for
                // removal and keeps its colour until Update finishes the fade.
                if ( m_falling )
                {
                    m_textureReference = -1;
                }
                else
                {
                    m_removed = true;
                }
            }
        }

        /// <summary>
        /// Get the texture reference of the tile.
        /// </summary>
        public int GetTextureReference()
        {
            // Returns -1 for an empty tile, and still returns the old colour while a removal fade
            // is running.
            return m_textureReference;
        }

        /// <summary>
        /// Set the X coordinate.
        /// </summary>
        /// <param name="_x">The X coordinate.</param>
        public void SetX( int _x )
        {
            m_x = _x;
        }

        /// <summary>
        /// Set the Y coordinate.
        /// </summary>
        /// <param name="_y">The Y coordinate.</param>
        public void SetY( int _y )
        {
            m_y = _y;
        }

        /// <summary>
        /// Get the X coordinate.
        /// </summary>
        public int GetX()
        {
            return m_x;
        }

        /// <summary>
        /// Get the Y coordinate.
        /// </summary>
        public int GetY()
        {
            return m_y;
        }

        /// <summary>
        /// Check if the tile is falling
        /// </summary>
        /// <returns>True if falling, false otherwise.</returns>
        public bool IsFalling()
        {
            return m_falling;
        }

        /// <summary>
        /// Set if the tile is falling.
        /// </summary>
        public void SetFalling( bool _falling )
        {
            // Only the flag changes here; Update does the moving, and the row snap on the first
            // call after the flag is cleared.
            m_falling = _falling;
        }

        /// <summary>
        /// Set if the tile is removed.
        /// </summary>
        public void SetRemoved( bool _removed )
        {
            // Sets the fade flag directly, without touching the colour or the alpha, unlike
            // SetTextureReference.
            m_removed = _removed;
        }

        /// <summary>
        /// True from the clear request until the fade ends.
        /// </summary>
        public bool IsBeingRemoved()
        {
            return m_removed;
        }

        /// <summary>
        /// Update the tile.
        /// </summary>
        public void Update()
        {
            if ( m_falling )
            {
                m_y += m_fallingSpeed;
            }
            else
            {
                // Integer division turns the pixel y into a row number, dropping any partial fall,
                // and the next line turns it back into pixels. With VERTICAL_OFFSET 16, y 117
                // gives (117 - 16) / 32 = 3, then 16 + 3 * 32 = 112.
                m_y = ( m_y - GlobalData.VERTICAL_OFFSET ) / GlobalData.SPRITE_SIZE;
                m_y = GlobalData.VERTICAL_OFFSET + ( m_y * GlobalData.SPRITE_SIZE );
            }

            if ( m_removed )
            {
                // At 0.05 per call, the fade lasts about twenty updates from full alpha.
                m_alpha -= 0.05f;
            }
            if ( m_removed && m_alpha <= 0.0f )
            {
                // Once the fade ends, the alpha goes back to 1 for the next colour and the tile is
                // left empty.
                m_alpha = 1.0f;

                m_textureReference = -1;
                m_removed = false;
            }
        }

        /// <summary>
        /// Render the tile.
        /// </summary>
        /// <param name="_surrounding">The surrounding tiles.</param>
        public void Render( int _surrounding )
        {
            Color tileColour;

            // An empty tile, with index -1, draws nothing at all.
            if ( m_textureReference != -1 )
            {
                // Black remains for any index outside 0 to 5. The named colours below take m_alpha
                // as their alpha, which is how the removal fade shows.
                tileColour = Color.Black;
                if ( m_textureReference == 0 )
                {
                    tileColour = new Color( Color.Blue, m_alpha );
                }
                else if ( m_textureReference == 1 )
                {
                    tileColour = new Color( Color.Green, m_alpha );
                }
                else if ( m_textureReference == 2 )
                {
                    tileColour = new Color( Color.Purple, m_alpha );
                }
                else if ( m_textureReference == 3 )
                {
                    tileColour = new Color( Color.Red, m_alpha );
                }
                else if ( m_textureReference == 4 )
                {
                    tileColour = new Color( Color.White, m_alpha );
                }
                else if ( m_textureReference == 5 )
                {
                    tileColour = new Color( Color.Yellow, m_alpha );
                }

                // Each _surrounding value from 0 to 15 draws the texture loaded at the same index
                // in Initialise; any other value draws nothing.
                switch ( _surrounding )
                {
                    case 0:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[0], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 1:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[1], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 2:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[2], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 3:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[3], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 4:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[4], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 5:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[5], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 6:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[6], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 7:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[7], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 8:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[8], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 9:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[9], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 10:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[10], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 11:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[11], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 12:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[12], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 13:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[13], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 14:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[14], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                    case 15:
                        {
                            GlobalData.s_spriteBatch.Draw( s_textures[15], new Vector2( m_x, m_y ), tileColour );
                            break;
                        }
                }
            }
        }
    }
}
