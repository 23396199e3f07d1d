/*
 * Calls the stamping operations on the shared service and checks the answers: the UUID repeated in
 * the stamped XML and in the separate TFD, the addenda following the complement, the base64 zip
 * with the XML and PDF, and the codes for wrong credentials, an empty TXT and text without
 * records. The Nombre variant is called with AES-encrypted arguments, and the files it writes
 * under rutaZip and posts to the ERP folder are compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using GalnoBex.Utilities;
using Ionic.Zip;
using Xunit;
using static TimbradoWS.Tests.Servicio;

namespace TimbradoWS.Tests
{
    [Collection("Servicio")]
    public class TimbrarTests
    {
        static readonly XNamespace cfdi = "http://www.sat.gob.mx/cfd/3";
        static readonly XNamespace tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        readonly Servicio servicio;
        public TimbrarTests(Servicio servicio) { this.servicio = servicio; }

        [Fact]
        public void TimbraDocumentoCertifiesAndZipsTheXmlWithItsAddendaAndThePdf()
        {
            var res = servicio.Timbra(ProcesoTests.Dato("addenda_selbeto.txt"));
            Assert.Equal("true", Campo(res, "Exitoso"));
            string uuid = Campo(res, "UUID");
            XElement xml = XElement.Parse(Campo(res, "XMLTimbrado"));
            Assert.Equal(uuid, (string)xml.Element(cfdi + "Complemento").Element(tfd + "TimbreFiscalDigital").Attribute("UUID"));
            Assert.Equal(uuid, (string)XElement.Parse(Campo(res, "TFD")).Attribute("UUID"));
            // The node right after Complemento must be the Addenda element; the cast throws if
            // that node is not an element.
            Assert.Equal(cfdi + "Addenda", ((XElement)xml.Element(cfdi + "Complemento").NextNode).Name);
            using (ZipFile zip = ZipFile.Read(new MemoryStream(Convert.FromBase64String(Campo(res, "Archivo")))))
            {
                // Entry names are sorted so zip order doesn't matter, and exactly the two named
                // after the UUID may exist.
                Assert.Equal(new[] { uuid + ".pdf", uuid + ".xml" }, zip.EntryFileNames.OrderBy(n => n));
                var pdf = new MemoryStream();
                zip[uuid + ".pdf"].Extract(pdf);
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.ToArray()));
                // The UUID must appear literally in the PDF bytes read as ASCII.
                Assert.Contains(uuid, Encoding.ASCII.GetString(pdf.ToArray()));
            }
        }

        [Fact]
        public void TimbraDocumentoWithWrongCredentialsAnswersTheProvidersError()
        {
            // A user other than demo with the right password must get the provider's code 300 and
            // its message.
            var res = servicio.Timbra(ProcesoTests.Dato("factura.txt"), "otro");
            Assert.Equal("false", Campo(res, "Exitoso"));
            Assert.Equal("300", Campo(res, "CodigoError"));
            Assert.Equal("Usuario o contraseña invalidos", Campo(res, "MensajeError"));
        }

        [Fact]
        public void TimbraDocumentoNombreAnswersEncryptedAndPostsToTheErp()
        {
            var u = new Utilerias();
            // Nombre goes in plain and comes back plain, while UUID and XMLTimbrado come back
            // encrypted.
            var res = servicio.Llama("TimbraDocumentoNombre", ("Usuario", u.AESEncrypt(Servicio.Usuario)), ("Password", u.AESEncrypt(Servicio.Password)),
                ("TXT", u.AESEncrypt(ProcesoTests.Dato("factura.txt"))), ("Nombre", "lote-17"));
            Assert.Equal("true", Campo(res, "Exitoso"));
            Assert.Equal("lote-17", Campo(res, "Nombre"));
            string uuid = u.AESDecrypt(Campo(res, "UUID"));
            Assert.Contains("UUID=\"" + uuid + "\"", u.AESDecrypt(Campo(res, "XMLTimbrado")));
            // Archivo holds encrypted bytes, so it is decrypted as bytes through AESCrypto with
            // AES in ECB mode and PKCS7 padding, keyed by the UTF-8 bytes of the key setting.
            using (var aes = new AesCryptoServiceProvider { Key = Encoding.UTF8.GetBytes(GalnoBex.Properties.Settings.Default.key), Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
            {
                byte[] pdf = u.AESCrypto(Utilerias.CryptoOperation.DECRYPT, aes, Convert.FromBase64String(Campo(res, "Archivo")));
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
            }
            string ruta = Path.Combine(servicio.Carpeta, GalnoBex.Properties.Settings.Default.rutaZip);
            // The envelope saved under rutaZip in the service's folder is found by the
            // still-encrypted UUID of the answer, and Single fails if none or several match. The
            // TXT is saved beside it, and the ERP folder must hold an identical copy of the
            // envelope.
            string envelope = Directory.GetFiles(ruta, "*_envelopeResponse.txt").Select(File.ReadAllText).Single(t => t.Contains(Campo(res, "UUID")));
            Assert.Contains("<Nombre>lote-17</Nombre>", envelope);
            Assert.Contains(Directory.GetFiles(ruta, "*_texto.txt"), f => File.ReadAllText(f).StartsWith("cabfac~1~A~1001"));
            Assert.Contains(Directory.GetFiles(servicio.CarpetaErp), f => File.ReadAllText(f) == envelope);
        }

        [Fact]
        public void TimbraDocumentoSinTxtAnswersCode100()
        {
            // Even with the invalid credentials u and p, an empty TXT answers code 100.
            var res = servicio.Llama("TimbraDocumento", ("Usuario", "u"), ("Password", "p"), ("TXT", ""));
            Assert.Equal("false", Campo(res, "Exitoso"));
            Assert.Equal("100", Campo(res, "CodigoError"));
            Assert.Equal("Error al procesar documento: El parametro TXT no tiene un valor valido.", Campo(res, "MensajeError"));
        }

        [Fact]
        public void TimbraDocumentoWithoutRecordsAnswersCode100()
        {
            // Timbra base64-encodes the text, so the TXT is present but holds no records, which
            // answers code 100 with the structure message.
            var res = servicio.Timbra("texto sin registros", "u");
            Assert.Equal("100", Campo(res, "CodigoError"));
            Assert.Equal("Error al procesar documento: El documento no contiene una estructura valida", Campo(res, "MensajeError"));
        }
    }
}
