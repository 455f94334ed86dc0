// Stand-in for Unity's AndroidJavaClass, the bridge to an Android device's Java classes. There
// is no device here: a class's static fields hold what the host set in Fields ("class.field"),
// or "unknown".
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        /// <summary>Not a Unity API: the device's static fields, for the host.</summary>
        public static readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        readonly string m_className;

        public AndroidJavaClass(string className)
        {
            m_className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            string value;
            return (T)(object)(Fields.TryGetValue(m_className + "." + fieldName, out value) ? value : "unknown");
        }
    }
}
