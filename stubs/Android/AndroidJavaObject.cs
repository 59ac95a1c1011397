// Stand-in for UnityEngine.AndroidJavaObject (Unity's Android Java interop, not available here): a Java object that
// answers the few calls the game makes. The activity (AndroidHelper.GetUnityActivity) answers "getIntent" with the
// intent; the intent answers "getIntExtra"(name, default) with the host's extra (AndroidHelper.HostSetIntExtra) or the
// default. Any other call gives a blank AndroidJavaObject when one is asked for, else default(T).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public const string kActivityClass = "com.unity3d.player.UnityPlayerActivity";
        public const string kIntentClass = "android.content.Intent";

        public string m_className;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            object result = null;
            if (m_className == kActivityClass && methodName == "getIntent")
            {
                result = new AndroidJavaObject(kIntentClass);
            }
            else if (m_className == kIntentClass && methodName == "getIntExtra" && args != null && args.Length >= 2)
            {
                result = AndroidHelper.HostGetIntExtra((string)args[0], Convert.ToInt32(args[1]));
            }
            else if (typeof(T) == typeof(AndroidJavaObject))
            {
                result = new AndroidJavaObject("java.lang.Object");
            }
            if (result is T)
            {
                return (T)result;
            }
            return default(T);
        }

        public void Dispose()
        {
        }
    }
}
