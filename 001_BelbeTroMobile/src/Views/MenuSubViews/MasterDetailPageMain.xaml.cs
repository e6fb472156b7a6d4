using System.Collections.Generic;
using BelbeTro.Mobile.Database;
using BelbeTro.MobileClient.Entities;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace BelbeTro.Mobile.Views.MenuSubViews
{
    /// <summary>
    /// The main screen: the user's menu in the flyout and MainPage with its web view as the detail.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPageMain : MasterDetailPage
    {
        public MasterDetailPageMain()
        {
            UpdateTheme();
            InitializeComponent();
            UpdateMenu();

            var url = App.CurrentUser.UrlCurrent + Settings.WelcomeUrl;
            // A notification that started the app opens its alert, once.
            if (App.NotificationIntent.IsNotification)
            {
                url = App.CurrentUser.UrlCurrent + Settings.NotificationUrl.Replace("[alertQueueId]", App.NotificationIntent.AlertQueueId.ToString());
                App.NotificationIntent = new Code.Entities.AlertNotification();
            }
            Detail = new NavigationPage(new MainPage(url));

            MessagingCenter.Subscribe<MainPage>(this, "ShowMenu", (sender) => IsPresented = true);
            MessagingCenter.Subscribe<MainPage>(this, "UpdateMenu", (sender) => UpdateMenu());
            MessagingCenter.Subscribe<MainPage>(this, "UpdateTheme", (sender) => UpdateTheme());
        }

        /// <summary>
        /// Lists the stored menu tree in order, indented by depth; an item the user may not reach
        /// is left out with its children.
        /// </summary>
        private void UpdateMenu()
        {
            var user = SQLiteHelper.GetCurrentUserData();
            MenuList.Children.Clear();
            AddMenuItems(SQLiteHelper.GetTopMenu()?.MenuItems, user);
        }

        private void AddMenuItems(List<MobileMenuItems> items, MobileUser user)
        {
            foreach (var item in items ?? new List<MobileMenuItems>())
            {
                if (!user.CanAccess(item.AccessLevel))
                    continue;
                var label = new Label { Text = Util.GetLangPackEntry(item.LangPack, item.Name), Margin = new Thickness(item.Depth * 15, 0, 0, 0) };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => OpenMenuItem(item);
                label.GestureRecognizers.Add(tap);
                MenuList.Children.Add(label);
                AddMenuItems(item.ChildItems, user);
            }
        }

        private void OpenMenuItem(MobileMenuItems item)
        {
            if (string.IsNullOrEmpty(item.AppLink))
                return;
            IsPresented = false;
            MessagingCenter.Send(this, "ShowProgress", true);
            MessagingCenter.Send(this, "UpdateUrl", App.CurrentUser.UrlCurrent + item.AppLink);
        }

        /// <summary>
        /// Loads the user's theme sheet, as the dialogs do, so the main page's classes apply.
        /// </summary>
        private void UpdateTheme()
        {
            var themeId = App.CurrentUser != null && App.CurrentUser.ThemeId > 0 ? App.CurrentUser.ThemeId : 1;
            using (var stream = typeof(MasterDetailPageMain).Assembly.GetManifestResourceStream($"BelbeTro.Mobile.Content.Css.Output.Compiled.{themeId}.css"))
            using (var reader = new System.IO.StreamReader(stream))
            {
                Resources.Add(StyleSheet.FromReader(reader));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            MessagingCenter.Send<MasterDetailPage>(this, "UpdatePadding");
        }
    }
}
