using System;
using System.Windows;

using CefSharp;
using CefSharp.Handler;

using telrara.Buses;

namespace categories.Controls.Dialogs {
  /// <summary>
  /// Обработчик навигации во встроенном браузере окна «Что нового»: ссылки http(s) открываются
  /// во внешнем браузере, а служебный адрес «app://try-room-from-description» (кнопка) запускает
  /// инструмент добавления помещения по описанию.
  /// </summary>
  internal class WhatsNewBrowserRequestHandler : RequestHandler {
    public const string TryRoomFromDescriptionUrl = "app://try-room-from-description";
    private readonly WhatsNewWindow _window;

    public WhatsNewBrowserRequestHandler(WhatsNewWindow window) {
      _window = window;
    }

    protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect) {
      string url = request.Url;
      // A prefix match also catches the address with any trailing query. Returning true cancels
      // the navigation.
      if (url.StartsWith(TryRoomFromDescriptionUrl)) {
        // Запуск инструмента передаётся в поток пользовательского интерфейса.
        Application.Current.Dispatcher.InvokeAsync(() => _window.OnTryRoomFromDescription());
        return true;
      }
      //Ссылки http(s) открываются во внешнем браузере.
      if (url.StartsWith("http")) {
        ShellBus.OpenUrl(url);
        return true;
      }
      // Other addresses, including non-http schemes, load inside the embedded browser.
      return false;
    }
  }
}
