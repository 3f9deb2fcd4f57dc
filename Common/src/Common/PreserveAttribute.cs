using System;

namespace Common
{
    /// <summary>
    /// Marks a type whose members are reached only by reflection (JSON), so a linker keeps them.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
