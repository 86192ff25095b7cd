using System;
using System.Collections.Generic;
using Model.Entities;

namespace Model.Abstract
{
    public interface IRegistroHistorialRepository
    {
        /// <summary>
        /// Whether a document issued from the QuickBooks transaction txnId is in the history.
        /// </summary>
        bool exist(string txnId);
        /// <summary>
        /// Whether the document with this Clave, from this issuer (its identification),
        /// was answered already.
        /// </summary>
        bool exist(string clave, string emisor);
        void update(RegistroHistorial registro);
        bool remove(RegistroHistorial registro);
        IEnumerable<RegistroHistorial> getAll();
        IEnumerable<RegistroHistorial> getBy(DateTime from, DateTime to);
        IEnumerable<RegistroHistorial> getBy(string text);
        IEnumerable<RegistroHistorial> getByTipo(string tipoDocumento);
    }
}
