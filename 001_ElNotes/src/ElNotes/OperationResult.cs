namespace ElNotes
{
    /// <summary>
    /// A long operation run by ProgressWindow; it gets ProgressWindow.MyParam.
    /// </summary>
    public delegate OperationResult OperationDelegate(object parameter);

    /// <summary>
    /// A non-empty ResultMessage is shown to the user by Helpers.RunLongOperationWithProgressBar.
    /// </summary>
    public class OperationResult
    {
        public string ResultMessage { get; set; }
        public object ReturnedObject { get; set; }
    }
}
