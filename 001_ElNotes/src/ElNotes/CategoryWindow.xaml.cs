/*
 * Checks a category title typed into a modal dialog and writes it to the bound Category only if it
 * passes. The text is trimmed, then rejected if it equals any supplied title ignoring case, is
 * longer than 100 characters, or is empty. Each rejection shows a localized warning and refocuses
 * the text box. Setting DialogResult closes the dialog: true after a save, false from either
 * cancel path.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELLocalization;

namespace ElNotes
{
    public partial class CategoryWindow
    {
        private MyLocalization _LDict;
        private string[] checkList;

        public CategoryWindow(Category cat, string[] checklist)
        {
            InitializeComponent();
            checkList = checklist;
            DataContext = cat;
            _LDict = (MyLocalization)Application.Current.Resources["LDict"];
        }
        private void SaveCategoryBtn_Click(object c, RoutedEventArgs e)
        {
            var newTitle = CatTitleTB.Text.Trim();
            // Ignores case: with "Work" in the list, "  WORK " trims to "WORK" and is rejected.
            if (checkList.Any(t => string.Compare(newTitle, t, true) == 0))
            {
                MessageBox.Show(_LDict.Dict["CatTitleAlredyExistsMessageText"], "", MessageBoxButton.OK, MessageBoxImage.Warning);
                Keyboard.Focus(CatTitleTB);
                return;
            }
            // Length is counted after trimming, so 100 characters pass and 101 fail.
            if (newTitle.Length > 100)
            {
                MessageBox.Show(_LDict.Dict["CatTitleIsTooLongMessageText"], "", MessageBoxButton.OK, MessageBoxImage.Warning);
                Keyboard.Focus(CatTitleTB);
                return;
            }
            if (newTitle.Length == 0)
            {
                MessageBox.Show(_LDict.Dict["EmptyCatTitleMessageText"], "", MessageBoxButton.OK, MessageBoxImage.Warning);
                Keyboard.Focus(CatTitleTB);
                return;

            }
            ((Category) DataContext).Title = newTitle;
            DialogResult = true;
        }

        private void CancelCategoryBtn_Click(object c, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void Cancel_CommandBinding(object c, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
