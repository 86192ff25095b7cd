/*
 * Serves a fixed, shared list of four taxpayer identification types whose codes are two-character
 * strings.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;

namespace Model.Mocks
{
    /// <summary>
    /// The identification types of Costa Rica's taxpayers, keyed by the code Empresa.Tipo stores.
    /// </summary>
    public class MockTipoEmpresaRepository : ITipoEmpresaRepository
    {
        private static readonly List<TipoEmpresa> tipos = new List<TipoEmpresa>
        {
            new TipoEmpresa { Codigo = "01", Nombre = "Cédula Física" },
            new TipoEmpresa { Codigo = "02", Nombre = "Cédula Jurídica" },
            new TipoEmpresa { Codigo = "03", Nombre = "DIMEX" },
            new TipoEmpresa { Codigo = "04", Nombre = "NITE" }
        };

        public IEnumerable<TipoEmpresa> getAll()
        {
            return tipos;
        }

        public TipoEmpresa search(string codigo)
        {
            // The match is an exact ordinal string comparison. "02" finds Cédula Jurídica, while
            // "2", " 02" or null returns null.
            return tipos.FirstOrDefault(t => t.Codigo == codigo);
        }
    }
}
