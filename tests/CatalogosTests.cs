/*
 * Resolves the three catalog repositories through a Ninject kernel bound to their mock classes. It
 * checks that each lookup by code returns an entry of the full list, and null for an unknown code.
 * The assembly attribute below turns off parallel runs for every test class in this assembly.
 */
using System.Linq;
using Model.Abstract;
using Model.Mocks;
using Ninject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The catalogs as UCMiEmpresaCR uses them: the ComboBox lists getAll and selects what search
    /// finds for the stored code.
    /// </summary>
    public class CatalogosTests
    {
        [Fact]
        public void SearchFindsTheItemGetAllLists()
        {
            var kernel = new StandardKernel();
            kernel.Bind<ITipoEmpresaRepository>().To<MockTipoEmpresaRepository>().InTransientScope();
            kernel.Bind<IProvinciaRepository>().To<MockProvinciaRepository>().InTransientScope();
            kernel.Bind<ICantonRepository>().To<MockCantonRepository>().InTransientScope();
            var tipos = kernel.Get<ITipoEmpresaRepository>();
            var provincias = kernel.Get<IProvinciaRepository>();
            var cantones = kernel.Get<ICantonRepository>();

            Assert.Equal(new[] { "01", "02", "03", "04" }, tipos.getAll().Select(t => t.Codigo));
            Assert.Contains(tipos.search("02"), tipos.getAll());
            Assert.Equal(7, provincias.getAll().Count());
            // Contains compares with Equals, so the province search returns must match an entry
            // that getAll yields, which is what lets a ComboBox select it.
            Assert.Contains(provincias.search(5), provincias.getAll());
            Assert.Equal("Guanacaste", provincias.search(5).Nombre);
            Assert.Contains(cantones.search(2), cantones.getAll());
            Assert.Equal(1, cantones.search(2).Provincia);
            // A code that is not in the catalog gives null rather than an exception; 0 is no
            // province code.
            Assert.Null(tipos.search("99"));
            Assert.Null(provincias.search(0));
        }
    }
}
