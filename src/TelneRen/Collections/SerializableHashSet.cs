using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelneRen.Collections
{
    // A HashSet that JsonUtility can write and read: the items go through a list.
    [Serializable]
    public class SerializableHashSet<T> : HashSet<T>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<T> items = new List<T>();

        public void OnBeforeSerialize()
        {
            items.Clear();
            items.AddRange(this);
        }

        public void OnAfterDeserialize()
        {
            Clear();
            UnionWith(items);
        }
    }
}
