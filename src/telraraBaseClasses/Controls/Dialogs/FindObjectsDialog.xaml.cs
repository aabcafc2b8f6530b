/*
 * Searches the model's visible objects by displayed name and steps through the matches. Changing
 * the text or an option only sets a flag; the next Find click or Return key press rebuilds the
 * sorted match list and selects its first entry, and further clicks move the selection on,
 * wrapping at the end. Each selection is passed to SelectObjectAction, and a double click selects
 * and closes.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Model;
using telrara.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CCommonFunctions = telrara.Common.CCommonFunctions;

namespace telrara.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for FindObjectsDialog.xaml
    /// </summary>
    public partial class FindObjectsDialog : Window
    {
        readonly IModel _model;
        readonly IEnumerable<IObject> _allObjects;
        /// <summary>
        /// Set by every text or option change and cleared after a search, so Find searches again
        /// only when the pattern or options have changed.
        /// </summary>
        bool isSearchPatternChanged = false;

        public Func<IObject, bool> Filter;
        /// <summary>
        /// By default a selection is sent on the message bus as an "Object" query; callers can
        /// replace this action or set it to null.
        /// </summary>
        public Action<IObject> SelectObjectAction = (IObject obj) => MessageBus.sendQuery(10, "Object", obj);
        public List<IObject> ResultObjects { get; protected set; } = new List<IObject>();

        private bool _IsWholeWord = false;
        public bool IsWholeWord
        {
            get => _IsWholeWord;
            set
            {
                isSearchPatternChanged = true;
                _IsWholeWord = value;
            }
        }

        private bool _IsCaseSensitive = false;
        public bool IsCaseSensitive
        {
            get => _IsCaseSensitive;
            set
            {
                isSearchPatternChanged = true;
                _IsCaseSensitive = value;
            }
        }

        public FindObjectsDialog(IModel model)
        {
            _model = model;
            // The Where is deferred, so the visibility check runs again on each search over the
            // collection fetched here.
            _allObjects = _model.getAllObjects().Where(o => o.isVisible());
            DataContext = this;

            InitializeComponent();

            Resources["UIScale"] = ConfigBus.UIScale;
        }

        private void BtnFind_Click(object sender, RoutedEventArgs e)
        {
            // A fresh search resets the selection to -1, so the step that follows always lands on
            // the first match.
            if (isSearchPatternChanged)
            {
                FindObjects();
                isSearchPatternChanged = false;
                SelectNextObject();
            }
            else
                SelectNextObject();
        }

        private void TbSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            isSearchPatternChanged = true;
        }

        private void FindObjects()
        {
            ResultObjects.Clear();
            lbResult.SelectedIndex = -1;

            // The pattern is lower-cased once here, and names are lower-cased by caseTransform, so
            // case-insensitive matching compares like with like; an empty or blank pattern leaves
            // no results.
            var searchPattern = IsCaseSensitive ? tbSearchText.Text : tbSearchText.Text.ToLower();

            if (string.IsNullOrWhiteSpace(searchPattern))
                return;

            Func<string, string> caseTransform;

            if (IsCaseSensitive)
                caseTransform = str => str;
            else
                caseTransform = str => str.ToLower();

            Func<string, bool> isMatch;

            // Whole word means the whole name must equal the pattern: "beam" matches "Beam" when
            // case-insensitive, but not "Beam 2". Otherwise a substring match is enough.
            if (IsWholeWord)
                isMatch = objName => string.Equals(caseTransform(objName), searchPattern);
            else
                isMatch = objName => caseTransform(objName).Contains(searchPattern);

            ResultObjects = _allObjects
                .Where(o => ((Filter == null) || Filter(o)) && isMatch(o.ObviousName))
                .ToList();

            ResultObjects.Sort(new CCommonFunctions.DefaultOrderedObjectsComparer<IObject>());
            lbResult.ItemsSource = ResultObjects;
        }

        private void SelectNextObject()
        {
            if (!ResultObjects.Any())
                return;

            // For three matches, the index moves -1→0→1→2, and at 2 the first test fails and the
            // second wraps it to 0.
            if (lbResult.SelectedIndex < lbResult.Items.Count - 1)
                lbResult.SelectedIndex++;
            else if (lbResult.SelectedIndex == ResultObjects.Count - 1)
            {
                lbResult.SelectedIndex = 0;
            }

            var obj = lbResult.SelectedValue as IObject;

            SelectObject(obj);

            lbResult.ScrollIntoView(obj);
        }

        private void SelectObject(IObject obj)
        {
            SelectObjectAction?.Invoke(obj);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void tbSearchText_KeyDown(object sender, KeyEventArgs e)
        {
            // Return acts as a Find click; the handler does not read its arguments, so nulls are
            // passed.
            if (e.Key == Key.Return)
                BtnFind_Click(null, null);
        }

        private void lbResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbResult.SelectedValue is IObject obj)
            {
                SelectObject(obj);
                Close();
            }
        }
    }
}
