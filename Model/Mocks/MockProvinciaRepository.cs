/*
 * Serves a fixed list of provinces that is built once, when the class is first used. All instances
 * share that list.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;

namespace Model.Mocks
{
    /// <summary>
    /// The seven provinces of Costa Rica, keyed by the code Empresa.Provincia stores.
    /// </summary>
    public class MockProvinciaRepository : IProvinciaRepository
    {
        /// <summary>
        /// Codes follow array position plus one, so San José is 1 and Limón is 7.
        /// </summary>
        private static readonly List<Provincia> provincias = new[]
        {
            "San José", "Alajuela", "Cartago", "Heredia", "Guanacaste", "Puntarenas", "Limón"
        }.Select((nombre, i) => new Provincia { Codigo = i + 1, Nombre = nombre }).ToList();

        public IEnumerable<Provincia> getAll()
        {
            return provincias;
        }

        public Provincia search(int codigo)
        {
            // Any code outside 1 to 7 gives null.
            return provincias.FirstOrDefault(p => p.Codigo == codigo);
        }
    }
}
