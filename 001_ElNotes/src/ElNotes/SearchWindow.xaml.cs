/*
 * Find dialog for a host TextBox that searches forward from the end of its current selection and
 * selects the next match. When the case checkbox is ticked, both the text and the search string
 * are lowered before matching. The last search string is kept between calls, and editing it makes
 * the next search start over. When no match is left after the caret, the user is offered a wrap
 * back to the start. Closing the window only hides it, so the same instance can be reused through
 * SetSearchString and FindNext.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElNotes
{
    /// <summary>
    /// Логика взаимодействия для SearchWindow.xaml
    /// </summary>
    public partial class SearchWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The empty delegate means PropertyChanged is never null, so NotifyPropertyChanged can
        /// raise it without a check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }



        private ELLocalization.MyLocalization localDict;
        private TextBox tempTextBox;
        string tempSearchString = "";
        int tempSearchCaretLastIndex = -1;
        int tempSearchSelectLastlen = -1;
        int varTempTextBoxLenOffset;

        public SearchWindow(TextBox tb)
        {
            InitializeComponent();
            this.tempTextBox = tb; // отсончик для связи
            // The message texts used by FindNext are looked up in this dictionary, taken from the
            // application resource "LDict".
            this.localDict = (ELLocalization.MyLocalization)App.Current.Resources["LDict"];

            this.Closing += this.ExitSearchWindow;
            this.Activated += new EventHandler(this.SearchWindowActivated);

        }

        
        private void SearchWindowActivated(Object c, EventArgs e)
        {
            // Each activation puts the keyboard focus back in the search field.
            this.SearchTB.Focus(); // фокусировка на поле строки поиска
        }

        // скрываем окно вместо закрытия
        private void ExitSearchWindow(Object c, System.ComponentModel.CancelEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            // Cancelling keeps the window alive, so every Close call in this class only hides it.
            e.Cancel = true;
            // Hiding the dialog turns off the selection highlight that FindNext enabled while the
            // TextBox had no focus.
            this.tempTextBox.IsInactiveSelectionHighlightEnabled = false;
        }
        // применяем shortkey для закрытия окна поиска
        private void CancelButtonClick(Object c, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Both handlers call Close, which ExitSearchWindow turns into hiding the window.
        /// </summary>
        private void CancelButtonClick(Object c, RoutedEventArgs e)
        {
            this.Close();
        }

        public void ClearSearchKey() // сброс параметров поиска
        {
            this.tempSearchCaretLastIndex = -1;
            this.tempSearchSelectLastlen = -1;
            this.varTempTextBoxLenOffset = 0;
            this.SearchTB.Text = "";
        }
        //обработка события на кнопку поиска
        private void SearchBTNClick(Object c, RoutedEventArgs e)
        {
            // ищем след хит
            this.FindNext(true);

        }

        public void SetSearchString(string searchstr)
        {
            this.SearchTB.Text = searchstr;
        }

        /// <summary>
        /// When isActiveSearchVindow is true, the dialog hides after a hit and the highlight stays
        /// visible; otherwise the window is left as it is.
        /// </summary>
        public void FindNext(bool isActiveSearchVindow)
        {
            int curIndex;
            string secText, messageText;
            if (String.CompareOrdinal(this.tempSearchString, this.SearchTB.Text) != 0)
            { // строка поиска изменилась - сбрасываем к началу файла
                this.tempSearchCaretLastIndex = -1;
                this.tempSearchSelectLastlen = -1;
            }


            string tempSearchStr = this.SearchTB.Text;
            this.tempSearchString = this.IgnoreCaseCHB.IsChecked.Value == true ? this.SearchTB.Text.ToLower() : this.SearchTB.Text;

            // строка текста из окна
            secText = this.IgnoreCaseCHB.IsChecked.Value == true ? this.tempTextBox.Text.ToLower() : this.tempTextBox.Text;
            // The search starts after the selected match. For "abcabc" and "bc", a caret at 0
            // finds index 1; the next call starts at 1+2=3 and finds 4; the call after that starts
            // at 6 and gets -1.
            curIndex = secText.IndexOf(this.tempSearchString, this.tempTextBox.CaretIndex + this.tempTextBox.SelectedText.Length);

            // поиск строки в тексте
            if (secText.Contains(this.tempSearchString) == false)
            { // строка отсутствует - выходим
                MessageBox.Show(this.localDict.Dict["NoSearchResultsMsgText"], this.localDict.Dict["SearchWindowTitleText"], MessageBoxButton.OK, MessageBoxImage.Information);
                this.SearchTB.Text = tempSearchStr;
                return;
            }

            if (curIndex == -1)
            { // конец текста
                // Regex.Escape makes the search string match literally, so the count in the
                // message is the number of plain occurrences.
                messageText = string.Format(this.localDict.Dict["SearchCompletedMsgText"], new Regex(Regex.Escape(this.tempSearchString)).Matches(secText).Count);

                if (MessageBox.Show(messageText, this.localDict.Dict["SearchWindowTitleText"], MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    this.tempTextBox.CaretIndex = 0;
                    // With the caret moved to 0, the recursive call searches again from the start.
                    this.FindNext(isActiveSearchVindow);
                }
                else
                {
                    this.SearchTB.Text = tempSearchStr;
                    this.tempTextBox.Focus();
                }
                return;
            } // IF curIndex - конец текста

            // обработка найденой строки
            this.tempTextBox.Focus();
            this.tempTextBox.CaretIndex = curIndex;
            this.tempTextBox.Select(curIndex, this.tempSearchString.Length);
            if (isActiveSearchVindow)
            {
                // This keeps the found selection highlighted after focus moves away.
                this.tempTextBox.IsInactiveSelectionHighlightEnabled = true;
                this.Close();
            }
        }


    } // END Class 
} // END Namespace
