/*
 * Reads credit memos whose dates fall in a range.
 */
using System;
using System.Collections.Generic;
using Model.Entities;

namespace Model.Abstract
{
    public interface ICreditMemoRepository
    {
        IEnumerable<CreditMemo> CreditMemoByDate(DateTime from, DateTime to);
    }
}
