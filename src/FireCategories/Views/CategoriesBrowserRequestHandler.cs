using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;
using System.Threading.Tasks;
using System.Windows;
using System;
using CefSharp;
using CefSharp.Handler;

namespace categories.Views
{
    internal class CategoriesBrowserRequestHandler : RequestHandler
    {
        private readonly IModel _model;

        public CategoriesBrowserRequestHandler(IModel model)
        {
            _model = model;
        }

        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            if (IsNeedHandleProgrammatically(request.Url))
            {
                HandleLinkProgrammatically(request.Url).Wait();
                return true;
            }
            return false;
        }

        private bool IsNeedHandleProgrammatically(string url)
        {
            return url.StartsWith("app://");
        }

        private async Task HandleLinkProgrammatically(string url)
        {
            if (url.StartsWith("app://object/"))
            {
                string lst_arg = url.Substring("app://object/".Length);
                IObject? obj = _model.getObjectById(lst_arg);
                if (obj is not null)
                {
                    // The focus query is posted to the WPF application dispatcher so it runs on
                    // the UI thread.
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        MessageBus.sendQuery((int)QueryCode.FOCUS_OBJECT, "Object", obj);
                    });
                }
            }
        }
    }
}
