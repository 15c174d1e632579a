// Stand-in for Zenject (dependency injection): the [Inject] attribute.
using System;

namespace Zenject
{
    /// <summary>Marks a field or property (private and inherited ones too) that the container fills.
    /// Optional: left as it is when the type is not bound, instead of an error.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }
    }

    /// <summary>Raised when a binding is missing, repeated or circular.</summary>
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }
}
