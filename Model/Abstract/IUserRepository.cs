/*
 * Stores, updates and removes users, and exposes all of them.
 */
using System.Collections.Generic;
using Model.Entities;

namespace Model.Abstract
{
    public interface IUserRepository
    {
        IEnumerable<User> Users { get; }
        void save(User user);
        void update(User user);
        void remove(User user);
    }
}
