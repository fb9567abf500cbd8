using System;
using System.Collections;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class CompareTemplates : IComparer
    {
        public int Compare(Object x, Object y)
        {
            var xTemplate = x as ITemplate;
            var yTemplate = y as ITemplate;

            if ((null == xTemplate) || (null == yTemplate)) return 0;
            if (ReferenceEquals(xTemplate, yTemplate)) return 0;

            // Top-most templates sort ahead of all others; within each group they go by name,
            // ignoring case. Non-templates compare as equal.
            if (xTemplate.IsTopMost != yTemplate.IsTopMost) return xTemplate.IsTopMost ? -1 : 1;

            return String.Compare(xTemplate.Name, yTemplate.Name, true);
        }
    }
}
