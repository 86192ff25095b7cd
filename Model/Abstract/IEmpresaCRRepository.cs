using System.Collections.Generic;
using Model.Entities;

namespace Model.Abstract
{
    public interface IEmpresaCRRepository
    {
        IEnumerable<Empresa> Empresas { get; }
        void save(Empresa empresa);
        void update(Empresa empresa);
        void remove(Empresa empresa);
        /// <summary>
        /// Re-reads the company from the database, dropping changes not saved.
        /// </summary>
        void refresh(Empresa empresa);
    }
}
