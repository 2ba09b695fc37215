/*
 * Chooses the startup page by screen diagonal, showing the large validation page on bigger
 * screens.
 */
using System;

using Xamarin.Forms;

namespace epass
{
    public partial class App : Application
    {
        /// <summary>
        /// The constructor reads these, so they must be set before App is created; if left at zero,
        /// the diagonal is 0 and the standard page is used.
        /// </summary>
        public static int screenHeight;
        public static int screenWidth;
        public App()
        {
            InitializeComponent();
            double width = Math.Pow(screenWidth, 2);
            double height = Math.Pow(screenHeight, 2);
            double diagonal = Math.Sqrt(width + height);
            // For example, 480 by 640 gives a diagonal of exactly 800, which selects the large
            // page.
            if (diagonal < 800)
            {
                MainPage = new NavigationPage(new DomainAndVersionValidatePage());
            }
            else
            {
                MainPage = new NavigationPage(new xaml_large.DomainAndVersionValidatePageLarge());
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
