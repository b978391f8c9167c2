using System;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Jaldatra.CydeTro.Views.ViewCells
{
    /// <summary>
    /// Uma ocorrência por entregar: a marca e a quantidade. Avisa NonDeliveryIssuesPage com
    /// "IssueMarked" [ID, marcada], "IssueQuantityChanged" [ID, quantidade] e
    /// "IssueQuantityRemoved" ID, e segue o "MarkIssue" da página sem lhe responder.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonDeliveryIssueViewCell : ViewCell
    {
        // Enquanto true, as mudanças vêm do código e não do utilizador.
        bool updating;

        public NonDeliveryIssueViewCell()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<NonDeliveryIssuesPage, bool>(this, "MarkIssue", (sender, marked) =>
            {
                updating = true;
                MarkCheckBox.Checked = marked;
                updating = false;
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            updating = true;
            QuantityEntry.Text = (BindingContext as Issue)?.Quantity?.ToString();
            updating = false;
        }

        void MarkCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (!updating && BindingContext is Issue issue)
            {
                MessagingCenter.Send<NonDeliveryIssueViewCell, object[]>(this, "IssueMarked", new object[] { issue.ID, MarkCheckBox.Checked });
            }
        }

        void QuantityEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (updating || !(BindingContext is Issue issue))
            {
                return;
            }

            if (decimal.TryParse(e.NewTextValue, out decimal quantity))
            {
                MessagingCenter.Send<NonDeliveryIssueViewCell, object[]>(this, "IssueQuantityChanged", new object[] { issue.ID, quantity });
            }
            else
            {
                MessagingCenter.Send<NonDeliveryIssueViewCell, int>(this, "IssueQuantityRemoved", issue.ID);
            }
        }
    }
}
