// Stands in for the WPF types that the linked files name, which Mono lacks: Note's Visibility and usings,
// and NoteDataService's MessageBox and Application. Nothing here is used by the tests themselves.
namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }

    public class Application { }

    public static class MessageBox
    {
        public static void Show(string messageBoxText) { }
    }
}

namespace System.Windows.Controls { }

namespace System.Windows.Controls.Primitives { }
