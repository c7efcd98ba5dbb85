/*
 * Game-wide state: the current zero-based way, the exit flag, the save folder prefix and the last
 * output.
 */
namespace Save_Telvovia___Textadventure_v6
{
    class global
    {
        public static string stringItemsInInv = null;
        public static string lastOutput = null;
        public static bool exit = false;
        public static int way = 0;
        public static string savePath;
    }
}
