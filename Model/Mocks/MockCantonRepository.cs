/*
 * Serves a fixed in-memory list of cantons that is built once, when the class is first used. Both
 * methods read the same static list, so every instance shares it, and getAll hands out that list
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;

namespace Model.Mocks
{
    /// <summary>
    /// The cantons of Costa Rica, numbered inside their province as Empresa.Canton stores them;
    /// search gives the first canton with that number.
    /// </summary>
    public class MockCantonRepository : ICantonRepository
    {
        /// <summary>
        /// Each inner array is one province, in code order starting at 1. A name's position inside
        /// its array gives its canton code.
        /// </summary>
        private static readonly string[][] nombres =
        {
            new[] { "San José", "Escazú", "Desamparados", "Puriscal", "Tarrazú", "Aserrí", "Mora", "Goicoechea", "Santa Ana", "Alajuelita",
                    "Vázquez de Coronado", "Acosta", "Tibás", "Moravia", "Montes de Oca", "Turrubares", "Dota", "Curridabat", "Pérez Zeledón", "León Cortés Castro" },
            new[] { "Alajuela", "San Ramón", "Grecia", "San Mateo", "Atenas", "Naranjo", "Palmares", "Poás", "Orotina", "San Carlos",
                    "Zarcero", "Sarchí", "Upala", "Los Chiles", "Guatuso", "Río Cuarto" },
            new[] { "Cartago", "Paraíso", "La Unión", "Jiménez", "Turrialba", "Alvarado", "Oreamuno", "El Guarco" },
            new[] { "Heredia", "Barva", "Santo Domingo", "Santa Bárbara", "San Rafael", "San Isidro", "Belén", "Flores", "San Pablo", "Sarapiquí" },
            new[] { "Liberia", "Nicoya", "Santa Cruz", "Bagaces", "Carrillo", "Cañas", "Abangares", "Tilarán", "Nandayure", "La Cruz", "Hojancha" },
            new[] { "Puntarenas", "Esparza", "Buenos Aires", "Montes de Oro", "Osa", "Quepos", "Golfito", "Coto Brus", "Parrita", "Corredores",
                    "Garabito", "Monteverde", "Puerto Jiménez" },
            new[] { "Limón", "Pococí", "Siquirres", "Talamanca", "Matina", "Guácimo" }
        };

        /// <summary>
        /// The outer index p becomes Provincia = p + 1 and the inner index c becomes Codigo = c +
        /// 1. For example, "Escazú" is province 1, canton 2, and "Limón" is province 7, canton 1.
        /// </summary>
        private static readonly List<Canton> cantones = nombres
            .SelectMany((lista, p) => lista.Select((nombre, c) => new Canton { Provincia = p + 1, Codigo = c + 1, Nombre = nombre }))
            .ToList();

        public IEnumerable<Canton> getAll()
        {
            return cantones;
        }

        public Canton search(int codigo)
        {
            // Only Codigo is compared, so search(2) returns Escazú from province 1. Zero, a
            // negative number or anything above 20, the length of the longest list, gives null.
            return cantones.FirstOrDefault(c => c.Codigo == codigo);
        }
    }
}
