/*
 * Lookups over the address and company-type catalogs. Each repository lists all entries or finds
 * one entry by its code. The code is a string for company types and an integer for provinces and
 * cantons.
 */
using System.Collections.Generic;
using Model.Entities;

namespace Model.Abstract
{
    public interface ITipoEmpresaRepository
    {
        IEnumerable<TipoEmpresa> getAll();
        /// <summary>
        /// The company type's code is text. The two catalogs below use integer codes.
        /// </summary>
        TipoEmpresa search(string codigo);
    }

    public interface IProvinciaRepository
    {
        IEnumerable<Provincia> getAll();
        Provincia search(int codigo);
    }

    public interface ICantonRepository
    {
        IEnumerable<Canton> getAll();
        Canton search(int codigo);
    }

    public interface IFormaPagoRepository { }
    public interface IMetodoPagoRepository { }
    public interface ICondicionPagoRepository { }
    public interface IMonedaRepository { }
    public interface ILanguageRepository { }
    public interface ITipoUnidadAddendaRepository { }
    public interface ITipoUnidadMedidaAddendaRepository { }
    public interface ITipoTaxAddendaRepository { }
    public interface ITaxCategoryAddendaRepository { }
}
