/*
 * Does the same job as the plain custom dialog, a message panel with buttons added at run time for
 * each dialog result, but lets the caller choose each button's text. Clicking a button stores its
 * result in Result and sets DialogResult on the hosting window.
 */
using telrara.Properties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DialogResult = System.Windows.Forms.DialogResult;

namespace telrara.Controls.Dialogs
{
    /// <summary>
	/// Interaction logic for CCustomScrollingDialog.xaml
	/// </summary>
	public partial class CCustomScrollingDialog : UserControl
    {
        List<DialogResult> _buttons = new List<DialogResult>();
        public string Message { get; set; }
        public DialogResult Result { get; set; }

        public CCustomScrollingDialog()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// Duplicate results are skipped. With the marker flag on, the text is the literal string
        /// "{x:Static telraraRes:Resources.}" followed by the result name, for example "{x:Static
        /// telraraRes:Resources.}Cancel". With the flag off, display_text is used, and if it is
        /// empty the button has no text.
        /// </summary>
        public void addButton(DialogResult type, bool add_licalize_marker = true, string display_text = "")
        {
            if (!_buttons.Contains(type))
            {
                _buttons.Add(type);
                Button b = new Button();
                b.Tag = type;
                b.Click += btn_Click;
                if (add_licalize_marker)
                {
                    b.Content = "{x:Static telraraRes:Resources.}" + type.ToString();
                }
                else
                {
                    if(!string.IsNullOrEmpty(display_text))
                    {
                        b.Content = display_text;
                    }
                }
                
                b.Width = 80;
                b.Margin = new Thickness(4, 0, 0, 0);
                buttonPanel.Children.Add(b);
            }
        }

        void btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // The control must be the direct content of a Window; setting DialogResult closes
                // it when it was shown modally.
                Result = (DialogResult)btn.Tag;
                ((Window)Parent).DialogResult = true;
            }
        }
    }

}
