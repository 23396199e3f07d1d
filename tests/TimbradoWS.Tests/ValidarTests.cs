/*
 * Runs the comprobante validation operation end to end against the shared Servicio fixture. Each
 * test first stamps a sample document with servicio.Timbra, then sends the stamped XML back
 * through Valida. Encrypted reply fields are read back with the same Utilerias instance. Side
 * effects are checked by scanning the fixture's mail folder and ERP folder for files containing
 * expected text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GalnoBex.Utilities;
using Xunit;
using static TimbradoWS.Tests.Servicio;

namespace TimbradoWS.Tests
{
    /// <summary>
    /// Belonging to the "Servicio" collection means the fixture instance is shared with the other
    /// classes in it, and xUnit does not run them in parallel, so the folders hold no mail from
    /// concurrent tests.
    /// </summary>
    [Collection("Servicio")]
    public class ValidarTests
    {
        readonly Servicio servicio;
        readonly Utilerias u = new Utilerias();
        public ValidarTests(Servicio servicio) { this.servicio = servicio; }

        /// <summary>
        /// Usuario, Password and xml are AES-encrypted but nombre is sent as plain text. The
        /// password defaults to the fixture's, so only the refusal test overrides it.
        /// </summary>
        XElement Valida(string xml, string nombre, string password = Servicio.Password)
        {
            return servicio.Llama("ValidaComprobante", ("Usuario", u.AESEncrypt(Servicio.Usuario)), ("Password", u.AESEncrypt(password)), ("xml", u.AESEncrypt(xml)), ("nombre", nombre));
        }

        /// <summary>
        /// Returns the full text of every mail file containing texto. A mail folder that does not
        /// exist yet yields an empty array, so it counts as no mail sent.
        /// </summary>
        string[] Correos(string texto)
        {
            return Directory.Exists(servicio.Buzon) ? Directory.GetFiles(servicio.Buzon).Select(File.ReadAllText).Where(t => t.Contains(texto)).ToArray() : new string[0];
        }

        [Fact]
        public void ValidaComprobanteReportsACertifiedXmlAsVigenteAndPostsTheEnvelope()
        {
            var timbrado = servicio.Timbra(ProcesoTests.Dato("factura.txt"));
            string uuid = Campo(timbrado, "UUID");
            var res = Valida(Campo(timbrado, "XMLTimbrado"), "val-" + uuid);
            Assert.Equal("true", Campo(res, "ValidacionExitosa"));
            Assert.Equal("true", Campo(res, "EstructuraValida"));
            Assert.Equal("Vigente", Campo(res, "StatusSAT"));
            Assert.Equal("Comprobante valido", u.AESDecrypt(Campo(res, "MensajeValidacion")));
            Assert.Equal(uuid, u.AESDecrypt(Campo(res, "UUID")));
            Assert.Equal("AAA010101AAA", u.AESDecrypt(Campo(res, "RFCEmisor")));
            Assert.Equal("XAXX010101000", u.AESDecrypt(Campo(res, "RFCReceptor")));
            Assert.Equal("1160.00", u.AESDecrypt(Campo(res, "Total")));
            Assert.Equal("false", Campo(res, "ListasNegras"));
            Assert.Equal("val-" + uuid, Campo(res, "Nombre"));
            // The plain nombre must appear inside aut:Nombre in some file written to the ERP
            // folder.
            Assert.Contains(Directory.GetFiles(servicio.CarpetaErp), f => File.ReadAllText(f).Contains("<aut:Nombre>val-" + uuid + "</aut:Nombre>"));
            // A valid issuer that is not blacklisted must produce no mail mentioning the UUID.
            Assert.Empty(Correos(uuid));
        }

        [Fact]
        public void ABlacklistedIssuerIsReportedAndMailedWithTheXml()
        {
            // Swapping in this issuer RFC makes the service report a blacklist hit.
            var timbrado = servicio.Timbra(ProcesoTests.Dato("factura.txt").Replace("AAA010101AAA", "EFO010101AB1"));
            string uuid = Campo(timbrado, "UUID");
            var res = Valida(Campo(timbrado, "XMLTimbrado"), "lista");
            Assert.Equal("true", Campo(res, "ListasNegras"));
            Assert.Equal("Definitivo (articulo 69-B CFF) 2021-06-15", Campo(res, "TipoListaNegra"));
            // The mail is located by its attachment name, uuid plus .xml, and exactly one must
            // exist.
            string correo = Assert.Single(Correos("name=" + uuid + ".xml"));
            // The first header line lists the configured semicolon-separated addresses rejoined
            // with ", ".
            Assert.StartsWith("X-Para: " + GalnoBex.Properties.Settings.Default.Emails.Replace(";", ", ") + "\r\n", correo);
        }

        [Fact]
        public void AStructureOrSealThatFailsIsReportedAsSuch()
        {
            string xml = Campo(servicio.Timbra(ProcesoTests.Dato("factura.txt")), "XMLTimbrado");
            // Editing Total after stamping invalidates the seal, while dropping RegimenFiscal
            // fails the structure check instead.
            var alterado = Valida(xml.Replace("Total=\"1160.00\"", "Total=\"1.00\""), "alterado");
            Assert.Equal("false", Campo(alterado, "EstructuraValida"));
            Assert.Equal("El sello del comprobante no es valido", u.AESDecrypt(Campo(alterado, "MensajeValidacion")));
            var incompleto = Valida(xml.Replace(" RegimenFiscal=\"601\"", ""), "incompleto");
            Assert.Equal("false", Campo(incompleto, "EstructuraValida"));
            Assert.Equal("Estructura invalida: falta el atributo RegimenFiscal de cfdi:Emisor", u.AESDecrypt(Campo(incompleto, "MensajeValidacion")));
        }

        [Fact]
        public void AValidationTheProviderRefusesIsNotSuccessful()
        {
            // With the wrong password the XML content is irrelevant; the provider refuses first.
            var res = Valida("<x/>", "rechazada", "otra");
            Assert.Equal("false", Campo(res, "ValidacionExitosa"));
            Assert.Equal("Usuario o contraseña invalidos", u.AESDecrypt(Campo(res, "MensajeError")));
        }

        [Fact]
        public void AConsigneeWithoutImmexMailsEveryAlertAddressAndFailsTheStamp()
        {
            // A random suffix makes the consignee unique, so Correos matches only this run's
            // mails.
            string consignatario = "SIN IMMEX " + Guid.NewGuid().ToString("N");
            var res = servicio.Timbra(ProcesoTests.Dato("leyenda.txt").Replace("ALMACEN NORTE", consignatario));
            Assert.Equal("100", Campo(res, "CodigoError"));
            Assert.EndsWith("No se encontro un valor IMMEX registrado en el sistema para el consignatario:" + consignatario, Campo(res, "MensajeError"));
            // Substring(8, …) strips the 8-character "X-Para: " prefix up to the first '\r'. The
            // result expects one mail per alert address, with order ignored.
            Assert.Equal(Constants.listacorreos.OrderBy(c => c), Correos(consignatario).Select(c => c.Substring(8, c.IndexOf('\r') - 8)).OrderBy(c => c));
        }
    }
}
