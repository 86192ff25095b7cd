using System;
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Services;
using Reports;

namespace ViewDesktop.Controller
{
    /**
     * Clase encargada de realizar las operaciones sobre el historial de documentos recibidos
     */
    public class ControllerHistorialRecepcionDocumentos
    {
        private IConfiguracionRepository configuracionRepository;
        private IRegistroHistorialRepository historialRepository;
        private IFacturaElectronicaServices facturaServices;
        private IImagenRepository imagenRepository;
        private IEmpresaCRRepository empresaRepository;

        /**
         * Constructor, pide las dependencias necesarias
         */
        public ControllerHistorialRecepcionDocumentos(IRegistroHistorialRepository historialRepository,
            IFacturaElectronicaServices facturaServices, 
            IImagenRepository imagenRepository, 
            IConfiguracionRepository configuracionRepository,
            IEmpresaCRRepository empresaRepository)
        {
            this.historialRepository = historialRepository;
            this.facturaServices = facturaServices;
            this.configuracionRepository = configuracionRepository;
            this.imagenRepository = imagenRepository;
            this.empresaRepository = empresaRepository;
        }

        /**
         * Retorna todos las facturas en el historial
         */
        public IEnumerable<RegistroHistorial> getAll()
        {
            // This is the mirror of ControllerHistorial: only TIPO_RECEPCION records are kept.
            var facturas = historialRepository.getAll();

            //Se filtran (en memoria) los registros para pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Retorna las facturas entre 2 rangos de fechas
         */
        public IEnumerable<RegistroHistorial> getHistorialBy(DateTime from, DateTime to)
        {
            var facturas = historialRepository.getBy(from, to);

            //Se filtran (en memoria) los registros para pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();


            return facturas;
        }

        /**
         * Retorna las facturas con un dato en particular
         */
        public IEnumerable<RegistroHistorial> getHistorialBy(string refNumber)
        {
            var facturas = historialRepository.getBy(refNumber);

            //Se filtran (en memoria) los registros para pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Retorna las facturas del día actual
         */
        public IEnumerable<RegistroHistorial> getToday()
        {
            // Today's range ends at the current moment.
            var facturas = historialRepository.getBy(DateTime.Today, DateTime.Now);

            //Se filtran (en memoria) los registros para pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h));

            return facturas;
        }

        /**
         * Retorna las facturas del mes en curso
         */
        public IEnumerable<RegistroHistorial> getCurrentMonth()
        {
            var startMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);
            var facturas = historialRepository.getBy(startMonth, DateTime.Now);

            //Se filtran (en memoria) los registros para pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Retorna las facturas del mes anterior
         */
        public IEnumerable<RegistroHistorial> getPreviousMonth()
        {
            // Both start at the first day of the current month and are moved back below.
            var startMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);
            var endMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);

            // For example, with today in January 2024: start is 1 December 2023, days is 31, end
            // is 1 January at 00:00.
            int days = DateTime.DaysInMonth(startMonth.AddMonths(-1).Year, startMonth.AddMonths(-1).Month);

            startMonth = startMonth.AddMonths(-1);
            endMonth = startMonth.AddDays(days);

            var facturas = historialRepository.getBy(startMonth, endMonth);

            //Se filtran (en memoria) los registros para pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Verifica si se incluye en los filtros estándar
         */
        private bool includeInFilter(RegistroHistorial registro)
        {
            if (registro == null)
                return false;

            // A null TipoDocumento throws here; only null records are filtered out safely.
            bool include = registro.TipoDocumento.Equals(RegistroHistorial.TIPO_RECEPCION);
            return include;
        }

        /**
         * Método encargado de generar el reporte del historial completo
         */
        public bool generarReporteHistorial(IEnumerable<RegistroHistorial> currentFacturas, string path)
        {
            var result = false;
            try
            {

                // If no company exists, null reaches the report.
                var empresa = empresaRepository.Empresas.FirstOrDefault();
                var imagenSistema = imagenRepository.getSystemImage();
                var reporter = new XlsReportHistorial();
                reporter.create(currentFacturas.ToList(), empresa, imagenSistema, path);
                result = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
            }
            return result;
        }
    }
}
