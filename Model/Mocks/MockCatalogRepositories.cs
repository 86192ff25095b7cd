/*
 * Supplies repository types for nine catalog interfaces, each with an empty body. Resolving any of
 * them yields an instance that holds no data and declares no members of its own.
 */
using Model.Abstract;

namespace Model.Mocks
{
    // Catalogs bound by the program whose members nothing reads.
    public class MockFormaPagoRepository : IFormaPagoRepository { }
    public class MockMetodoPagoRepository : IMetodoPagoRepository { }
    public class MockCondicionPagoRepository : ICondicionPagoRepository { }
    public class MockMonedaRepository : IMonedaRepository { }
    public class MockLanguageRepository : ILanguageRepository { }
    public class MockTipoUnidadAddendaRepository : ITipoUnidadAddendaRepository { }
    public class MockTipoUnidadMedidaAddendaRepository : ITipoUnidadMedidaAddendaRepository { }
    public class MockTipoTaxAddendaRepository : ITipoTaxAddendaRepository { }
    public class MockTaxCategoryAddendaRepository : ITaxCategoryAddendaRepository { }
}
