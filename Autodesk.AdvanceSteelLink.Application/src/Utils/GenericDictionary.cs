using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class GenericDictionary
    {
        private Dictionary<Type, object> _dict = new Dictionary<Type, object>();

        /// <summary>
        /// Add an element to the Dictionary
        /// </summary>
        public void Add<T>(Type key, T value) where T : class
        {
            if (key == null || value == null)
            {
                return;
            }

            _dict.Add(key, value);
        }

        /// <summary>
        /// Gets an element from the Dictionary, if the key is not found in the dictionary, a new instance is return
        /// </summary>
        public T GetValue<T>(Type key) where T : class, new()
        {
            if (key == null)
            {
                return new T();
            }

            object obj = null;
            _dict.TryGetValue(key, out obj);
            if (obj is T)
            {
                return (T) obj;
            }

            return new T();
        }

        /// <summary>
        /// Determines if the Dictionary contains a key
        /// </summary>
        public bool ConstainsKey(Type key)
        {
            if (key == null)
            {
                return false;
            }

            return _dict.ContainsKey(key);
        }

        /// <summary>
        /// Clears the Dictionary
        /// </summary>
        public void Clear()
        {
            _dict.Clear();
        }
    }
}
