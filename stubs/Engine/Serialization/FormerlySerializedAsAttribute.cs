// Stand-in for UnityEngine.Serialization.FormerlySerializedAs: a field's earlier serialized name, which
// only the editor's deserialiser reads.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
