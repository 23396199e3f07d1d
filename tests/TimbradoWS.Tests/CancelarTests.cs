/*
 * Cancels freshly stamped invoices through the running service and checks both the SOAP answer and
 * what the service left behind. Each test stamps the sample invoice with Timbra, then cancels it
 * with CancelaDocumento (plain arguments) or CancelaNombre (every argument AES-encrypted, answer
 * fields encrypted too), and reads cancelacionregistros through BaseDatos. All tests share one
 * Servicio through the collection, so a test that stops its helper processes has to start them
 * again before it ends.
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
    [Collection("Servicio")]
    public class CancelarTests
    {
        readonly Servicio servicio;
        readonly Utilerias u = new Utilerias();
        public CancelarTests(Servicio servicio) { this.servicio = servicio; }

        /// <summary>Stamps the sample invoice with the given total and gives its UUID.</summary>
        string Timbra(string total)
        {
            // Only the total field changes: Timbra("9000.00") turns ~1160.00~I~ into ~9000.00~I~,
            // and the UUID is read from the stamp answer.
            string txt = ProcesoTests.Dato("factura.txt").Replace("~1160.00~I~", "~" + total + "~I~");
            return Campo(servicio.Timbra(txt), "UUID");
        }

        XElement CancelaNombre(string uuid, string rfc)
        {
            // The Nombre sent is lote- plus the UUID, which a pending row later stores as its
            // identificador.
            return servicio.Llama("CancelaDocumentoNombre", ("Usuario", u.AESEncrypt(Servicio.Usuario)), ("Password", u.AESEncrypt(Servicio.Password)),
                ("uuid", u.AESEncrypt(uuid)), ("Rfc", u.AESEncrypt(rfc)), ("Nombre", u.AESEncrypt("lote-" + uuid)));
        }

        static long Pendientes(string uuid)
        {
            return Convert.ToInt64(BaseDatos.Ejecuta("SELECT COUNT(*) FROM cancelacionregistros WHERE uuid = @uuid", ("@uuid", uuid)));
        }

        [Fact]
        public void CancelaDocumentoCancelsAStampedUuidOnce()
        {
            string uuid = Timbra("1160.00");
            var res = servicio.Llama("CancelaDocumento", ("Usuario", Servicio.Usuario), ("Password", Servicio.Password), ("uuid", uuid), ("Rfc", "AAA010101AAA"));
            Assert.Equal("true", Campo(res, "CancelacionExitosa"));
            Assert.Equal(uuid, (string)XElement.Parse(Campo(res, "AcuseCancelacion")).Element("Folios").Element("UUID"));
            // A second cancellation of the same UUID is expected to fail with code 202.
            res = servicio.Llama("CancelaDocumento", ("Usuario", Servicio.Usuario), ("Password", Servicio.Password), ("uuid", uuid), ("Rfc", "AAA010101AAA"));
            Assert.Equal("false", Campo(res, "CancelacionExitosa"));
            Assert.Equal("202", Campo(res, "CodigoError"));
        }

        [Fact]
        public void CancelaDocumentoAnswers99WhenTheProviderCannotBeReached()
        {
            // Stopping the helper processes makes the service's outbound call fail with code 99;
            // the finally starts them again, or every later test in the shared collection would
            // fail too. The UUID is random and never stamped.
            servicio.DetieneSustitutos();
            try
            {
                var res = servicio.Llama("CancelaDocumento", ("Usuario", Servicio.Usuario), ("Password", Servicio.Password), ("uuid", Guid.NewGuid().ToString()), ("Rfc", "AAA010101AAA"));
                Assert.Equal("99", Campo(res, "CodigoError"));
                Assert.StartsWith("Error al procesar : ", Campo(res, "MensajeError"));
            }
            finally { servicio.IniciaSustitutos(); }
        }

        [Fact]
        public void CancelaDocumentoNombreCancelsAndPostsTheEnvelope()
        {
            string uuid = Timbra("1160.00");
            var res = CancelaNombre(uuid, "AAA010101AAA");
            Assert.Equal("true", Campo(res, "CancelacionExitosa"));
            Assert.Equal(uuid, u.AESDecrypt(Campo(res, "UUID")));
            Assert.Contains(uuid, u.AESDecrypt(Campo(res, "AcuseCancelacion")));
            // The ERP folder must hold a posted envelope with the Nombre exactly as answered and a
            // successful result, and a completed cancellation leaves no pending row.
            Assert.Contains(Directory.GetFiles(servicio.CarpetaErp), f => File.ReadAllText(f).Contains("<Nombre>" + Campo(res, "Nombre") + "</Nombre>") && File.ReadAllText(f).Contains("<CancelacionExitosa>true"));
            Assert.Equal(0, Pendientes(uuid));
        }

        [Fact]
        public void OnlyACancellationInProcessOfAStampInTimbresLeavesAPendingRow()
        {
            string uuid = Timbra("9000.00");
            // A timbres row for this UUID makes the cancellation answer en proceso and store one
            // pending row; the expected row joins its columns with '|': emisor, receptor, total
            // 9000.00, idcliente 1, status 1, intentos 1 and the Nombre sent.
            BaseDatos.Ejecuta("INSERT INTO timbres (uuid, serie, rfcemisor, rfcreceptor, total) VALUES (@uuid, 'A', 'AAA010101AAA', 'XAXX010101000', 9000.00)", ("@uuid", uuid));
            var res = CancelaNombre(uuid, "AAA010101AAA");
            Assert.Equal("false", Campo(res, "CancelacionExitosa"));
            Assert.Contains("en proceso", u.AESDecrypt(Campo(res, "MensajeError")));
            Assert.Equal(1, Pendientes(uuid));
            Assert.Equal("AAA010101AAA|XAXX010101000|9000.00|1|1|1|lote-" + uuid, BaseDatos.Ejecuta(
                "SELECT CONCAT_WS('|', rfcemisor, rfcreceptor, total, idcliente, status, intentos, identificador) FROM cancelacionregistros WHERE uuid = @uuid", ("@uuid", uuid)));

            // Cancelling again with another Rfc keeps the count at 1, and a stamp with the same
            // total but no timbres row leaves nothing pending.
            CancelaNombre(uuid, "BBB010101BBB");
            Assert.Equal(1, Pendientes(uuid));
            string fuera = Timbra("9000.00");
            CancelaNombre(fuera, "AAA010101AAA");
            Assert.Equal(0, Pendientes(fuera));
        }
    }
}
