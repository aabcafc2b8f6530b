/*
 * Lets the user pick an existing composite loading for a container, or a trailing create entry,
 * and edit the container's Quantity in the same window. GetSelected shows the dialog modally. On
 * OK it returns the chosen loading, or creates a new one under the model's loading manager,
 * creating that manager too if the model has none. The constructor sorts the candidates and, when
 * the container yields a loading of its own, drops every loading whose nested containers lead back
 * to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using categories.BaseClasses;
using categories.Properties;
using telrara.Buses;
using telrara.Exceptions;
using telrara.Objects;

namespace categories.Controls.Dialogs {
  public partial class SelectCompositeLoadingDialog : Window {
    public static bool GetSelected(ICompositeLoadingContainer loadingContainer, out ICompositeLoading compositeLoading) {
      var dlg = new SelectCompositeLoadingDialog(loadingContainer) { Owner = Application.Current?.MainWindow };
      if (dlg.ShowDialog() == true) {
        // Any item that is not a loading, i.e. the trailing create entry or no selection, falls
        // through to creating a new loading.
        if (dlg.cbLoadings.SelectedItem is ICompositeLoading item) compositeLoading = item;
        else {
          IObject loadingManager = loadingContainer.Model.getFirstObject<ICompositeLoadingManager>() ??
                                   Utils.CreateObject("CCompositeLoadingManager");
          compositeLoading = Utils.CreateObject("CCompositeLoading", loadingManager) as ICompositeLoading;
        }
        return true;
      } else {
        compositeLoading = null;
        return false;
      }
    }
    public List<object> AvailableLoadings { get; private set; }

    private SelectCompositeLoadingDialog(ICompositeLoadingContainer loadingContainer) {
      AvailableLoadings = new List<object>();
      var loadingManager = loadingContainer.Model.getFirstObject<ICompositeLoadingManager>();
      if (loadingManager != null) {
        // OrderBy is deferred; the sorted sequence is enumerated once in whichever branch runs.
        var loadings = loadingManager.getChildsCast<ICompositeLoading>().OrderBy(x => x, CategoriesObjectComparer.GetInstance());
        var cycleLoading = loadingContainer.getObjectCast<ICompositeLoading>();
        if (cycleLoading != null) {
          //Исключим выбор начального ГРАФаСЛ если надо избежать циклической связи.
          foreach (var loading in loadings) {
            // Only loadings that cannot reach the container's own loading remain selectable.
            if (!IsHaveCyclicLink(loading, cycleLoading))
              AvailableLoadings.Add(loading);
          }
        }
        else AvailableLoadings.AddRange(loadings);
      }
      // Added after sorting so the create entry always sits last.
      AvailableLoadings.Add(new Failure<string>(Properties.Resources.Create));
      InitializeComponent();
      QuantityPropertyEditor.LinkedProperty = loadingContainer.getProperty("Quantity");
      QuantityPropertyEditor.propName.Margin = new Thickness(0, 0, 16, 0);
      DataContext = this;
    }
    private bool IsHaveCyclicLink(ICompositeLoading compositeLoading, ICompositeLoading cycleRoot) {
      // Recursive walk: if A holds a container pointing to B, and B one pointing to root C, then A
      // is reported as cyclic.
      if (ReferenceEquals(compositeLoading, cycleRoot)) return true;
      var childLoadings = compositeLoading.getChildsCast<ICompositeLoadingContainer>();
      foreach (var childLoadingContainer in childLoadings) {
        // Containers with no loading assigned end that branch of the walk.
        if (childLoadingContainer.CompositeLoading == null) continue;
        else if (IsHaveCyclicLink(childLoadingContainer.CompositeLoading, cycleRoot)) return true;
      }
      return false;
    }
    private void Window_Loaded(object sender, RoutedEventArgs e) {
      Resources["UIScale"] = ConfigBus.UIScale;
      // The XAML minimum width is scaled each time the window loads.
      MinWidth *= ConfigBus.UIScale;
    }
    private void BtnOK_Click(object sender, RoutedEventArgs e) { DialogResult = true; Close(); }
    /// <summary>
    /// Closing without setting DialogResult makes ShowDialog return false, so GetSelected returns
    /// false with a null loading.
    /// </summary>
    private void BtnCancel_Click(object sender, RoutedEventArgs e) { Close(); }
  }
}
