// Stand-in for the host's Soneta.Tools: plain helpers written from how the add-on uses them.
namespace Soneta.Tools
{
    /// <summary>Conditions evaluated against an object.</summary>
    public static class Bool
    {
        /// <summary>One condition on an object.</summary>
        public class Item
        {
            public Item(System.Func<object, bool> condition)
            {
                Condition = condition;
            }

            public System.Func<object, bool> Condition { get; }
        }

        /// <summary>True when every condition holds for the object (no conditions: true).
        /// A null item or a null condition counts as holding.</summary>
        public static bool Evaluate(object obj, Item[] conditions)
        {
            if (conditions == null)
                return true;
            foreach (Item item in conditions)
                if (item != null && item.Condition != null && !item.Condition(obj))
                    return false;
            return true;
        }
    }
}
