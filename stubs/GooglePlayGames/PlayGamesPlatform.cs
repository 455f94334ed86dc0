// Stand-in for the Google Play Games plugin, written from the game's one call. There is no Play
// Games service here; the game's sign-in goes through UnityEngine.Social, which signs nobody in.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static void Activate()
        {
        }
    }
}
