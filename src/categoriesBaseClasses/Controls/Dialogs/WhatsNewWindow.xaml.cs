using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using CefSharp;

using telrara.Buses;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;

using categories.BaseClasses;
using categories.Info;

namespace categories.Controls.Dialogs {
  public partial class WhatsNewWindow : Window {
    /// <summary>Ресурс с содержимым окна внутри сборки.</summary>
    private const string HtmlResourceName = "categories.Controls.Dialogs.Tips.WhatsNew.html";

    /// <summary>
    /// Width, height and their minimums come from XAML, so they are scaled after
    /// InitializeComponent; at UIScale 1.5 a width of 600 becomes 900.
    /// </summary>
    public WhatsNewWindow() {
      InitializeComponent();
      Owner = Application.Current.MainWindow;
      double scalingFactor = ConfigBus.UIScale;
      // Exposed as a resource so the XAML can scale its own elements by the same factor.
      Resources["UIScale"] = scalingFactor;
      Width *= scalingFactor;
      Height *= scalingFactor;
      MinWidth *= scalingFactor;
      MinHeight *= scalingFactor;
      // Hiding is remembered per version, so the box is ticked only while the stored version
      // matches the running one.
      chkDontShow.IsChecked = ConfigBus.getParameter<string>("WhatsNewHiddenVersion", "") == CurrentVersion;

      //Навигация браузера: кнопка-инструмент обрабатывается окном, ссылки открываются снаружи.
      webBrowser.RequestHandler = new WhatsNewBrowserRequestHandler(this);
      //Содержимое загружается из временного файла.
      webBrowser.Address = ExtractHtmlToTempFile();
    }

    /// <summary>
    /// Извлечь внутреннее содержимое окна во временный файл и вернуть его путь.
    /// </summary>
    private string ExtractHtmlToTempFile() {
      // If the copy throws an IOException, a file already at this path from an earlier run is
      // still shown; with no file the window falls back to a blank page.
      string path = TempFilesBus.GetTempFileName("FireCategoriesWhatsNew.html");
      try {
        using (Stream stream = typeof(WhatsNewWindow).Assembly.GetManifestResourceStream(HtmlResourceName)) {
          if (stream == null) {
            LogBus.Logger.Warn("Не найден ресурс окна «Что нового»: {0}", HtmlResourceName);
            return "about:blank";
          }
          using (FileStream file = File.Create(path)) {
            stream.CopyTo(file);
          }
        }
      } catch (IOException) {
        if (!File.Exists(path)) return "about:blank";
      }
      return path;
    }

    private void WebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e) {
      // Масштабирование браузера — после загрузки страницы, когда Chromium готов к командам.
      if (e.IsLoading) return;
      // Deferred through the dispatcher and skipped once the browser is disposed, since the window
      // may close before the callback runs. At UIScale 1.25 the zoom level is 1.0; at 1.0 it stays
      // 0.
      Dispatcher.InvokeAsync(() => {
        if (!webBrowser.IsDisposed)
          webBrowser.SetZoomLevel((ConfigBus.UIScale - 1) * 4);
      });
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
      // Marking the event handled keeps the window itself from navigating to the link.
      ShellBus.OpenUrl(e.Uri.AbsoluteUri);
      e.Handled = true;
    }

    /// <summary>
    /// Запустить инструмент добавления помещения по описанию с помощью кнопки из окна «Что нового».
    /// </summary>
    public void OnTryRoomFromDescription() {
      //Окно «Что нового» закрывается до запуска инструмента.
      Close();
      IObject parentObject = null;
      IObject selectedObject = ParameterBus.getParameter<IModel>("Model")?.Cursor?.Object;
      IBuilding selectedBuilding = selectedObject?.getObjectCast<IBuilding>();
      // Only an enabled building counts, and the block cast of it becomes the parent; if either
      // check fails the user gets the hint instead of the query.
      if (selectedBuilding != null && selectedBuilding.IsEnabled)
        parentObject = selectedObject.getObjectCast<IBlock>();
      if (parentObject == null) {
        MessageBox.Show(Application.Current.MainWindow,
          "Сначала выберите здание в дереве проекта, затем запустите инструмент: «Проект → Добавить помещение по описанию».",
          ParameterBus.getParameter<string>("ProgramShortName", "FireCategories"), MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }
      MessageBus.sendQuery(new CQuery((int)CategoriesQueryCode.CREATE_ROOM_FROM_DESCRIPTION, "ParentBlock", parentObject));
    }

    /// <summary>
    /// Текущая версия программы для сравнения со скрытой версией: новый выпуск всегда показывается, а
    /// после обновления прежнее решение о скрытии не действует.
    /// </summary>
    private static string CurrentVersion {
      get => ParameterBus.getParameter<string>("ProgramVersionString", "");
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e) {
      CheckBox checkBox = (CheckBox) sender;
      ConfigBus.setParameter("WhatsNewHiddenVersion", checkBox.IsChecked.GetValueOrDefault() ? CurrentVersion : "");
    }
  }
}
