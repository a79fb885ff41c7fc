// Stand-in for Odin Serializer (Sirenix.Serialization): the attribute that marks a field for Odin's serializer.
using System;

namespace Sirenix.Serialization
{
    /// <summary>Marks a field or property to be serialized by Odin even where Unity would not.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }
}
