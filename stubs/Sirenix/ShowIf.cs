// Stand-in for Odin Inspector's ShowIf attribute (Sirenix.OdinInspector): an inspector hint that only records its condition.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition;

        public ShowIfAttribute(string condition) { Condition = condition; }
    }
}
