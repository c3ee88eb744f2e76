/*
 * Shared constants: an application version string and the server URI.
 */
namespace WordClick.Shared
{
    public class General
    {
        public const string c_strVersionM = "2.0.0.37";
        public const string SERVER_URI = "http://word-game.example/";
    }
}
