/*
 * Exposes a single call for enabling database localization.
 */
namespace EldaRo.Zero.Configuration
{
    public interface ILanguageManagementConfig
    {
        void EnableDbLocalization();
    }
}
