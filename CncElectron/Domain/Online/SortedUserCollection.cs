using System;
using System.Collections.Generic;
using CncElectron.Domain.IDomain;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// A collection of users kept in the order of the comparison given at construction.
    /// </summary>
    /// <typeparam name="T">The class type of the items in the collection.</typeparam>
    public class SortedUserCollection<T> : IUserCollection<T>
    {
        public SortedUserCollection(Comparison<T> comparison)
        {
            this.comparison = comparison;
        }

        private readonly Comparison<T> comparison;

        private readonly LinkedList<T> linkedList = new LinkedList<T>();

        /// <summary>
        /// The node of each user id, so Find and Remove need no walk of the list.
        /// </summary>
        private readonly Dictionary<long, LinkedListNode<T>> dictionary = new Dictionary<long, LinkedListNode<T>>();

        public int Count { get { return dictionary.Count; } }

        public void Add(long userId, T item)
        {
            // A duplicate id is ignored, as in UnsortedUserCollection.
            if (dictionary.ContainsKey(userId))
                return;

            dictionary.Add(userId, Insert(item));
        }

        public void Clear()
        {
            linkedList.Clear();
            dictionary.Clear();
        }

        public void DoForAllUsers(Action<T> action)
        {
            foreach (T item in linkedList)
                action(item);
        }

        public T Find(long userId)
        {
            if (dictionary.TryGetValue(userId, out LinkedListNode<T> node))
                return node.Value;

            return default;
        }

        public LinkedListNode<T> GetFirst() => linkedList.First;

        /// <summary>
        /// Moves the user to the place its item now sorts to, after a change of what the comparison reads.
        /// </summary>
        public void Reinsert(long userId)
        {
            if (!dictionary.TryGetValue(userId, out LinkedListNode<T> node))
                return;

            linkedList.Remove(node);
            dictionary[userId] = Insert(node.Value);
        }

        public bool Remove(long userId)
        {
            if (!dictionary.TryGetValue(userId, out LinkedListNode<T> node))
                return false;

            linkedList.Remove(node);
            return dictionary.Remove(userId);
        }

        /// <summary>
        /// Puts the item before the first item that sorts after it.
        /// </summary>
        private LinkedListNode<T> Insert(T item)
        {
            for (LinkedListNode<T> node = linkedList.First; node != null; node = node.Next)
            {
                if (comparison(item, node.Value) < 0)
                    return linkedList.AddBefore(node, item);
            }

            return linkedList.AddLast(item);
        }
    }
}
