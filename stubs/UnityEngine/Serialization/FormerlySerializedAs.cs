// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (headless): the scripts only import the namespace.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
    }
}
