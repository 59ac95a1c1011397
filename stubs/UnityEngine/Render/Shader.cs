// Stand-in for UnityEngine.Shader (Unity engine, not available here): a name only; Find gives a shader of that name.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        /// <summary>Host-facing: a blank shader with a name.</summary>
        public Shader(string name)
        {
            this.name = name;
        }

        public static Shader Find(string name)
        {
            return new Shader(name);
        }
    }
}
