using Model.Entities;

namespace Model.Abstract
{
    public interface IConfiguracionRepository
    {
        /// <summary>
        /// Null before the first save.
        /// </summary>
        Configuracion getConfiguracion();
        void save(Configuracion configuracion);
        void update(Configuracion configuracion);
    }
}
