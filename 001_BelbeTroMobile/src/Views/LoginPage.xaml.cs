/*
 * Builds the login screen. The constructor loads an embedded stylesheet into the page resources,
 * creates the XAML controls, hides the navigation bar, then adjusts the controls from Settings.
 * The environment label and its separator are coloured and shown only for dev, stage or test. Four
 * controls get style classes with the configured login style as a suffix. On each size change the
 * page compares the new dimensions with DeviceInfo's orientation; when they disagree, it records
 * the size and rearranges the form and icon.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace BelbeTro.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // This runs before InitializeComponent, so the stylesheet is already in Resources when
            // the controls are built.
            UpdateTheme();

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Both updates touch named controls, so they must follow InitializeComponent.
            UpdateEnvironmentString();
            UpdateStyles();
        }

        private void UpdateStyles()
        {
            // For example, style "blue" gives "version-label-blue", while an empty or null style
            // gives plain "version-label" with no trailing dash.
            string separator = string.IsNullOrEmpty(Settings.LoginPageStyle) ? "" : "-";
            lblVersion.StyleClass = new System.Collections.Generic.List<string>() { $"version-label{separator}{ Settings.LoginPageStyle }" };
            lblForgotPassword.StyleClass = new System.Collections.Generic.List<string>() { $"forgotten-password{separator}{ Settings.LoginPageStyle }" };
            entryUsername.StyleClass = new System.Collections.Generic.List<string>() { $"logon-entry{separator}{ Settings.LoginPageStyle }" };
            entryPassword.StyleClass = new System.Collections.Generic.List<string>() { $"logon-entry{separator}{ Settings.LoginPageStyle }" };
        }

        private void UpdateEnvironmentString()
        {
            string v = Settings.EnvironmentString;

            // Matching ignores case, but the label shows the setting as written, so "Stage"
            // appears as "Stage" in yellow.
            switch (v.ToLower())
            {
                case "dev":     EnvironmentString.Text = v;
                                EnvironmentString.IsVisible = true;
                                EnvironmentString.TextColor = Color.Cyan;
                                EnvironmentSeparator.BackgroundColor = Color.Cyan;
                                EnvironmentSeparator.IsVisible = true;
                                break;
                case "stage":   EnvironmentString.Text = v;
                                EnvironmentString.IsVisible = true;
                                EnvironmentString.TextColor = Color.Yellow;
                                EnvironmentSeparator.BackgroundColor = Color.Yellow;
                                EnvironmentSeparator.IsVisible = true;
                                break;
                case "test":    EnvironmentString.Text = v;
                                EnvironmentString.IsVisible = true;
                                EnvironmentString.TextColor = Color.Green;
                                EnvironmentSeparator.BackgroundColor = Color.Green;
                                EnvironmentSeparator.IsVisible = true;
                                break;
                // Any other value hides both the label and its separator.
                default:        EnvironmentString.IsVisible = false;
                                EnvironmentSeparator.IsVisible = false;
                                break;
            }
        }
        private void UpdateTheme()
        {
            var assembly = typeof(LoginPage).GetTypeInfo().Assembly;
            // This must equal the manifest resource name of the embedded compiled CSS file.
            string path = "BelbeTro.Mobile.Content.Css.Output.Compiled.logon.css";
            using (Stream s = assembly.GetManifestResourceStream(path))
            using (StreamReader sr = new StreamReader(s))
            {
                this.Resources.Add(StyleSheet.FromReader(sr));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The block acts only when the new shape contradicts the portrait flag. A square size,
            // with width equal to height, passes neither test and changes nothing.
            if (DeviceInfo.IsOrientationPortrait() && width > height ||
                !DeviceInfo.IsOrientationPortrait() && width < height)
            {
                DeviceInfo.SetSize(width, height);

                // Portrait gets a 75-unit top margin and a visible icon, and landscape drops both.
                // For example, 800 by 400 hides the icon.
                if (width < height)
                {
                    lg_form.Margin = new Thickness(0, 75, 0, 0);
                    lg_icon.Opacity = 1;
                }
                else
                {
                    lg_form.Margin = new Thickness(0, 0, 0, 0);
                    lg_icon.Opacity = 0;
                }
            }
        }
    }
}
