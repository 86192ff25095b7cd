/*
 * Reads invoices whose transaction dates fall in a range.
 */
using System;
using System.Collections.Generic;
using Model.Entities;

namespace Model.Abstract
{
    public interface IInvoiceRepository
    {
        IEnumerable<Invoice> InvoicesByDate(DateTime from, DateTime to);
    }
}
