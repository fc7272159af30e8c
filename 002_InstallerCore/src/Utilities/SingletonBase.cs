using System;
using System.Reflection;

namespace Installer.Core.Utilities
{
    /// <summary>
    /// Class that is intended for creating singletons.
    /// </summary>
    /// <typeparam name="T">Class to be a singleton.</typeparam>
    public class SingletonBase<T> where T : new()
    {
        private static readonly object Threadlock = new();
        private static T _instance = default;

        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        public static T Instance
        {
            get
            {
                // The instance is created lazily under a lock, so concurrent first calls still
                // produce only one instance.
                lock (Threadlock)
                    return _instance ??= Activator.CreateInstance<T>();
            }
        }

        /// <summary>
        /// Loads all properties of the singleton instance.
        /// </summary>
        public virtual void LoadAllProperties()
        {
            // Reads every public property once, so lazily built getters are evaluated ahead of
            // time; the values that come back are discarded.
            foreach (var property in typeof(T).GetProperties())
                property.GetValue(this);
        }
    }
}
