/*
 * Moves a set of notes to a category picked in a modal dialog. The constructor takes the category
 * list and the current category from the view model and preselects one. If the current category
 * has Id 1, it picks the notes' shared category, or Id 2 when their categories differ; otherwise
 * it picks the current category itself. Confirming with an unchanged Id just closes the dialog.
 * Otherwise each note's category is reassigned and the whole batch goes once to the view model's
 * UpdateNotes. On load, the preselected entry is scrolled into view and focused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ELLocalization;

namespace ElNotes
{
    public partial class ChangeCategoryWindow
    {

        // Свойства

        private MyLocalization LDict;
        public IEnumerable<Category> FilteredCats { get; private set; }
        public Category OldCategory { get; private set; }
        public Category SelectedCategory { get; set; }
        public IEnumerable<Note> SelectedNotes { get; private set; }
        private readonly ViewModel vm;

        public ChangeCategoryWindow(ViewModel vm,IEnumerable<Note> notes)
        {

            InitializeComponent();
            DataContext = this;
            this.vm = vm;
            LDict = (MyLocalization)FindResource("LDict");
            SelectedNotes = notes;
            FilteredCats = vm.Categories_Filtered;
            OldCategory = vm.SelectedCategory;
            if (OldCategory.Id == 1)
            {
                // These First() calls throw unless notes is non-empty and a category with the
                // wanted Id exists in FilteredCats.
                if (notes.Count() == 1 || notes.All(n => n.NCategory.Id == notes.First().NCategory.Id))
                {
                  SelectedCategory =FilteredCats.First(c => c.Id == notes.First().NCategory.Id);  
                    return;
                }
                else
                {
                    SelectedCategory = FilteredCats.First(c => c.Id == 2);
                    return;
                }
            }
            SelectedCategory=FilteredCats.First(c => c.Id == OldCategory.Id);
        }

        // События

        private void ChangeNoteCategory(object c, RoutedEventArgs e)
        {
            // Ids are compared, not references, so picking the same category leaves the notes
            // untouched and skips UpdateNotes.
            if (OldCategory.Id == SelectedCategory.Id)
            {
                DialogResult = true;
                Close();
                return;
            }

            foreach (var n in SelectedNotes)
                n.NCategory = SelectedCategory;
            vm.UpdateNotes(SelectedNotes);
            DialogResult = true;
            Close();
        }

        private void Cancel_CommandBinding(object c, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ChangeCatWindow_OnLoaded(object c, RoutedEventArgs e)
        {
            // Forces layout so the list's item containers exist. ContainerFromItem returns null
            // for an item with no generated container, which is why the result is checked below.
            UpdateLayout();
            CatsList.ScrollIntoView(CatsList.SelectedItem);
            var item = CatsList.ItemContainerGenerator.ContainerFromItem(CatsList.SelectedItem) as IInputElement;
            if (item != null)
                Keyboard.Focus(item);
        }
    }
}
