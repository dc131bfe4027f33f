/*
 * Stores users in a dictionary keyed by user id, so lookups and removals go by id and enumeration
 * follows whatever order the dictionary yields.
 */
using System;
using System.Collections.Generic;
using CncElectron.Domain.IDomain;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// A collection of users with no innate order.
    /// </summary>
    /// <typeparam name="T">The class type of the items in the collection.</typeparam>
    public class UnsortedUserCollection<T> : IUserCollection<T>
    {
        private Dictionary<long, T> dictionary = new Dictionary<long, T>();

        public int Count { get { return dictionary.Count; } }

        public void Add(long userId, T item)
        {
            // A second Add for the same id keeps the first item and discards the new one instead
            // of throwing.
            if (dictionary.ContainsKey(userId))
                return;

            dictionary.Add(userId, item);
        }

        public void Clear() => dictionary.Clear();

        public void DoForAllUsers(Action<T> action)
        {
            // The action must not add or remove users, because changing the dictionary during this
            // loop throws InvalidOperationException.
            foreach (T item in dictionary.Values)
                action(item);
        }

        public T Find(long userId)
        {
            if (dictionary.TryGetValue(userId, out T user))
                return user;

            return default;
        }

        public LinkedListNode<T> GetFirst()
        {
            // With no order, there is no first node to return and no position to reinsert into.
            throw new NotSupportedException();
        }

        public void Reinsert(long userId)
        {
            throw new NotSupportedException();
        }

        public bool Remove(long userId)
        {
            return dictionary.Remove(userId);
        }
    }
}
