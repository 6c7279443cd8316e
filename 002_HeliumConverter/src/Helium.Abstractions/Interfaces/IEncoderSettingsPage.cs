namespace Helium.Abstractions.Interfaces
{
    /// <summary>
    /// An encoder's options page: writes what it shows back to IEncoderSettings.
    /// </summary>
    public interface IEncoderSettingsPage
    {
        /// <summary>
        /// Called before IEncoderSettings.SaveSettings, so that the file holds what the page shows.
        /// </summary>
        void SaveSettings();
    }
}
