/*
 * Appends log entries and exposes all of them for reading.
 */
using System.Collections.Generic;
using Model.Entities;

namespace Model.Abstract
{
    public interface ILogRepository
    {
        IEnumerable<Log> Logs { get; }
        void save(Log log);
    }
}
