/*
 * Provides a message panel whose buttons are added at run time, one for each requested dialog
 * result. Clicking a button stores its result in Result and sets DialogResult on the window that
 * hosts the panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DialogResult = System.Windows.Forms.DialogResult;

namespace telrara.Controls.Dialogs
{
    /// <summary>
	/// Interaction logic for CCustomDialog.xaml
	/// </summary>
	public partial class CCustomDialog : UserControl
    {
        List<DialogResult> _buttons = new List<DialogResult>();
        public string Message { get; set; }
        public DialogResult Result { get; set; }

        public CCustomDialog()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        public void addButton(DialogResult type)
        {
            // A result that has already been added is ignored, so each result has at most one
            // button; the text is "L_" plus the result name, for example "L_Yes".
            if (!_buttons.Contains(type))
            {
                _buttons.Add(type);
                Button b = new Button();
                b.Tag = type;
                b.Click += btn_Click;
                b.Content = "L_" + type.ToString();
                b.Width = 80;
                b.Margin = new Thickness(4, 0, 0, 0);
                buttonPanel.Children.Add(b);
            }
        }

        void btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if(btn != null)
            {
                // Assumes the control is the direct content of a Window; setting that window's
                // DialogResult closes it when it was opened with ShowDialog.
                Result = (DialogResult)btn.Tag;
                ((Window)Parent).DialogResult = true;
            }
        }
    }
    
}
