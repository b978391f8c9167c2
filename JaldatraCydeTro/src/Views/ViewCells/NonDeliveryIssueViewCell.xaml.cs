using System;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Jaldatra.CydeTro.Views.ViewCells
{
    /// <summary>
    /// An occurrence not yet delivered: its mark and its quantity. Notifies NonDeliveryIssuesPage with
    /// "IssueMarked" [ID, marked], "IssueQuantityChanged" [ID, quantity] and
    /// "IssueQuantityRemoved" ID, and follows the page's "MarkIssue" without answering it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonDeliveryIssueViewCell : ViewCell
    {
        // While true, the changes come from code and not from the user.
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
