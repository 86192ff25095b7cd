/*
 * Builds electronic credit notes from credit memos fetched by date. Searches pass the repository's
 * results through quitarFacturados, and building a note takes the first issuing company plus the
 * customer found by the memo's customer reference, then hands the memo, company and customer to
 * FactoryNotaCreditoElectronica. The constructor injects all four repositories and keeps them for
 * every call.
 */
using Model.Concrete;
using Model.Entities;
using System.Linq;
using System.Collections.Generic;
using Model.Abstract;
using ViewDesktop.viewModel;
using System;

namespace ViewDesktop.Controller {
    public class ControllerCreditMemo {
        ICreditMemoRepository creditMemoRepository;
        IConfiguracionRepository configuracionRepository;
        ICustomerRepository customerRepository;
        IEmpresaCRRepository empresaRepository;

        public ControllerCreditMemo(ICreditMemoRepository creditMemoRepository, IConfiguracionRepository configuracionRepository, ICustomerRepository customerRepository, IEmpresaCRRepository empresaRepository) {
            this.creditMemoRepository = creditMemoRepository;
            this.configuracionRepository = configuracionRepository;
            this.customerRepository = customerRepository;
            this.empresaRepository = empresaRepository;
        }

        public IEnumerable<CreditMemo> searchCreditsMemo(DateTime SelectedDateStart, DateTime SelectedDateEnd) {
            var result = creditMemoRepository.CreditMemoByDate(SelectedDateStart, SelectedDateEnd);
            // ToList runs the repository query once, so the list handed on is a fixed snapshot.
            return quitarFacturados(result.ToList());
        }

        /// <summary>
        /// Returns the same list instance it receives, unchanged.
        /// </summary>
        public List<CreditMemo> quitarFacturados(List<CreditMemo> creditMemos) {
            return creditMemos;
        }

        public Configuracion getConfiguracion() {
            return this.configuracionRepository.getConfiguracion();
        }

        public NotaCreditoElectronica createNotaCredito(CreditMemo creditMemo) {
            Empresa empresaEmisor = getEmpresaEmisor();
            AlgoritmoClave algoritmoClave = new AlgoritmoClave(empresaEmisor);
            Customer customer = getCustomer(creditMemo.CustomerRef);            

            NotaCreditoElectronica notaCreditoElectronica = FactoryNotaCreditoElectronica.createFrom(creditMemo, empresaEmisor, customer);

            return notaCreditoElectronica;
        }

        public Customer getCustomer(string customerRef) {
            Customer customer = customerRepository.getCustomerBy(customerRef);
            return customer;
        }

        public Empresa getEmpresaEmisor() {
            // With no company stored, FirstOrDefault gives null, and createNotaCredito passes that
            // null to the factory.
            Empresa empresaEmisor = empresaRepository.Empresas.FirstOrDefault();
            return empresaEmisor;
        }
    }
}
