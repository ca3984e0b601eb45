// Stand-in for WPF's UIAutomationTypes, which Mono lacks: the types JallaRex names, so that its
// automation code loads. Nothing here finds an element; see UIAutomationClient.cs.
namespace System.Windows.Automation
{
    public class ElementNotAvailableException : InvalidOperationException
    {
        public ElementNotAvailableException() : base("UI Automation is not available here.") { }
    }

    public enum TreeScope { Element = 1, Children = 2, Descendants = 4, Subtree = 7, Parent = 8, Ancestors = 16 }

    public class AutomationIdentifier { }

    public class AutomationProperty : AutomationIdentifier { }

    public class AutomationPattern : AutomationIdentifier { }

    public class ControlType : AutomationIdentifier
    {
        public static readonly ControlType Button = new ControlType();
    }
}
