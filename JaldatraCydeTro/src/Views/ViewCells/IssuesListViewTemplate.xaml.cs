using System;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Jaldatra.CydeTro.Views.ViewCells
{
    /// <summary>
    /// An occurrence of the "As minhas ocorrências" list, with the button that deletes it from the
    /// service. After deleting it sends "RefreshIssues", which MyIssuesPage answers by reloading the list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssuesListViewTemplate : ViewCell
    {
        public IssuesListViewTemplate()
        {
            InitializeComponent();

            DeleteButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            DeleteButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
        }

        async void DeleteButtonClicked(object sender, EventArgs args)
        {
            if (!StaticMethods.CheckConnection())
            {
                await Application.Current.MainPage.DisplayAlert("Atenção", "Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.", "Ok");
                return;
            }

            var issue = (Issue)BindingContext;
            if (await StaticMethods.DeleteIssue(issue.ID))
            {
                MessagingCenter.Send(this, "RefreshIssues");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Atenção", "Ocorreu um erro ao tentar apagar a ocorrência. Tente outra vez por favor.", "Ok");
            }
        }
    }
}
