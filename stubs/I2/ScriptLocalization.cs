// Stand-in for I2.Loc.ScriptLocalization (I2 Localization by Inter Illusion, not available here): the class I2 generates
// from the project's terms so that code can name them. Only category "Dynamic", with the terms the game names; each
// property returns the term's translation in the current language (null if Localization.csv lacks it).
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }

        public static class Dynamic
        {
            public static string Game_Mode { get { return Get("Dynamic/Game Mode"); } }
            public static string Game_Mode___AUTOSAVE { get { return Get("Dynamic/Game Mode - AUTOSAVE"); } }
            public static string Sandbox_Mode { get { return Get("Dynamic/Sandbox Mode"); } }
            public static string Sandbox_Mode___AUTOSAVE { get { return Get("Dynamic/Sandbox Mode - AUTOSAVE"); } }
        }
    }
}
