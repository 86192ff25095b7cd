/*
 * Records an audit Log entry for a stamping or cancellation action on an electronic invoice, tied
 * to the session user and the machine name, and returns all stored entries.
 */
using System;
using System.Linq;
using Model.Concrete;
using Model.Entities;
using Model.Abstract;
using System.Collections.Generic;

namespace ViewDesktop.Controller
{
    /*
     * Controlador para el manejo del log
     */
     public class ControllerLog
    {

        private ILogRepository repository;


        /**
         * Constructor del controlador
         */
        public ControllerLog(ILogRepository repository)
        {
            this.repository = repository;
        }

        /**
         * Guarda el log de una acción
         */
        public void save(FacturaElectronica factura, bool tipoAccion = true)
        {
            // Nothing is logged when no user is logged in.
            if(Session.getCurrentUser() != null)
            {
                var log = new Log();

                // true, the default, records 'Timbrado'; false records 'Cancelacion'.
                var txtTipoAccion = tipoAccion ? "Timbrado" : "Cancelacion";

                log.UserId = Session.getCurrentUser().UserId;
                log.Description = string.Format("Numero de referencia: {0}, Tipo de documento:{1}, Tipo de acción:{2}", factura.Clave, factura.NumeroConsecutivo, txtTipoAccion);
                log.InformationPC = string.Format("PC: {0}", Environment.MachineName);
                repository.save(log);
            }
        }

        /**
         * Retorna todos los logs del sistemas
         */
        public List<Log> getLogs()
        {
            // ToList loads every stored log at once.
            return repository.Logs.ToList();
        }
    }
}
