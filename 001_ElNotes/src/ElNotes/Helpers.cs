/*
 * Static WPF utilities: finding an open window by name, mapping a string to a function key,
 * searching the visual tree, and running a delegate inside a modal progress window.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;
namespace ElNotes
{
    public class Helpers
    {
        public static Window GetWindowRef(string WindowName)
        {
            Window CurrentWindow = null;
            foreach (Window item in Application.Current.Windows)
            {
                // The match ignores surrounding spaces and letter case. The first matching window
                // wins, and null is returned when none matches.
                if (item.Name.Trim().ToLower() == WindowName.Trim().ToLower())
                {
                    CurrentWindow = item;
                    break;
                }
            }
            return CurrentWindow;
        }
        public static Key GetKey(string keystring)
        {
            Key F = Key.NoName;
            if (String.IsNullOrEmpty(keystring))
            {
                return F;
            }
            // Only F7 through F24 are recognized, compared without regard to case. For example,
            // "f9" gives Key.F9, while "F5" or "Enter" give Key.NoName.
            for (Key i = Key.F7; i <= Key.F24; ++i)
            {
                if (String.Compare(keystring, i.ToString(), true) == 0)
                {
                    F = i;
                }
            }
            return F;
        }
        /// <summary>
        /// Get child nodes from main object.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // A lazy depth-first walk: each matching child is yielded before its own
                // descendants, and siblings are visited in child-index order.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// Get child nodes from main object.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Returns the first match in FindVisualChildren's depth-first order, or null if
            // nothing matches.
            foreach (childItem child in FindVisualChildren<childItem>(obj))
            {
                return child;
            }

            return null;
        }
        /// <summary>
        /// Run Collection Enumeration operation with ProgressBarWindow;
        /// </summary>
        public static object RunLongOperationWithProgressBar(string titleText, OperationDelegate deleg, object parameter = null)
        {
            ProgressWindow PWD = new ProgressWindow();
            PWD.Owner = Application.Current.MainWindow;
            PWD.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            PWD.MyDelegate = deleg;
            PWD.MyParam = parameter;
            PWD.Title = titleText;
            // ShowDialog blocks until the progress window closes, so Result is read only after the
            // operation finishes.
            PWD.ShowDialog();
            // A non-empty result message is shown over the reactivated main window, with the
            // "ProductID" application property as the caption.
            if (!string.IsNullOrEmpty(PWD.Result.ResultMessage))
            {
                Application.Current.MainWindow.Activate();
				MessageBox.Show(PWD.Result.ResultMessage, (String)Application.Current.Properties["ProductID"]);
            }
            return PWD.Result.ReturnedObject;
        }
    }
}
