/*
 * Maps a game variant to its Studio scene folder, relative to the game root and written with
 * forward slashes.
 */
namespace StudioLoadUnfreeze
{
    internal enum GameVariant
    {
        Koikatu,
        KoikatsuSunshine,
        HoneySelect
    }

    internal static class GameSceneRootPolicy
    {
        internal static string RelativePath(GameVariant variant)
        {
            return variant == GameVariant.HoneySelect ? "UserData/studioneo/scene" : "UserData/studio/scene";
        }
    }
}
