/*
 * Holds the single configuration record for the desktop views: the constructor loads it and, when
 * the repository returns none, saves a new one with Produccion set to false, so Configuracion is
 * not null after construction; callers edit the property and write it back with update.
 */
using Model.Abstract;
using Model.Entities;

namespace ViewDesktop.Controller
{
    public class ControllerConfiguracion
    {
        private IConfiguracionRepository configuracionRepository;

        public ControllerConfiguracion(IConfiguracionRepository configuracionRepository)
        {
            this.configuracionRepository = configuracionRepository;
            Configuracion = this.configuracionRepository.getConfiguracion();
            if (Configuracion == null)
            {
                Configuracion = new Configuracion { Produccion = false };
                this.configuracionRepository.save(Configuracion);
            }
        }

        public void update()
        {
            configuracionRepository.update(Configuracion); 
        }
        public void sincronizarTimbresConsumidos()
        {
            update();
        }

        public Configuracion Configuracion { get; set; }

    }
}
