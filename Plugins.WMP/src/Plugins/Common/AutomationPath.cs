using System;
using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>
    /// One step of an automation path: the element of this control type.
    /// </summary>
    public class AutomationNodeRule
    {
        public ControlType ControlType { get; }

        public AutomationNodeRule(ControlType controlType)
        {
            ControlType = controlType;
        }
    }

    /// <summary>
    /// Follows the rules in order from a window's automation element, each step taking the first
    /// child (or, with searchDescendants, the first descendant) of the rule's control type.
    /// </summary>
    public class AutomationPath
    {
        private readonly AutomationNodeRule[] _rules;
        private readonly bool _searchDescendants;

        public AutomationPath(AutomationNodeRule[] rules, bool searchDescendants)
        {
            _rules = rules;
            _searchDescendants = searchDescendants;
        }

        /// <summary>
        /// The text of the element the path ends on, or null when a step finds nothing.
        /// </summary>
        public string GetText(IntPtr windowHandle)
        {
            var element = AutomationElement.FromHandle(windowHandle);
            foreach (var rule in _rules)
            {
                element = element.FindFirst(_searchDescendants ? TreeScope.Descendants : TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, rule.ControlType));
                if (element == null)
                    return null;
            }
            return element.Current.Name;
        }
    }
}
