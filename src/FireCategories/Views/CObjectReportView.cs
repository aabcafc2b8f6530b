/*
 * Shows a LaTeX-based report preview for the selected object in an embedded Chromium browser. Each
 * refresh finds the nearest object up the parent chain that has LaTeX code. The .tex and .html
 * temp file names are keyed by a hash of that code. An existing HTML file is reused; otherwise a
 * CREATE_REPORT_PREVIEW query is sent to produce one.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using telrara.Utils;
using telrara.Views;
using categories.BaseClasses;
using categories.Info;
using CefSharp.Wpf;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace categories.Views
{
    public class CObjectReportView : CCursorView
    {
        protected ChromiumWebBrowser _webBrowser;

        public override void initialize()
        {
            base.initialize();
            addComponentName("webBrowser");
            MessageBus.subscribeToMessage((int)MessageCode.UPDATE_OBJECT_REPORT, OnUpdateMessage);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void linkWithControl(object control)
        {
            ChromiumWebBrowser? web_browser = control as ChromiumWebBrowser;
            if( web_browser is not null )
            {
                _webBrowser = web_browser;
                _webBrowser.RequestHandler = new CategoriesBrowserRequestHandler(_model);
            }
        }

        public override void update()
        {
            IObject? current_obj = getCurrentObject();
            // With no current object the method returns before touching the browser, so the
            // previous preview is left as it is.
            if( current_obj is null )
                return;

            IReportingObject? rep_obj = null;
            // Custom charts leave rep_obj null, which later hides the browser, so they never get a
            // report preview here.
            if( current_obj is not ICustomChart )
                rep_obj = current_obj.getObjectCast<IReportingObject>();

            string latex_code = string.Empty;
            if( rep_obj is not null )
            {
                latex_code = rep_obj.LatexCode;
                // Walks up the parents while the code is blank. It stops at the first non-blank
                // code or at a parent that is not an IReportingObject; in that second case the
                // browser is hidden.
                while( string.IsNullOrWhiteSpace(latex_code) )
                {
                    IReportingObject? rep_obj_parent = rep_obj.getParent() as IReportingObject;
                    if( rep_obj_parent is null )
                        break;
                    rep_obj = rep_obj_parent;
                    latex_code = rep_obj.LatexCode;
                }
            }

            _webBrowser?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                if( rep_obj is null || string.IsNullOrWhiteSpace(latex_code) )
                {
                    _webBrowser.Visibility = Visibility.Hidden;
                    return;
                }

                // Equal LaTeX gives equal file names: if the hash is 12345, the files are
                // 12345.tex and 12345.html.
                int hash = Math.Abs(latex_code.GetHashCode());
                string latex_path = TempFilesBus.GetTempFileName(String.Format("{0}.tex", hash));
                string html_path = TempFilesBus.GetTempFileName(String.Format("{0}.html", hash));

                // If the loaded page is already the file for this hash, nothing is reloaded or
                // regenerated, and the browser is only made visible.
                if( System.IO.Path.GetFileNameWithoutExtension(_webBrowser.Address) != hash.ToString() )
                {
                    if( File.Exists(html_path) )
                    {
                        _webBrowser.Address = html_path;
                    }
                    else
                    {
                        CQuery query = new CQuery((int)CategoriesQueryCode.CREATE_REPORT_PREVIEW);
                        query.setParameter("ReportingObject", rep_obj);
                        query.setParameter("LatexFileName", latex_path);
                        query.setParameter("HtmlFileName", html_path);

                        MessageBus.sendQuery(query);

                        // The result is checked as soon as sendQuery returns, so the preview has
                        // to be produced within that call. On failure the browser is hidden.
                        if( query.ResultCode == ResultCode.RESULT_SUCCESS )
                            _webBrowser.Address = html_path;
                        else
                        {
                            _webBrowser.Visibility = Visibility.Hidden;
                            return;
                        }  
                    }
                }

                _webBrowser.Visibility = Visibility.Visible;
            }));
        }

        public override void onCursorChanged()
        {
            update();
        }

        private void OnUpdateMessage(object? arg)
        {
            update();
        }
    }
}
