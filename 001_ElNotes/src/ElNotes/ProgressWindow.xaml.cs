using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
namespace ElNotes
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public OperationDelegate MyDelegate;
        public object MyParam;
        public OperationResult Result;
        bool isDone;

        public ProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs MyDelegate(MyParam) on a background thread; when it ends, Result is set on the UI
        /// thread and the window closes. An exception becomes a Result carrying its message.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Thread worker = new Thread(() =>
            {
                OperationResult res;
                try
                {
                    res = MyDelegate(MyParam);
                }
                catch (Exception ex)
                {
                    res = new OperationResult { ResultMessage = ex.Message };
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Result = res;
                    isDone = true;
                    Close();
                }));
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// The window stays open until the operation has finished.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!isDone) e.Cancel = true;
        }
    }
}
