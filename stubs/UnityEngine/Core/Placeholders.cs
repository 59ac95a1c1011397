// Stand-in for the UnityEngine.Audio and UnityEngine.Serialization namespaces (Unity engine, not available here):
// src only has `using` directives for them, so each namespace holds one placeholder type.
using System;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; private set; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}
