using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace ElNotes
{
    /// <summary>
    /// Reports the menu to screen readers as a menu bar.
    /// </summary>
    public class MyMenuBarAutomationPeer : MenuAutomationPeer
    {
        public MyMenuBarAutomationPeer(Menu owner) : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.MenuBar;
        }
    }
}
