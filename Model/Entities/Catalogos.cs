namespace Model.Entities
{
    /// <summary>
    /// Identification type of a taxpayer (01 Cédula Física, 02 Cédula Jurídica, 03 DIMEX, 04 NITE).
    /// </summary>
    public class TipoEmpresa
    {
        public string Codigo { get; set; }
        public string Nombre { get; set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Codigo, Nombre);
        }
    }

    public class Provincia
    {
        public int Codigo { get; set; }
        public string Nombre { get; set; }

        public override string ToString()
        {
            return Nombre;
        }
    }

    /// <summary>
    /// Codigo is the canton's number inside its province, as the electronic documents carry it.
    /// </summary>
    public class Canton
    {
        public int Provincia { get; set; }
        public int Codigo { get; set; }
        public string Nombre { get; set; }

        public override string ToString()
        {
            return Nombre;
        }
    }

    public class FacturaNumerosGenerados
    {
        public string Clave { get; set; }
        public string NumeroConsecutivo { get; set; }
    }
}
