/*
 * Declares a collection of items keyed by a long user ID, with add, find, remove, re-insert,
 * first-node access and per-item actions.
 */
using System;
using System.Collections.Generic;

namespace CncElectron.Domain.IDomain
{
    public interface IUserCollection<T>
    {
        void Add(long userId, T item);
        bool Remove(long userId);
        T Find(long userId);
        LinkedListNode<T> GetFirst();
        void Reinsert(long userId);
        void DoForAllUsers(Action<T> action);
        int Count { get; }
        void Clear();
    }
}
