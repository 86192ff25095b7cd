using System;
using System.Collections.Generic;
using Model.Abstract;
using Model.Entities;

namespace Model.Concrete
{
    public class QBCustomerRepository : ICustomerRepository
    {
        public Customer getCustomerBy(string customerRef) { throw new NotImplementedException(); }
    }

    public class QBInvoiceRepository : IInvoiceRepository
    {
        public IEnumerable<Invoice> InvoicesByDate(DateTime from, DateTime to) { throw new NotImplementedException(); }
    }

    public class QBCreditMemoRepository : ICreditMemoRepository
    {
        public IEnumerable<CreditMemo> CreditMemoByDate(DateTime from, DateTime to) { throw new NotImplementedException(); }
    }

    public static class AdapterCreditMemoToInvoice
    {
        public static Invoice convert(CreditMemo creditMemo) { throw new NotImplementedException(); }
    }
}
