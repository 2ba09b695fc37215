/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace epass.xaml_large
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DomainAndVersionValidatePageLarge : global::Xamarin.Forms.ContentPage
    {
        public DomainAndVersionValidatePageLarge ()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent ();
        }
    }
}
