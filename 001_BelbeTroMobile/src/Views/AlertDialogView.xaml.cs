/*
 * A popup body that shows a message and one close button; the click is forwarded to
 * CloseButtonEventHandler, which OpenAlertDialogView uses to end its wait. The theme CSS is loaded
 * before InitializeComponent and loaded again when MainPage sends "UpdateTheme".
 */
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace BelbeTro.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertDialogView : ContentView
    {
        public AlertDialogView(string titleText, string closeButtonText)
        {
            this.UpdateTheme();
            this.InitializeComponent();
            this.TitleLabel.Text = titleText;
            this.OKButton.Text = closeButtonText;
            this.OKButton.Clicked += OKButton_Clicked;
            MessagingCenter.Subscribe<MainPage>(this, "UpdateTheme", (sender) =>
            {
                this.UpdateTheme();
            });
        }
        public System.EventHandler CloseButtonEventHandler { get; set; }

        /// <summary>
        /// Updates the theme.
        /// </summary>
        private void UpdateTheme()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Picks the compiled stylesheet for the user's theme id, using theme 1 when there is
            // no user or the id is 0 or less. Each call adds another sheet to Resources.
            var resource = $"BelbeTro.Mobile.Content.Css.Output.Compiled.{((App.CurrentUser != null && App.CurrentUser.ThemeId > 0) ? App.CurrentUser.ThemeId : 1)}.css";
            using (System.IO.Stream stream = assembly.GetManifestResourceStream(resource))
            using (var reader = new System.IO.StreamReader(stream))
            {
                this.Resources.Add(StyleSheet.FromReader(reader));
            }
        }
        void OKButton_Clicked(object sender, System.EventArgs e)
        {
            this.CloseButtonEventHandler?.Invoke(this, e);
        }
    }
}
