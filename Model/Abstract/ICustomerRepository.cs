/*
 * Finds a customer by the reference an invoice carries.
 */
using Model.Entities;

namespace Model.Abstract
{
    public interface ICustomerRepository
    {
        Customer getCustomerBy(string customerRef);
    }
}
