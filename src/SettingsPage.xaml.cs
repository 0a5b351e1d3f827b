/*
 * Edits the shared app settings through three pickers whose item order must match the enum values.
 * The constructor loads each setting into its picker index, and leaving the page casts the indices
 * back into the settings.
 */
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;


namespace Globify
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        private readonly AppSettings _settings = ((App)Application.Current).AppSettings;
 

        public SettingsPage()
        {
            InitializeComponent();
            
            previewQualityPicker.SelectedIndex = (int) _settings.PreviewQuality;
            aspectRatioPicker.SelectedIndex = (int) _settings.AspectRatio;
            outputSizePicker.SelectedIndex = (int) _settings.OutputSize;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // This runs on every navigation away, including the back key, so there is no cancel
            // path and the pickers' last state always becomes the setting.
            _settings.PreviewQuality = (PreviewQuality)previewQualityPicker.SelectedIndex;
            _settings.AspectRatio = (AspectRatio)aspectRatioPicker.SelectedIndex;
            _settings.OutputSize = (OutputSize)outputSizePicker.SelectedIndex;
        }
    }
}
