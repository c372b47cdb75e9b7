using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TileMatch
{
    /// <summary>
    /// A class to hold variables that are used throughout the game program.
    /// </summary>
    class GlobalData
    {
        /// <summary>
        /// Values are fixed so a mode can be stored or compared as an int.
        /// </summary>
        public enum GameMode
        {
            GM_MAIN_MENU = 0,
            GM_MAIN_GAME = 1,
            GM_GAME_OVER = 2
        }

        // Static const variables
        public static int SPRITE_SIZE = 32;
        /// <summary>
        /// Pixel offsets added to grid positions when placing the cursor and tiles on screen.
        /// </summary>
        public static int HORIZONTAL_OFFSET = -1;
        public static int VERTICAL_OFFSET = 16;
        /// <summary>
        /// Stays -1 here; the Down check in Player relies on it being set to the real grid size
        /// before play.
        /// </summary>
        public static int TOTAL_TILES = -1;
        public static int NUM_COLOURS = 6;

        // Static variables
        public static int s_width = 10;
        /// <summary>
        /// Grid dimensions in cells; Player's start cell and right edge assume a row width of 10,
        /// so s_width must stay 10.
        /// </summary>
        public static int s_height = 12;

        public static GraphicsDeviceManager s_graphics;
        public static SpriteBatch s_spriteBatch;
        public static ContentManager s_content;

        public static Texture2D s_fadeOutTexture;
        /// <summary>
        /// Overlay alpha shared by every screen that fades, ranging 0 to 1 in steps of s_fadeSpeed.
        /// </summary>
        public static float s_fadeAlpha;
        public static float s_fadeSpeed = 0.05f;
    }
}
