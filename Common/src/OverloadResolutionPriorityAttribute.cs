namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Приоритет перегрузки при разрешении вызова (C# 13). В .NET Framework 4.8 этого атрибута нет,
    /// компилятор находит его по имени.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class OverloadResolutionPriorityAttribute : Attribute
    {
        public OverloadResolutionPriorityAttribute(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; }
    }
}
