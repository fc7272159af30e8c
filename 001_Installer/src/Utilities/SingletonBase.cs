/*
 * Gives a type one lazily created, shared instance through Instance, built with its parameterless
 * constructor under a lock. It also provides a helper that reads every public property of T to
 * force lazy values to be built.
 */
using System.Reflection;

namespace Installer.Utilities
{
    public class SingletonBase<T> where T : new()
    {
        private static readonly object Threadlock = new object();
        private static T _instance = default(T);

        public static T Instance
        {
            get
            {
                lock (Threadlock)
                {
                    return _instance ?? (_instance = new T());
                }
            }
        }

        public virtual void LoadAllProperties()
        {
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo p in properties)
            {
                p.GetValue(this); //Force the Instantiation
            }
        }
    }
}
