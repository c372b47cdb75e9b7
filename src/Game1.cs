using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TileMatch
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        //Member variables.
        GlobalData.GameMode     m_gameMode;

        Level                   m_level;

        Player                  m_player;

        MainMenu                m_mainMenu;


        public Game1()
        {
            // The back buffer is fixed at 600 by 400. Level's layout offsets are calculated from
            // these same numbers.
            GlobalData.s_graphics = new GraphicsDeviceManager(this);
            
            GlobalData.s_graphics.PreferredBackBufferHeight = 400;

            GlobalData.s_graphics.PreferredBackBufferWidth = 600;

            Content.RootDirectory = "Content";

            GlobalData.s_content = Content;

            m_gameMode = GlobalData.GameMode.GM_MAIN_MENU;
            
            // Level is built before LoadContent runs, so its constructor may set layout values but
            // must not load textures. Those are loaded in Initialise.
            m_level = new Level();

            m_player = new Player();

            m_mainMenu = new MainMenu();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            //Create a new SpriteBatch, which can be used to draw textures.
            GlobalData.s_spriteBatch = new SpriteBatch(GraphicsDevice);

            GlobalData.s_fadeOutTexture = Content.Load<Texture2D>("Menu_Items/fade_out");

            // The sprite batch and fade texture are created first, because Level, Player and the
            // menu draw through this shared state.
            m_level.Initialise();

            m_player.Initialise();

            m_mainMenu.Initialise();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="_gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime _gameTime)
        {
            switch (m_gameMode)
            {
                case GlobalData.GameMode.GM_MAIN_MENU:
                    if (m_mainMenu.Update())
                    {
                        m_gameMode = GlobalData.GameMode.GM_MAIN_GAME;
                    }
                    break;

                case GlobalData.GameMode.GM_MAIN_GAME:

                    // Order matters here. Level.Update performs this frame's removals, and
                    // DetermineScoring reads their count before the next Level.Update clears it.
                    m_level.Update();

                    m_player.Update(m_level);

                    DetermineScoring();

                    if (m_level.IsGameOver())
                    {
                        m_gameMode = GlobalData.GameMode.GM_GAME_OVER;
                    }
                    break;

                case GlobalData.GameMode.GM_GAME_OVER:
                    if (m_mainMenu.UpdateGameOver())
                    {
                        m_gameMode = GlobalData.GameMode.GM_MAIN_MENU;
                        // Resets the board on the way back to the menu, so the next game starts
                        // fresh without building a new Level.
                        m_level.InitialiseRandomTiles();
                        m_player.Reset();
                    }
                    break;
            }

            base.Update(_gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="_gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime _gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            switch (m_gameMode)
            {
                case GlobalData.GameMode.GM_MAIN_MENU:
                    GlobalData.s_spriteBatch.Begin();

                    m_mainMenu.Render();

                    GlobalData.s_spriteBatch.End();
                    break;

                case GlobalData.GameMode.GM_MAIN_GAME:
                    GlobalData.s_spriteBatch.Begin();

                    m_level.Render();

                    m_player.Render();

                    GlobalData.s_spriteBatch.End();
                    break;

                case GlobalData.GameMode.GM_GAME_OVER:
                    GlobalData.s_spriteBatch.Begin();

                    m_mainMenu.RenderGameOver(m_player.GetScore(), m_player.GetLevel());

                    GlobalData.s_spriteBatch.End();
                    break;
            }

            base.Draw(_gameTime);
        }

        //DETERMINE SCORING.
        private void DetermineScoring()
        {
            int checkTilesRemoved = m_level.GetNumTilesRemoved();

            if (checkTilesRemoved > 0)
            {
                m_player.AddBlocksRemoved(m_level, checkTilesRemoved);

                // Points per group size: 4 gives 400, 5 gives 550, 6 gives 800, 7 gives 1250, 8
                // gives 1750 and 9 gives 2500. The count covers every tile removed this frame, so
                // simultaneous groups are scored as one combined total.
                if (checkTilesRemoved == 4)
                {
                    //Player gets 400 points.
                    m_player.AddScore(400);
                }
                else if (checkTilesRemoved == 5)
                {
                    //Player receives 550 points.
                    m_player.AddScore(550);
                }
                else if (checkTilesRemoved == 6)
                {
                    //Player receives 800 points.
                    m_player.AddScore(800);
                }
                else if (checkTilesRemoved == 7)
                {
                    //Player receives 1250 points.
                    m_player.AddScore(1250);
                }
                else if (checkTilesRemoved == 8)
                {
                    //Player receives 1750 points.
                    m_player.AddScore(1750);
                }
                else if (checkTilesRemoved == 9)
                {
                    //Player receives 2500 points.
                    m_player.AddScore(2500);
                }
                else if (checkTilesRemoved >= 10)
                {
                    //Player receives 3500 points.
                    m_player.AddScore(3500);

                    //Player recieves 100 points for each additional block.
                    int extra = (checkTilesRemoved - 9) * 100;

                    m_player.AddScore(extra);
                }

                // Only called when some tiles were removed, which is the condition PresentScore
                // relies on.
                m_level.PresentScore();
            }
        }
    }
}
