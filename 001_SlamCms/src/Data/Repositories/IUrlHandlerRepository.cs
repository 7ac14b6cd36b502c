/*
 * Reads, saves and removes URL handlers, each addressed by its integer id.
 */
using System;
using System.Collections.Generic;

namespace SlamCms.Data.Repositories
{
    public interface IUrlHandlerRepository
    {
        IEnumerable<UrlHandler> GetAll();
        UrlHandler Get(Int32 urlHandlerId);
        void Save(UrlHandler urlHandler);
        void Remove(Int32 urlHandlerId);
    }
}
