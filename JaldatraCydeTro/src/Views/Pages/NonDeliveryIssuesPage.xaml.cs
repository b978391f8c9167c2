/*
 * Lists a delivery point's issues so the user can mark them, give each a quantity and register
 * their delivery. The page keeps two lists: Issues, which is bound to the list view, and
 * markedIssues, which holds the Issue instances that are currently marked; at construction every
 * issue is marked. Row cells report quantity changes, quantity removals and mark toggles through
 * MessagingCenter. The select-all checkbox sends "MarkIssue" back to the cells and rebuilds
 * markedIssues. The delivery button checks quantities, sends each marked issue through
 * StaticMethods.SetDelivered, then reloads the non-delivered issues and resets the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Utils;
using Jaldatra.CydeTro.Views.CustomViews;
using Jaldatra.CydeTro.Views.Popups;
using Jaldatra.CydeTro.Views.ViewCells;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.Page;
using ListView = Xamarin.Forms.ListView;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Jaldatra.CydeTro.Views.Pages {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NonDeliveryIssuesPage : ContentPage {
    /// <summary>
    /// The default is computed once, when the type is initialized; the constructor assigns the same
    /// call's result again for each instance.
    /// </summary>
    public static readonly BindableProperty TopBarSpaceColorProperty =
      BindableProperty.Create("TopBarSpaceColor", typeof(Color), typeof(NonDeliveryIssuesPage),
        GeneralUtils.ChangeTopBarBackground());

    /// <summary>
    /// The default of 20 matches the non-iPhone X iOS case; the constructor raises it to 40 on
    /// iPhone X.
    /// </summary>
    public static readonly BindableProperty TopBarSpaceHeightProperty =
      BindableProperty.Create("TopBarSpaceHeight", typeof(int), typeof(NonDeliveryIssuesPage), 20);

    public static readonly BindableProperty TopBarColorProperty = BindableProperty.Create("TopBarColor",
      typeof(Color), typeof(NonDeliveryIssuesPage), GeneralUtils.ChangeTopBarBackground());

    public static readonly BindableProperty TopBarSpaceVisibilityProperty = BindableProperty.Create(
      "TopBarSpaceVisibility", typeof(bool), typeof(NonDeliveryIssuesPage), false);

    public static readonly BindableProperty FirstButtonWidthProperty =
      BindableProperty.Create("FirstButtonWidth", typeof(int), typeof(NonDeliveryIssuesPage),
        PageTemplateUtils.CalculateButtonWidth());

    public static readonly BindableProperty FirstButtonCommandProperty =
      BindableProperty.Create("FirstButtonCommand", typeof(ICommand), typeof(NonDeliveryIssuesPage));

    public static readonly BindableProperty TopBarLabelTextProperty = BindableProperty.Create("TopBarLabelText",
      typeof(string), typeof(NonDeliveryIssuesPage), "Entregas");

    public static readonly BindableProperty TopBarLabelWidthProperty = BindableProperty.Create("TopBarLabelWidth",
      typeof(int), typeof(NonDeliveryIssuesPage), App.ScreenWidth);

    public Color TopBarSpaceColor {
      get { return (Color) GetValue(TopBarSpaceColorProperty); }
      set { SetValue(TopBarSpaceColorProperty, value); }
    }

    public int TopBarSpaceHeight {
      get { return (int) GetValue(TopBarSpaceHeightProperty); }
      set { SetValue(TopBarSpaceHeightProperty, value); }
    }

    public Color TopBarColor {
      get { return (Color) GetValue(TopBarColorProperty); }
      set { SetValue(TopBarColorProperty, value); }
    }

    public bool TopBarSpaceVisibility {
      get { return (bool) GetValue(TopBarSpaceVisibilityProperty); }
      set { SetValue(TopBarSpaceVisibilityProperty, value); }
    }

    public int FirstButtonWidth {
      get { return (int) GetValue(FirstButtonWidthProperty); }
      set { SetValue(FirstButtonWidthProperty, value); }
    }

    public ICommand FirstButtonCommand {
      get { return (ICommand) GetValue(FirstButtonCommandProperty); }
      set { SetValue(FirstButtonCommandProperty, value); }
    }

    public string TopBarLabelText {
      get { return (string) GetValue(TopBarLabelTextProperty); }
      set { SetValue(TopBarLabelTextProperty, value); }
    }

    public int TopBarLabelWidth {
      get { return (int) GetValue(TopBarLabelWidthProperty); }
      set { SetValue(TopBarLabelWidthProperty, value); }
    }

    private List<Issue> Issues;
    /// <summary>
    /// Starts empty and is filled in the constructor. Its count compared with Issues.Count decides
    /// whether the select-all checkbox shows checked.
    /// </summary>
    private List<Issue> markedIssues = new List<Issue>();

    private Models.DeliveryPoint DeliveryPoint;

    public NonDeliveryIssuesPage(Models.DeliveryPoint deliveryPoint, List<Issue> issues) {
      InitializeComponent();
      DeliveryPoint = deliveryPoint;
      Issues = issues;
      // Each issue starts marked, which matches SelectAllCheckBox being set to checked below.
      // markedIssues is a separate list, so removing entries from it leaves Issues intact.
      foreach (var item in issues) {
        markedIssues.Add(item);
      }

      NavigationPage.SetHasNavigationBar(this, false);
      // On iPhone X the top safe inset is zeroed and the bottom one is fixed at 20, and a 40-unit
      // spacer stands in for the top. Other iOS devices get a 20-unit spacer. On other platforms
      // the spacer is hidden.
      if (Device.RuntimePlatform == Device.iOS)
        if (App.IsIphoneX) {
          var safeInsets = this.On<iOS>().SafeAreaInsets();
          safeInsets.Bottom = 20;
          safeInsets.Top = 0;
          Padding = safeInsets;
          TopBarSpaceHeight = 40;
          TopBarSpaceVisibility = true;
        } else {
          TopBarSpaceHeight = 20;
          TopBarSpaceVisibility = true;
        }
      else
        TopBarSpaceVisibility = false;

      FirstButtonCommand = new Command(OnBackAction);
      TopBarSpaceColor = GeneralUtils.ChangeTopBarBackground();
      TopBarColor = GeneralUtils.ChangeTopBarBackground();

      DeliveryPointInfoLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;
      DeliveryPointInfoLabel.Text = DeliveryPoint.Name;

      // Checked is set before the handler is attached, so the initial value neither broadcasts
      // "MarkIssue" nor rebuilds markedIssues.
      SelectAllCheckBox.Checked = true;
      SelectAllCheckBox.CheckedChanged += SelectAllCheckBox_CheckedChanged;

      // Clearing the selection removes the highlight and lets the same row raise ItemSelected
      // again on its next tap.
      IssuesListView.ItemSelected += (senderSelected, eSelected) => {
        ((ListView) senderSelected).SelectedItem = null;
      };

      DeliveryButton.HeightRequest = 50;
      DeliveryButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
      DeliveryButton.BorderWidth = 10;
      DeliveryButton.CornerRadius = 1;
      DeliveryButton.FontSize = 18;
      DeliveryButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
      DeliveryButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;

      // The payload is an object array holding the issue ID at index 0 and a decimal quantity at
      // index 1. A payload of any other shape throws inside the try and is ignored. Only the first
      // issue with a matching ID is updated in each list.
      MessagingCenter.Subscribe<NonDeliveryIssueViewCell, object[]>(this, "IssueQuantityChanged", (sender, issueInfo) => {
        try {
          decimal quantity = (decimal) issueInfo[1];
          int issueId = (int) issueInfo[0];

          foreach (var item in Issues) {
            if (item.ID == issueId) {
              item.Quantity = quantity;
              break;
            }
          }

          for (int i = 0; i < markedIssues.Count; i++) {
            if (markedIssues[i].ID == issueId) {
              markedIssues[i].Quantity = quantity;
              break;
            }
          }
        } catch (Exception ex) { }
      }, null);

      // A removed quantity becomes 0, which the delivery check treats as missing because 0 is not
      // greater than 0.
      MessagingCenter.Subscribe<NonDeliveryIssueViewCell, int>(this, "IssueQuantityRemoved", (sender, issueId) => {
        try {
          foreach (var item in Issues) {
            if (item.ID == issueId) {
              item.Quantity = default(decimal);
              break;
            }
          }

          for (int i = 0; i < markedIssues.Count; i++) {
            if (markedIssues[i].ID == issueId) {
              markedIssues[i].Quantity = default(decimal);
              break;
            }
          }
        } catch (Exception ex) { }
      }, null);

      // The payload holds the issue ID at index 0 and the mark state as a bool at index 1. Marking
      // appends the matching Issue from Issues. Unmarking removes the first entry with that ID,
      // and an unknown ID changes nothing.
      MessagingCenter.Subscribe<NonDeliveryIssueViewCell, object[]>(this, "IssueMarked", (sender, issueMarkedInfo) => {
        bool isMarked = (bool) issueMarkedInfo[1];
        int issueId = (int) issueMarkedInfo[0];

        if (isMarked) {
          foreach (var item in Issues) {
            if (item.ID == issueId) {
              markedIssues.Add(item);
              break;
            }
          }
        } else {
          var itemIdx = -1;
          for (int i = 0; i < markedIssues.Count; i++) {
            if (markedIssues[i].ID == issueId) {
              itemIdx = i;
              break;
            }
          }

          if (itemIdx >= 0) {
            markedIssues.RemoveAt(itemIdx);
          }
        }

        // The checkbox mirrors whether every issue is marked. For example, with 3 issues and one
        // unmarked, the counts are 2 and 3, so it is unchecked. The handler is detached while
        // setting Checked so that this sync does not broadcast "MarkIssue" and reset every cell.
        if (markedIssues.Count == Issues.Count) {
          SelectAllCheckBox.CheckedChanged -= SelectAllCheckBox_CheckedChanged;
          SelectAllCheckBox.Checked = true;
          SelectAllCheckBox.CheckedChanged += SelectAllCheckBox_CheckedChanged;
        } else {
          SelectAllCheckBox.CheckedChanged -= SelectAllCheckBox_CheckedChanged;
          SelectAllCheckBox.Checked = false;
          SelectAllCheckBox.CheckedChanged += SelectAllCheckBox_CheckedChanged;
        }
      }, null);
    }

    /// <summary>
    /// Runs only on changes made with the handler attached, because the code's own updates to
    /// Checked detach it first. It tells every cell to take the new mark state, then rebuilds
    /// markedIssues: all issues when checked, empty when unchecked.
    /// </summary>
    void SelectAllCheckBox_CheckedChanged(object sender, System.EventArgs e) {
      MessagingCenter.Send<NonDeliveryIssuesPage, bool>(this, "MarkIssue", SelectAllCheckBox.Checked);

      markedIssues.Clear();

      if (SelectAllCheckBox.Checked == true) {
        foreach (var item in Issues) {
          markedIssues.Add(item);
        }
      }
    }

    protected override void OnAppearing() {
      base.OnAppearing();
      // Rebinding on each appearance recreates the cells from the current Issues list.
      RefreshIssuesList();
    }

    public void OnBackAction() {
      Navigation.PopAsync();
    }

    private void RefreshIssuesList() {
      // Assigning a new template and the ItemsSource makes the list view build fresh cells, which
      // is how a replaced Issues list gets shown.
      IssuesListView.ItemTemplate = new DataTemplate(typeof(NonDeliveryIssueViewCell));
      IssuesListView.ItemsSource = Issues;
    }

    private async void DeliveryButtonClicked(object sender, EventArgs args) {
      // With nothing marked, the method only shows the alert in the final else branch.
      if (markedIssues != null && markedIssues.Count > 0) {
        bool hasIssueWithoutQuantity = false;
        foreach (var issue in markedIssues) {
          // Quantity is compared with null, so it is nullable. A single marked issue whose
          // quantity is null or not positive blocks the whole delivery before anything is sent.
          if (issue.Quantity == null || !(issue.Quantity > 0)) {
            hasIssueWithoutQuantity = true;
            break;
          }
        }

        if (hasIssueWithoutQuantity) {
          await DisplayAlert("Atenção", "Para fazer a entrega, não pode haver ocorrências sem quantidade.", "Ok");
          return;
        }

        // The wait popup stays open through every network call and is closed with PopAllPopupAsync
        // in both result branches.
        var diagPopup = new WaitPopup("A efetuar registo de entrega em:\n" + DeliveryPoint.Name, false);
        await Navigation.PushPopupAsync(diagPopup);

        bool hadErrors = false;
        // Each marked issue is sent on its own call. A failure only sets hadErrors and does not
        // stop the loop, so a delivery can be partial. For example, with 3 marked issues where the
        // second fails, the first and third are still sent and the error alert is shown.
        foreach (var issue in markedIssues) {
          decimal issueQty = 0;
          if (issue.Quantity != null)
            issueQty = (decimal) issue.Quantity;
          if (!await StaticMethods.SetDelivered(issue.ID, issueQty, DeliveryPoint.QrCode)) {
            if (!hadErrors)
              hadErrors = true;
          }
        }

        // The list is reloaded whether or not errors occurred, so issues that were delivered drop
        // out either way. A failed reload leaves an empty list, not a null one.
        var nonDelIssues = await StaticMethods.GetNonDeliveredIssues(ConfigUtils.ReportID);
        Issues = nonDelIssues ?? new List<Issue>();
        // The reloaded cells all start marked, so the marked list starts again from the new list.
        markedIssues = Issues.ToList();

        // On success, if issues remain, the select-all box is re-checked without broadcasting and
        // the list is rebound. Otherwise the page navigates back to the root.
        if (!hadErrors) {
          await Navigation.PopAllPopupAsync();
          App.IsWaitPopupOpen = false;
          await DisplayAlert("Informação", "As ocorrências foram entregues com sucesso.", "Ok");
          if (Issues.Count > 0) {
            SelectAllCheckBox.CheckedChanged -= SelectAllCheckBox_CheckedChanged;
            SelectAllCheckBox.Checked = true;
            SelectAllCheckBox.CheckedChanged += SelectAllCheckBox_CheckedChanged;
            RefreshIssuesList();
          } else {
            await Navigation.PopToRootAsync();
          }
        } else {
          // On error the same quiet re-check and rebind happen, but the page stays open so the
          // user can try the remaining issues again.
          await Navigation.PopAllPopupAsync();
          App.IsWaitPopupOpen = false;
          await DisplayAlert("Atenção", "Ocorreu um erro ao tentar efetuar o registo de entrega. Tente outra vez por favor.",
            "Ok");
          SelectAllCheckBox.CheckedChanged -= SelectAllCheckBox_CheckedChanged;
          SelectAllCheckBox.Checked = true;
          SelectAllCheckBox.CheckedChanged += SelectAllCheckBox_CheckedChanged;
          RefreshIssuesList();
        }

      } else {
        await DisplayAlert("Atenção", "Tem de marcar ocorrências para poder entregar.", "Ok");
      }
    }
  }
}
