/*
 * Any navigation whose URL starts with "http", which includes "https", is cancelled in the
 * embedded browser and passed to ShellBus.OpenUrl instead. All other navigations proceed normally.
 */
using System;

namespace categories.Controls.Single.Dialogs
{
    internal class DBBrowserRequestHandler : CefSharp.Handler.RequestHandler
    {
        protected override bool OnBeforeBrowse(CefSharp.IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IRequest request, bool userGesture, bool isRedirect)
        {
            if (IsNeedHandleProgrammatically(request.Url))
            {
                HandleLinkProgrammatically(request.Url);
                return true; //Cancel the request.
            }
            return false; // Default handling
        }


        private bool IsNeedHandleProgrammatically(string url)
        {
            return url.StartsWith("http");
        }

        private void HandleLinkProgrammatically(string url)
        {
            telrara.Buses.ShellBus.OpenUrl(url);
        }
    }
}
