// Stand-in for the Java classes that the package reaches through the bridge (not Java's code):
// java.util.ArrayList with its iterator, and the Unity player's current activity, as far as they are called.
using System.Collections.Generic;

namespace java.util
{
    public class ArrayList
    {
        private readonly List<object> _items = new List<object>();

        public bool add(object item)
        {
            _items.Add(item);
            return true;
        }

        public object get(int index)
        {
            return _items[index];
        }

        public int size()
        {
            return _items.Count;
        }

        public Iterator iterator()
        {
            return new Iterator(_items);
        }
    }

    public class Iterator
    {
        private readonly List<object> _items;
        private int _next;

        internal Iterator(List<object> items)
        {
            _items = items;
        }

        public bool hasNext()
        {
            return _next < _items.Count;
        }

        public object next()
        {
            return _items[_next++];
        }
    }
}

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static readonly object currentActivity = new object();
    }
}
