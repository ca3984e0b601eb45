// Stand-in for WPF's UIAutomationClient, which Mono lacks: every lookup fails as it can on
// Windows, with ElementNotAvailableException, so JallaRex falls back to its window-based paths.
namespace System.Windows.Automation
{
    public class Condition { }

    public class PropertyCondition : Condition
    {
        public PropertyCondition(AutomationProperty property, object value) { }
    }

    public sealed class AutomationElement
    {
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty();

        public struct AutomationElementInformation
        {
            public string AutomationId { get { throw new ElementNotAvailableException(); } }
            public ControlType ControlType { get { throw new ElementNotAvailableException(); } }
            public int ProcessId { get { throw new ElementNotAvailableException(); } }
            public bool IsEnabled { get { throw new ElementNotAvailableException(); } }
        }

        AutomationElement() { }

        public static bool operator ==(AutomationElement left, AutomationElement right) { return ReferenceEquals(left, right); }
        public static bool operator !=(AutomationElement left, AutomationElement right) { return !ReferenceEquals(left, right); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return 0; }

        public static AutomationElement FromHandle(IntPtr hwnd) { throw new ElementNotAvailableException(); }
        public static AutomationElement FromPoint(System.Windows.Point pt) { throw new ElementNotAvailableException(); }
        public AutomationElementInformation Current { get { throw new ElementNotAvailableException(); } }
        public AutomationElement FindFirst(TreeScope scope, Condition condition) { throw new ElementNotAvailableException(); }
        public int[] GetRuntimeId() { throw new ElementNotAvailableException(); }
        public object GetCurrentPattern(AutomationPattern pattern) { throw new ElementNotAvailableException(); }
        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject) { throw new ElementNotAvailableException(); }
    }

    public class InvokePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        InvokePattern() { }

        public void Invoke() { throw new ElementNotAvailableException(); }
    }
}
