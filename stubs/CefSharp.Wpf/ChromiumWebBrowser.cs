// Stand-in for CefSharp.Wpf (browser): no page is drawn; the control keeps the address, lets the request handler cancel it and reports loading.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp
{
    public interface IWebBrowser { }
    public interface IBrowser { }
    public interface IFrame { }
    public interface IRequest { string Url { get; } }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading) { IsLoading = isLoading; }
        public bool IsLoading { get; }
    }

    public static class WebBrowserExtensions
    {
        // Масштаб страницы: заменитель страницу не рисует, масштабировать нечего
        public static void SetZoomLevel(this IWebBrowser browser, double zoomLevel) { }
    }
}

namespace CefSharp.Handler
{
    public class RequestHandler
    {
        // true - переход отменён
        protected internal virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect) { return false; }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IDisposable
    {
        private string _address;

        public Handler.RequestHandler RequestHandler { get; set; }
        public bool IsDisposed { get; private set; }
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                var handler = RequestHandler;
                // как в браузере: переход и события загрузки идут в другом потоке
                Task.Run(() =>
                {
                    if (IsDisposed || handler?.OnBeforeBrowse(this, null, null, new Request(value), false, false) == true)
                        return;
                    LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
                    LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
                });
            }
        }

        public void Dispose() { IsDisposed = true; }

        private sealed class Request : IRequest
        {
            public Request(string url) { Url = url; }
            public string Url { get; }
        }
    }
}
