/*
 * Drives the title and game-over screens, plus a full-screen fade shared through
 * GlobalData.s_fadeAlpha. The m_fade state is 0 for no fade, 1 for fading to opaque and 2 for
 * fading back to clear. Update and UpdateGameOver step the fade once per call and return true on
 * the call where the fade to opaque completes, which tells the caller to change screen. Render and
 * RenderGameOver draw the overlay only while a fade is in progress. Initialise must run after
 * GlobalData.s_content is set and before either render method.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TileMatch
{
    class MainMenu
    {
        private Texture2D m_titleTexture;
        private Texture2D m_gameOverTexture;

        private SpriteFont m_gameFont;

        private int m_fade;
        private int m_gameOverCounter;
        /// <summary>
        /// Set while Enter is held, so holding it starts only one fade; cleared once Enter is
        /// released.
        /// </summary>
        private bool m_commandPressed;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MainMenu()
        {
            m_fade = 0;
            GlobalData.s_fadeAlpha = 0.0f;

            m_gameOverCounter = 0;

            m_commandPressed = false;
        }

        /// <summary>
        /// Initialisation.
        /// </summary>
        public void Initialise()
        {
            m_titleTexture = GlobalData.s_content.Load<Texture2D>("Menu_Items/title_screen");
            m_gameOverTexture = GlobalData.s_content.Load<Texture2D>("Menu_Items/game_over");
            m_gameFont = GlobalData.s_content.Load<SpriteFont>("gamefont");
        }

        /// <summary>
        /// Update the main menu.
        /// </summary>
        public bool Update()
        {
            if ( !m_commandPressed && Keyboard.GetState().IsKeyDown( Keys.Enter ) )
            {
                m_fade = 1;
                m_commandPressed = true;
            }
            if ( Keyboard.GetState().IsKeyUp( Keys.Enter ) )
            {
                m_commandPressed = false;
            }

            // With s_fadeSpeed at 0.05 the alpha climbs from 0 to 1 in about twenty calls. The
            // next call resets m_fade to 0 and returns true once, leaving the alpha near 1.
            if ( m_fade == 1 )
            {
                if ( GlobalData.s_fadeAlpha < 1.0f )
                {
                    GlobalData.s_fadeAlpha += GlobalData.s_fadeSpeed;
                }
                else
                {
                    m_fade = 0;
                    return true;
                }
            }
            else if ( m_fade == 2 )
            {
                // Subtracts once per call until the alpha is at or below zero, then clamps it to
                // exactly 0 so it does not stay negative.
                if ( GlobalData.s_fadeAlpha > 0.0f )
                {
                    GlobalData.s_fadeAlpha -= GlobalData.s_fadeSpeed;
                }
                else
                {
                    GlobalData.s_fadeAlpha = 0.0f;
                    m_fade = 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Update the game over screen.
        /// </summary>
        public bool UpdateGameOver()
        {
            KeyboardState kb = Keyboard.GetState();

            // Enter is not edge-checked here. While it is held, the counter is reset each call and
            // so stays at 1, and m_fade is set back to 1 every call.
            if ( kb.IsKeyDown( Keys.Enter ) )
            {
                m_fade = 1;
                m_gameOverCounter = 0;
                m_commandPressed = true;
            }

            m_gameOverCounter++;

            // Without Enter, the screen starts its fade on its own after 180 calls.
            if ( m_gameOverCounter == 180 )
            {
                m_fade = 1;
            }

            if ( m_fade == 1 )
            {
                if ( GlobalData.s_fadeAlpha < 1.0f )
                {
                    GlobalData.s_fadeAlpha += GlobalData.s_fadeSpeed;
                }
                else
                {
                    m_gameOverCounter = 0;
                    // Leaving m_fade at 2 makes the following Update or UpdateGameOver calls on
                    // this instance fade the overlay back from opaque to clear.
                    m_fade = 2;
                    return true;
                }
            }
            else if ( m_fade == 2 )
            {
                if ( GlobalData.s_fadeAlpha > 0.0f )
                {
                    GlobalData.s_fadeAlpha -= GlobalData.s_fadeSpeed;
                }
                else
                {
                    GlobalData.s_fadeAlpha = 0.0f;
                    m_fade = 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Render the main menu.
        /// </summary>
        public void Render()
        {
            GlobalData.s_spriteBatch.Draw( m_titleTexture, Vector2.Zero, Color.White );

            if ( m_fade == 1 || m_fade == 2 )
            {
                GlobalData.s_spriteBatch.Draw( GlobalData.s_fadeOutTexture, Vector2.Zero, new Color( 1.0f, 1.0f, 1.0f, GlobalData.s_fadeAlpha ) );
            }
        }

        /// <summary>
        /// Render the game over screen.
        /// </summary>
        public void RenderGameOver( int _score, int _level )
        {
            GlobalData.s_spriteBatch.Draw( m_gameOverTexture, Vector2.Zero, Color.White );
            GlobalData.s_spriteBatch.DrawString( m_gameFont, "Final Score : " + _score.ToString(), new Vector2( 230, 210 ), Color.White );
            GlobalData.s_spriteBatch.DrawString( m_gameFont, "Final Level : " + _level.ToString(), new Vector2( 230, 230 ), Color.White );

            if ( m_fade == 1 || m_fade == 2 )
            {
                GlobalData.s_spriteBatch.Draw( GlobalData.s_fadeOutTexture, Vector2.Zero, new Color( 1.0f, 1.0f, 1.0f, GlobalData.s_fadeAlpha ) );
            }
        }
    }
}
