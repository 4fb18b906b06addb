// Stand-in for the Unity engine's UnityEngine.Serialization and UnityEngine.Playables namespaces:
// the project's files import them and use nothing from them.
namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.Playables
{
    public interface IPlayable { }
}
