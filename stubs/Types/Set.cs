// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A set that keeps insertion order; adding an item already present changes nothing.</summary>
    public class Set<T> : System.Collections.Generic.IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> items = new System.Collections.Generic.List<T>();
        private readonly System.Collections.Generic.HashSet<T> index = new System.Collections.Generic.HashSet<T>();

        public Set()
        {
        }

        public void Add(T item)
        {
            if (index.Add(item))
                items.Add(item);
        }

        public bool ContainsKey(T item) => index.Contains(item);

        public System.Collections.Generic.IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
