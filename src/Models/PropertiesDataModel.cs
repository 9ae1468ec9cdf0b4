/*
 * Groups a target language, switch mode, root identifier and a flag for processing child pages.
 */
namespace MasterLanguageSwitcher.Models
{
    public class PropertiesDataModel
    {
        public string TargetLanguage { get; set; }
        public string SwitchMode { get; set; }

        public bool ProcessChildren { get; set; }

        public string Root { get; set; }
    }
}
