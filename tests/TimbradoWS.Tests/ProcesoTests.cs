using System.IO;
using System.Linq;
using System.Xml.Linq;
using GalnoBex.Utilities;
using Xunit;

namespace TimbradoWS.Tests
{
    public class ProcesoTests
    {
        static readonly XNamespace cfdi = "http://www.sat.gob.mx/cfd/3";

        internal static string Dato(string nombre)
        {
            return File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Datos", nombre));
        }

        [Fact]
        public void ParseComprobanteGivesTheCfdi33OfTheTxt()
        {
            var doc = new Proceso().parseComprobante(Dato("factura.txt"));
            XElement c = XElement.Parse(doc.xml);
            Assert.Equal(cfdi + "Comprobante", c.Name);
            Assert.Equal("3.3", (string)c.Attribute("Version"));
            Assert.Equal("A", (string)c.Attribute("Serie"));
            Assert.Equal("1001", (string)c.Attribute("Folio"));
            Assert.Equal("2018-03-22T16:24:51", (string)c.Attribute("Fecha"));
            Assert.Equal("1000.00", (string)c.Attribute("SubTotal"));
            Assert.Equal("1160.00", (string)c.Attribute("Total"));
            Assert.Equal("PUE", (string)c.Attribute("MetodoPago"));
            Assert.Equal("AAA010101AAA", (string)c.Element(cfdi + "Emisor").Attribute("Rfc"));
            Assert.Equal("601", (string)c.Element(cfdi + "Emisor").Attribute("RegimenFiscal"));
            Assert.Equal("G01", (string)c.Element(cfdi + "Receptor").Attribute("UsoCFDI"));
            XElement concepto = c.Element(cfdi + "Conceptos").Element(cfdi + "Concepto");
            Assert.Equal("LAMINA DE ACERO", (string)concepto.Attribute("Descripcion"));
            Assert.Equal("0.160000", (string)concepto.Descendants(cfdi + "Traslado").Single().Attribute("TasaOCuota"));
            Assert.Equal("160.00", (string)c.Element(cfdi + "Impuestos").Attribute("TotalImpuestosTrasladados"));
            Assert.Contains("http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", (string)c.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "schemaLocation"));
            Assert.Contains("<calle_e>AV REFORMA</calle_e>", doc.datosAdicionales);
        }
    }
}
