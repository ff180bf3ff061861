// Stand-in for the localization library, written for this project and no copy of it: the game's
// language system is not rebuilt and the project ships no translations, so there is nothing to load.
namespace LocalizationManager
{
    public static class Localizer
    {
        public static void Load() { }
    }
}
