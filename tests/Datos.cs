/*
 * Builds the data the other test classes share. Certificado runs openssl twice on first use: it
 * makes a self-signed key pair, packs it into a PIN-protected .p12 in a new temp folder, and
 * caches that path for the rest of the run. EmpresaGuardada writes Empresa() over the stored
 * company while keeping its id and Consecutivo counters. It also makes sure a configuration exists
 * whose debit template is "Nota Debito". Factura and NotaCredito return fresh documents with
 * unique transaction ids over the same two Lineas.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Model.Concrete;
using Model.Entities;

namespace Tests
{
    /// <summary>
    /// Shared test data: a .p12 certificate made once with openssl (in the 3DES/SHA-1 form Mono
    /// reads), a complete company, a customer of data/company.xml and documents of that customer.
    /// </summary>
    public static class Datos
    {
        /// <summary>
        /// The password of the .p12 file, also used as the test company's PinCertificado.
        /// </summary>
        public const string Pin = "1234";
        private static string certificado;

        public static string Certificado
        {
            get
            {
                // Null until first read; the static field keeps one certificate per test process.
                if (certificado == null)
                {
                    string carpeta = Carpeta();
                    // -nodes leaves the key PEM unencrypted so the export step can read it; the
                    // subject carries the company name and a serialNumber with its identification.
                    openssl($"req -x509 -newkey rsa:2048 -nodes -days 365 -subj \"/CN=EMPRESA DE PRUEBAS S.A./serialNumber=CPJ-3-101-123456\" -keyout \"{carpeta}/llave.pem\" -out \"{carpeta}/certificado.pem\"");
                    // Key and certificate are both packed as PBE-SHA1-3DES with a SHA-1 MAC, the
                    // form Mono can load.
                    openssl($"pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:{Pin} -inkey \"{carpeta}/llave.pem\" -in \"{carpeta}/certificado.pem\" -out \"{carpeta}/certificado.p12\"");
                    certificado = Path.Combine(carpeta, "certificado.p12");
                }
                return certificado;
            }
        }

        private static void openssl(string argumentos)
        {
            // openssl must be on the PATH. With UseShellExecute off, the error stream can be
            // redirected.
            var proceso = Process.Start(new ProcessStartInfo("openssl", argumentos) { UseShellExecute = false, RedirectStandardError = true });
            // Reading stderr to the end before WaitForExit keeps the child from stalling on a full
            // pipe.
            string error = proceso.StandardError.ReadToEnd();
            proceso.WaitForExit();
            // A nonzero exit throws with the command and its error text.
            if (proceso.ExitCode != 0) throw new InvalidOperationException("openssl " + argumentos + ": " + error);
        }

        // A new empty folder under the temp folder.
        public static string Carpeta()
        {
            // The 32 hex digits of a new Guid make the name unique; CreateDirectory returns the
            // folder with its full path.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "facturacion-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static Empresa Empresa()
        {
            return new Empresa
            {
                Nombre = "Empresa de Pruebas S.A.", Tipo = "02", Numero = "3101123456",
                Provincia = 1, Canton = 1, Distrito = 1, Barrio = 1, OtrasSenas = "Avenida central, calle 1",
                CodigoPais = 506, NumTelefono = 22223333, CorreoElectronico = "facturas@pruebas.cr",
                RutaCertificado = Certificado, PinCertificado = Pin,
                ApiUsuario = "cpj-3-101-123456@stag.comprobanteselectronicos.go.cr", ApiClave = "clave-pruebas"
            };
        }

        // The test database's company set to Empresa() (saved the first time; other tests change
        // it; its sequences are kept) and a configuration on the debit template of data/company.xml.
        public static Empresa EmpresaGuardada()
        {
            var empresas = new EFEmpresaCRRepository();
            // Only the first stored company is used.
            Empresa empresa = empresas.Empresas.FirstOrDefault(), datos = Empresa();
            // On an empty table Empresa() itself is saved, and the copy below then writes its
            // values onto itself.
            if (empresa == null) empresas.save(empresa = datos);
            // Every property except the id and the Consecutivo counters is reset. A test that
            // changed ApiClave or Numero is undone this way, while numbering carries on from the
            // last document.
            foreach (var p in typeof(Empresa).GetProperties().Where(p => p.Name != "EmpresaId" && !p.Name.StartsWith("Consecutivo")))
                p.SetValue(empresa, p.GetValue(datos));
            empresas.update(empresa);
            var configuraciones = new EFConfiguracionRepository();
            Configuracion configuracion = configuraciones.getConfiguracion();
            // A missing configuration is created with three new folders; an existing one only has
            // its debit template reset and keeps its folders.
            if (configuracion == null)
                configuraciones.save(new Configuracion { TemplateDebito = "Nota Debito", CarpetaFactura = Carpeta(), CarpetaNotaDeCredito = Carpeta(), CarpetaNotaDeDebito = Carpeta() });
            else if (configuracion.TemplateDebito != "Nota Debito")
            {
                configuracion.TemplateDebito = "Nota Debito";
                configuraciones.update(configuracion);
            }
            return empresa;
        }

        public static Customer Cliente()
        {
            return new Customer
            {
                Nombre = "Juan Pérez", AccountNo = "105550666", OtrasSenas = "100 m norte del parque, Heredia",
                CorreoElectronico = "juan@correo.cr", CustomerType = "Heredia:40101.Centro"
            };
        }

        // Two lines: 2 x 100 taxed (13%) and 1 x 100 exempt; total 326.
        public static List<InvoiceItem> Lineas()
        {
            return new List<InvoiceItem>
            {
                new InvoiceItem { Concepto = "Cemento gris", Unidad = "Unidad", Cantidad = 2, PrecioUnitario = 100, Importe = 200, SalesTaxCode = "Tax" },
                new InvoiceItem { Concepto = "Arroz", Unidad = "Unidad", Cantidad = 1, PrecioUnitario = 100, Importe = 100, SalesTaxCode = "Exe" }
            };
        }

        public static Invoice Factura()
        {
            // TxnID is new on each call, while RefNumber stays 5001.
            return new Invoice
            {
                TxnID = "T-" + Guid.NewGuid().ToString("N"), TxnDate = DateTime.Today, RefNumber = "5001", CustomerRef = "Juan Pérez",
                Template = "Factura CR", Terminos = "02-30 días", TipoId = "01-Física", MedioPago = "01", Moneda = "CRC", TipoCambio = 1,
                Memo = "Factura de prueba", Items = Lineas()
            };
        }

        public static CreditMemo NotaCredito()
        {
            // Same lines and customer as Factura, but on cash terms and with a C- transaction id.
            return new CreditMemo
            {
                TxnID = "C-" + Guid.NewGuid().ToString("N"), TxnDate = DateTime.Today, RefNumber = "7001", CustomerRef = "Juan Pérez",
                Terminos = "01-Contado", TipoId = "01-Física", MedioPago = "01", Moneda = "CRC", TipoCambio = 1, Memo = "Devolución", Items = Lineas()
            };
        }
    }
}
