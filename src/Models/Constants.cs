/*
 * Shared names: the module identifier and the authorization policy the controller requires.
 */
namespace MasterLanguageSwitcher.Models
{
    public static class Constants
    {
        public const string ModuleName = "MasterLanguageSwitcher";
        public const string PolicyName = "master:language";
    }
}
