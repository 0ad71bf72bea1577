namespace Cat.Localization
{
    public static class LocalizationExtensions
    {
        // The text of this key in the current language, filled with the parameters
        public static string Localize(this string key, params string[] args)
        {
            return LocalizationEngine.GetText(key, args);
        }

        public static string Loc(this string key) => Localize(key);
    }
}
