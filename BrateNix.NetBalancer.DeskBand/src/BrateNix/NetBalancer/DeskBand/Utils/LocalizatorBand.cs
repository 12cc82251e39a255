namespace BrateNix.NetBalancer.DeskBand.Utils
{
    /// <summary>
    /// The band's texts, from the language file of the program's Localization folder.
    /// </summary>
    public static class LocalizatorBand
    {
        public static void InitFromFile(string folder)
        {
            LocalizedText.LoadFromFile(folder + "\\" + LocalizationManager.Language + ".txt");
        }

        public static string Tr(string text, int id)
        {
            return LocalizedText.Localize(text, id);
        }
    }
}
