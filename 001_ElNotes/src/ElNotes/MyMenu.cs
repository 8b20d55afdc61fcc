/*
 * Makes a Menu report itself to UI automation through a MyMenuBarAutomationPeer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
namespace ElNotes
{
	public class MyMenu : Menu {
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new MyMenuBarAutomationPeer(this);
		}
	}
}
