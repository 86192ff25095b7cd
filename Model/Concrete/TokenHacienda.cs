using System;

namespace Model.Concrete
{
    public class TokenHacienda
    {
        public void consultar(string usuario, string clave, bool produccion) { throw new NotImplementedException(); }
        public bool IsFail { get; set; }
        public string FailDescription { get; set; }
        public string accessToken { get; set; }
    }
}
