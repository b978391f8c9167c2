/*
 * A list row for a delivery point; its layout and bindings are all in the XAML, which the
 * constructor loads.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Jaldatra.CydeTro.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPointViewCell : ViewCell
    {
        public DeliveryPointViewCell()
        {
            InitializeComponent();
        }
    }
}
