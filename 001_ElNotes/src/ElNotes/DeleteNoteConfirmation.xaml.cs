/*
 * A modal dialog confirming deletion of one or more notes. The message shown depends on how many
 * notes were selected. Yes closes with true and No or the cancel command closes with false; the
 * caller acts on the result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Documents;
using ELLocalization;
namespace ElNotes
{
    /// <summary>
    /// Interaction logic for DeleteNoteConfirmation.xaml
    /// </summary>
    public partial class DeleteNoteConfirmation : Window
    {
	MyLocalization LocalizationDictionary;
        public DeleteNoteConfirmation(IEnumerable<Note> selectedNotes)
        {
            InitializeComponent();
            LocalizationDictionary = (MyLocalization)System.Windows.Application.Current.Resources["LDict"];
            this.Title = LocalizationDictionary.Dict["DelNoteConfirmTitle"];
            // Copies the notes into an array once, so the count and the titles below come from the
            // same enumeration.
            Note[] MasS = selectedNotes.ToArray();
            // A single note has its title placed into the one-note message.
            if (MasS.Length == 1)
            {
                ConfText.Inlines.Add(new Run(string.Format(LocalizationDictionary.Dict["DelOneNoteConfirmMessageText"], MasS[0].Title)));
            }
            else if (MasS.Length<16)
            {
                ConfText.Inlines.Add(new Run(string.Format(LocalizationDictionary.Dict["DelManyNoteConfirmMessageText"], MasS.Length)));
                for (int i = 0; i < MasS.Length; i++)
                {
                    ConfText.Inlines.Add(new Run(Environment.NewLine));
                    ConfText.Inlines.Add(new Run(((selectedNotes.Count() == 1) ? "" : (i+1).ToString() +". ") + MasS[i].Title));
                }                 
            }
            else
            {
                // Sixteen or more notes show only the count, keeping the dialog to a bounded size.
                ConfText.Inlines.Add(new Run(string.Format(LocalizationDictionary.Dict["DelManyNoteConfirmMessageText"], MasS.Length)));
            }
        }

        private void CancelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Puts keyboard focus on the Yes button when the window opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            YesBtn.Focus();
        }
    }
}
