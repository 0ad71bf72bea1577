namespace Cat.Localization
{
    public static class LocalizationExtensions
    {
        // The text of this key in the current language
        public static string Localize(this string key)
        {
            return LocalizationEngine.GetText(key);
        }
    }
}
