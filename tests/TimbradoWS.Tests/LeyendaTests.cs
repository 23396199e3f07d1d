/*
 * Checks the textoLeyenda that parseComprobante adds under Complemento/LeyendasFiscales. Leyenda
 * registers a consignee with a unique name and IMMEX IMMEX-77 in dic_immex_jalrero, puts that name
 * in place of ALMACEN NORTE in the TXT and returns the legend or null, so each test switches one
 * condition and watches the legend appear or vanish.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GalnoBex.Utilities;
using Xunit;

namespace TimbradoWS.Tests
{
    public class LeyendaTests
    {
        static readonly XNamespace cfdi = "http://www.sat.gob.mx/cfd/3";
        static readonly XNamespace leyendas = "http://www.sat.gob.mx/leyendasFiscales";

        /// <summary>The legend's text, or null, for a TXT whose consignee has an IMMEX.</summary>
        static string Leyenda(string txt)
        {
            string consignatario = "CONSIGNATARIO " + Guid.NewGuid().ToString("N");
            BaseDatos.Ejecuta("INSERT INTO dic_immex_jalrero (razonsocial, immex) VALUES (@r, 'IMMEX-77')", ("@r", consignatario));
            XElement c = XElement.Parse(new Proceso().parseComprobante(txt.Replace("ALMACEN NORTE", consignatario)).xml);
            // Each ?. step gives null when an element is absent, which the Assert.Null cases rely
            // on.
            return (string)c.Element(cfdi + "Complemento")?.Element(leyendas + "LeyendasFiscales")?.Element(leyendas + "Leyenda")?.Attribute("textoLeyenda");
        }

        static string NotaRelacionadaCon(string serie)
        {
            string uuid = Guid.NewGuid().ToString().ToUpper();
            // The note relates to this UUID, so the series of the inserted timbres row decides the
            // outcome: B yields a legend, A none.
            BaseDatos.Ejecuta("INSERT INTO timbres (uuid, serie, rfcemisor, rfcreceptor, total) VALUES (@u, @s, 'AAA010101AAA', 'XAXX010101000', 1000)", ("@u", uuid), ("@s", serie));
            return ProcesoTests.Dato("nota.txt").Replace("UUID-RELACIONADO", uuid);
        }

        [Fact]
        public void ASeriesBZeroRateInvoiceToMexicoCarriesTheConsigneesImmex()
        {
            Assert.StartsWith("IMMEX IMMEX-77 PRODUCTO ACERO INOXIDABLE", Leyenda(ProcesoTests.Dato("leyenda.txt")));
        }

        [Fact]
        public void TheLegendNeedsItsConditions()
        {
            Assert.NotNull(Leyenda(NotaRelacionadaCon("B")));
            Assert.Null(Leyenda(NotaRelacionadaCon("A")));
            // Changing the country to USA, or writing the rate as 0.00 instead of 0.000000, also
            // removes it.
            Assert.Null(Leyenda(ProcesoTests.Dato("leyenda.txt").Replace("~MEXICO~", "~USA~")));
            Assert.Null(Leyenda(ProcesoTests.Dato("leyenda.txt").Replace("~0.000000~", "~0.00~")));
        }
    }
}
