/*
 * A modal yes/no dialog confirming deletion of the SelectedCategory of the ViewModel in its
 * DataContext. Yes passes the checkbox state to DeleteConformed and closes with true; No or a
 * cancel command closes with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELLocalization;
namespace ElNotes
{
    /// <summary>
    /// Interaction logic for DeleteCategoryConfirmation.xaml
    /// </summary>
    public partial class DeleteCategoryConfirmation : Window
    {
        MyLocalization _Ldict;
        public DeleteCategoryConfirmation()
        {
            InitializeComponent();
            _Ldict = (MyLocalization)Application.Current.Resources["LDict"];
            this.Title = _Ldict.Dict["DelCatConfirmTitle"];
            // The message text is built only when DataContext changes, so the caller must set it
            // after construction. Each new value must be a ViewModel with a SelectedCategory, or
            // the handler throws.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DeleteCategoryConfirmation_DataContextChanged);
        }
        void DeleteCategoryConfirmation_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.ConfText.Text = _Ldict.Dict["DeleteCatConfirmText"] + " \"" + ((ViewModel)this.DataContext).SelectedCategory.Title + "\"";
        }

        private void NoBtnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void YesBnClick(object sender, RoutedEventArgs e)
        {
            ((ViewModel)this.DataContext).DeleteConformed(this.ConfCHB.IsChecked.Value);
            this.DialogResult = true;
        }

        /// <summary>
        /// Running the routed cancel command closes the dialog with false.
        /// </summary>
        private void CancelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
        }        
    }
}
