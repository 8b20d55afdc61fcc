/*
 * Declares DbTypeSelector as an empty subclass of the WPF Selector control.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using ELLocalization;
namespace CustomControls
{
    class DbTypeSelector:Selector
    {
    }
}
