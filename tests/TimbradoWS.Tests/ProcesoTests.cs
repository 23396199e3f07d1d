/*
 * Parses sample TXT files with Proceso.parseComprobante, without the service, and checks the
 * result field by field: the CFDI 3.3 XML in xml, read through namespace-qualified elements and
 * unqualified attributes, plus the separate addenda and datosAdicionales strings. Cases cover a
 * plain invoice, the Pagos and ComercioExterior complements with their namespaces declared on the
 * root, four addenda layouts, addenda records cut short, a detallista record added to a
 * foreign-trade TXT, and a header with too few fields.
 */
using System;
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

        /// <summary>
        /// Resolves against the test binaries' base directory, so the samples must sit in a Datos
        /// folder of the build output; the other test classes read their samples through it too.
        /// </summary>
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
            // SubTotal 1000.00 plus the single transfer of 160.00 at rate 0.160000 gives the Total
            // 1160.00.
            Assert.Equal("1000.00", (string)c.Attribute("SubTotal"));
            Assert.Equal("1160.00", (string)c.Attribute("Total"));
            Assert.Equal("PUE", (string)c.Attribute("MetodoPago"));
            Assert.Equal("AAA010101AAA", (string)c.Element(cfdi + "Emisor").Attribute("Rfc"));
            Assert.Equal("601", (string)c.Element(cfdi + "Emisor").Attribute("RegimenFiscal"));
            Assert.Equal("G01", (string)c.Element(cfdi + "Receptor").Attribute("UsoCFDI"));
            XElement concepto = c.Element(cfdi + "Conceptos").Element(cfdi + "Concepto");
            Assert.Equal("LAMINA DE ACERO", (string)concepto.Attribute("Descripcion"));
            // Single throws unless the concept carries exactly one Traslado, so a second tax in
            // the sample fails here.
            Assert.Equal("0.160000", (string)concepto.Descendants(cfdi + "Traslado").Single().Attribute("TasaOCuota"));
            Assert.Equal("160.00", (string)c.Element(cfdi + "Impuestos").Attribute("TotalImpuestosTrasladados"));
            // Contains is used because schemaLocation holds several namespace and XSD pairs in one
            // value.
            Assert.Contains("http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", (string)c.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "schemaLocation"));
            // Values outside the CFDI come back as tagged text in datosAdicionales, such as
            // calle_e.
            Assert.Contains("<calle_e>AV REFORMA</calle_e>", doc.datosAdicionales);
        }
    
        static readonly XNamespace pago10 = "http://www.sat.gob.mx/Pagos";
        static readonly XNamespace cce11 = "http://www.sat.gob.mx/ComercioExterior11";
        static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

        [Fact]
        public void PaymentRecordsBecomeThePagosComplementDeclaredOnTheRoot()
        {
            XElement c = XElement.Parse(new Proceso().parseComprobante(Dato("pago.txt")).xml);
            Assert.Equal("P", (string)c.Attribute("TipoDeComprobante"));
            Assert.Equal("XXX", (string)c.Attribute("Moneda"));
            Assert.Equal("P01", (string)c.Element(cfdi + "Receptor").Attribute("UsoCFDI"));
            XElement pago = c.Element(cfdi + "Complemento").Element(pago10 + "Pagos").Element(pago10 + "Pago");
            Assert.Equal("1160.00", (string)pago.Attribute("Monto"));
            Assert.Equal("2018-04-15T10:00:00", (string)pago.Attribute("FechaPago"));
            Assert.Equal("0.00", (string)pago.Element(pago10 + "DoctoRelacionado").Attribute("ImpSaldoInsoluto"));
            XElement traslado = pago.Element(pago10 + "Impuestos").Element(pago10 + "Traslados").Element(pago10 + "Traslado");
            Assert.Equal("0.160000", (string)traslado.Attribute("TasaOCuota"));
            // The pago10 prefix is declared on the root, and its namespace and XSD pair is added
            // to the root's schemaLocation.
            Assert.Equal(pago10.NamespaceName, (string)c.Attribute(XNamespace.Xmlns + "pago10"));
            Assert.Contains("http://www.sat.gob.mx/Pagos http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos10.xsd", (string)c.Attribute(xsi + "schemaLocation"));
        }

        [Fact]
        public void ForeignTradeRecordsBecomeTheComercioExteriorComplementDeclaredOnTheRoot()
        {
            XElement c = XElement.Parse(new Proceso().parseComprobante(Dato("comercio.txt")).xml);
            XElement cce = c.Element(cfdi + "Complemento").Element(cce11 + "ComercioExterior");
            Assert.Equal("1.1", (string)cce.Attribute("Version"));
            Assert.Equal("1000.00", (string)cce.Attribute("TotalUSD"));
            Assert.Equal("A1", (string)cce.Attribute("ClaveDePedimento"));
            Assert.Equal("AV REFORMA", (string)cce.Element(cce11 + "Emisor").Element(cce11 + "Domicilio").Attribute("Calle"));
            Assert.Equal("USA", (string)cce.Element(cce11 + "Receptor").Element(cce11 + "Domicilio").Attribute("Pais"));
            Assert.Equal("DOCK RD", (string)cce.Element(cce11 + "Destinatario").Element(cce11 + "Domicilio").Attribute("Calle"));
            XElement mercancia = cce.Element(cce11 + "Mercancias").Element(cce11 + "Mercancia");
            Assert.Equal("2.000", (string)mercancia.Attribute("CantidadAduana"));
            Assert.Equal("INOXMEX", (string)mercancia.Element(cce11 + "DescripcionesEspecificas").Attribute("Marca"));
            Assert.Equal("123456789", (string)c.Element(cfdi + "Receptor").Attribute("NumRegIdTrib"));
            Assert.Equal("USA", (string)cce.Element(cce11 + "Propietario").Attribute("ResidenciaFiscal"));
            // ComercioExterior must carry no schemaLocation of its own; its pair goes on the root,
            // as with Pagos.
            Assert.Null(cce.Attribute(xsi + "schemaLocation"));
            Assert.Equal(cce11.NamespaceName, (string)c.Attribute(XNamespace.Xmlns + "cce11"));
            Assert.Contains("http://www.sat.gob.mx/ComercioExterior11 http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior11/ComercioExterior11.xsd", (string)c.Attribute(xsi + "schemaLocation"));
        }

        /// <summary>
        /// Each row names a sample, the expected opening of the addenda right after its wrapper,
        /// and a fragment found further in; all four samples relate to the same UUID with type 04.
        /// </summary>
        [Theory]
        [InlineData("addenda_selbeto.txt", "<adendaSelbeto Consignatario=\"ALMACEN NORTE\"", "<texto valor=\"ENTREGA EN ANDEN 3\"/>")]
        [InlineData("addenda_factura.txt", "<renmeno:Factura fecha=\"2018-03-22\" folio=\"1001\" ordenCompra=\"OC-77\"", "<renmeno:Traslado  tipo=\"IVA\" tasa=\"0.160000\" importe=\"160.00\"/>")]
        [InlineData("addenda_partes.txt", "<factura referenciaProveedor=\"REF-1\">", "billOfLading=\"BL-1\"/>")]
        [InlineData("addenda_tipo.txt", "<PMT:Factura Version=\"1.0\" TipoAddenda=\"PMT\"", "<PMT:Referencias Nodocumentoentrega=\"ENT-5\"/>")]
        public void EachAddendaLayoutIsBuiltApartFromTheCfdi(string archivo, string inicio, string detalle)
        {
            var doc = new Proceso().parseComprobante(Dato(archivo));
            // The addenda string is compared with its exact leading whitespace (two tabs,
            // cfdi:Addenda, CRLF, two tabs and a space), and the parsed xml may hold no
            // cfdi:Addenda element at all.
            Assert.StartsWith("\t\t<cfdi:Addenda>\r\n\t\t " + inicio, doc.addenda);
            Assert.Contains(detalle, doc.addenda);
            XElement c = XElement.Parse(doc.xml);
            Assert.Null(c.Element(cfdi + "Addenda"));
            XElement relacionados = c.Element(cfdi + "CfdiRelacionados");
            Assert.Equal("04", (string)relacionados.Attribute("TipoRelacion"));
            Assert.Equal("21EDFEAE-8A52-4E44-83C5-BE8F1931602E", (string)relacionados.Element(cfdi + "CfdiRelacionado").Attribute("UUID"));
        }

        [Theory]
        [InlineData("cabadd", 66)]
        [InlineData("cabadd", 55)]
        [InlineData("linadd", 30)]
        public void AnAddendaRecordWithFewerFieldsIsReadAsFarAsItGoes(string registro, int campos)
        {
            // Rewrites the selbeto sample, cutting only the line that begins with the record name
            // and a tilde to its first campos fields after dropping its CR; for ("cabadd", 55)
            // that leaves the record name and 54 values. The other lines keep their CR because the
            // split is on LF alone. The addenda must still open with the consignee.
            string txt = string.Join("\n", Dato("addenda_selbeto.txt").Split('\n').Select(l => l.StartsWith(registro + "~") ? string.Join("~", l.TrimEnd('\r').Split('~').Take(campos)) : l));
            Assert.StartsWith("\t\t<cfdi:Addenda>\r\n\t\t <adendaSelbeto Consignatario=\"ALMACEN NORTE\"", new Proceso().parseComprobante(txt).addenda);
        }

        [Fact]
        public void ADetallistaAddendaKeepsTheForeignTradeComplement()
        {
            // Appends a cabadd record whose fields 1 to 64 are empty and whose field 65 is 18332;
            // with it the complement must hold detallista next to ComercioExterior, not instead of
            // it.
            string txt = Dato("comercio.txt") + "cabadd" + new string('~', 65) + "18332~\r\n";
            XElement complemento = XElement.Parse(new Proceso().parseComprobante(txt).xml).Element(cfdi + "Complemento");
            Assert.NotNull(complemento.Element(cce11 + "ComercioExterior"));
            Assert.NotNull(complemento.Element(XNamespace.Get("http://www.sat.gob.mx/detallista") + "detallista"));
        }

        [Fact]
        public void AHeaderWithTooFewFieldsIsRejected()
        {
            // A cabfac header with only four fields must throw exactly System.Exception, since
            // Assert.Throws rejects subclasses, with this message.
            var e = Assert.Throws<Exception>(() => new Proceso().parseComprobante("cabfac~1~A~1001\r\n"));
            Assert.Equal("El encabezado no contiene el formato correcto", e.Message);
        }
    }
}
