// Stand-in for the certification provider's SOAP web service, the one GalnoBex.WS.WS calls
// (TimbraXML, ObtenerPDF, CancelaCFDI, ValidaComprobante), on both the WSProduccion and the WSDemo
// path. It does the work on the XML it gets: checks the CFDI 3.3 structure, seals it with its own
// key where asked, stamps it with a TimbreFiscalDigital 1.1 signed with its own "SAT" key, keeps
// every stamped document under <datos>/timbrados, cancels, validates and draws a small PDF. Its
// cadena original is its own: every attribute value of the cfdi elements in document order, less
// Sello and Certificado, outside Complemento and Addenda.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Sustitutos
{
    public class Proveedor
    {
        static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://ws.timbrador.example/";
        static readonly XNamespace Cfdi = "http://www.sat.gob.mx/cfd/3";
        static readonly XNamespace Tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        const string RfcProveedor = "PCE190101AB1";
        const decimal MontoConAceptacion = 5000m;

        readonly HttpListener listener = new HttpListener();
        readonly string usuario, password, timbrados, cancelados;
        readonly RSACryptoServiceProvider llaveEmisor, llaveSat;
        readonly List<string[]> listasNegras;

        public Proveedor(string url, string usuario, string password, string datos)
        {
            listener.Prefixes.Add(url);
            this.usuario = usuario;
            this.password = password;
            timbrados = Path.Combine(datos, "timbrados");
            cancelados = Path.Combine(datos, "cancelados");
            Directory.CreateDirectory(timbrados);
            Directory.CreateDirectory(cancelados);
            llaveEmisor = Llave(Path.Combine(datos, "llave_emisor.xml"));
            llaveSat = Llave(Path.Combine(datos, "llave_sat.xml"));
            listasNegras = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "listas_negras.txt"))
                .Where(l => l.Contains("|") && !l.StartsWith("#")).Select(l => l.Split('|')).ToList();
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(() => { while (listener.IsListening) { var c = listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Atiende(c)); } }) { IsBackground = true }.Start();
        }

        void Atiende(HttpListenerContext c)
        {
            XElement op = XDocument.Load(c.Request.InputStream).Root.Element(S + "Body").Elements().First();
            Func<string, string> p = n => (string)op.Element(n);
            bool acceso = p("usuario") == usuario && p("password") == password;
            const string sinAcceso = "Usuario o contraseña invalidos";
            object[] r;
            switch (op.Name.LocalName)
            {
                case "TimbraXML":
                    XElement extra = op.Element("datosExtra");
                    r = !acceso ? Error(300, sinAcceso)
                        : Timbra(p("xml"), (string)extra?.Element("Sello") == "true", (string)extra?.Element("DatosAdicionales"));
                    break;
                case "ObtenerPDF":
                    r = acceso ? ObtenPdf(p("uuid")) : new object[] { new XElement("Exitoso", false) };
                    break;
                case "CancelaCFDI":
                    r = acceso ? Cancela(p("rfcEmisor"), p("uuid"))
                        : new object[] { new XElement("CancelacionExitosa", false), new XElement("CodigoError", 300), new XElement("MensajeError", sinAcceso) };
                    break;
                default:
                    r = acceso ? Valida(p("xml"))
                        : new object[] { new XElement("ValidacionRealizada", false), new XElement("MensajeError", sinAcceso) };
                    break;
            }
            var sobre = new XElement(S + "Envelope", new XElement(S + "Body", new XElement(Ns + (op.Name.LocalName + "Response"), new XAttribute(XNamespace.Xmlns + "ns2", Ns), new XElement("return", r))));
            byte[] datos = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + sobre.ToString(SaveOptions.DisableFormatting));
            c.Response.ContentType = "text/xml; charset=utf-8";
            c.Response.OutputStream.Write(datos, 0, datos.Length);
            c.Response.Close();
        }

        static object[] Error(int codigo, string mensaje)
        {
            return new object[] { new XElement("CodigoError", codigo), new XElement("Exitoso", false), new XElement("MensajeError", mensaje) };
        }

        object[] Timbra(string xml, bool sellar, string datosAdicionales)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xml); }
            catch (Exception e) { return Error(301, "XML mal formado: " + e.Message); }
            XElement cfdi = doc.Root;
            string falta = Estructura(cfdi);
            if (falta != null) return Error(301, "El XML no es un CFDI 3.3 valido: " + falta);
            if (cfdi.Descendants(Tfd + "TimbreFiscalDigital").Any()) return Error(307, "El CFDI contiene un timbre previo");
            if (sellar)
            {
                cfdi.SetAttributeValue("NoCertificado", NoCertificado(llaveEmisor));
                // Certificado holds the public key's exported CSP blob, which SelloValido imports
                // back. In CFDI 3.3 this attribute carries the base64 X.509 certificate, which
                // ImportCspBlob does not read, so a document sealed with a real certificate fails
                // SelloValido and gets code 302 unless sealing is asked for.
                cfdi.SetAttributeValue("Certificado", Convert.ToBase64String(llaveEmisor.ExportCspBlob(false)));
                cfdi.SetAttributeValue("Sello", Firma(llaveEmisor, Cadena(cfdi)));
            }
            else if (!SelloValido(cfdi)) return Error(302, "Sello mal formado o invalido");

            string uuid = Guid.NewGuid().ToString().ToUpper();
            string fecha = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string sello = (string)cfdi.Attribute("Sello");
            XElement tfd = new XElement(Tfd + "TimbreFiscalDigital",
                new XAttribute(XNamespace.Xmlns + "tfd", Tfd),
                new XAttribute(Xsi + "schemaLocation", "http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd"),
                new XAttribute("Version", "1.1"), new XAttribute("UUID", uuid), new XAttribute("FechaTimbrado", fecha),
                new XAttribute("RfcProvCertif", RfcProveedor), new XAttribute("SelloCFD", sello),
                new XAttribute("NoCertificadoSAT", NoCertificado(llaveSat)));
            // SelloSAT is signed with a key generated on first run and kept in llave_sat.xml, not
            // with the SAT's certificate, so it verifies only against that key, as Valida checks
            // it.
            tfd.SetAttributeValue("SelloSAT", Firma(llaveSat, CadenaTfd(tfd)));
            XElement complemento = cfdi.Element(Cfdi + "Complemento");
            if (complemento == null)
            {
                complemento = new XElement(Cfdi + "Complemento");
                XElement addenda = cfdi.Element(Cfdi + "Addenda");
                if (addenda != null) addenda.AddBeforeSelf(complemento); else cfdi.Add(complemento);
            }
            complemento.Add(tfd);
            string timbrado = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + cfdi.ToString(SaveOptions.DisableFormatting);
            File.WriteAllText(Path.Combine(timbrados, uuid + ".xml"), timbrado);
            if (!string.IsNullOrEmpty(datosAdicionales)) File.WriteAllText(Path.Combine(timbrados, uuid + ".datos.xml"), datosAdicionales);
            return new object[] { new XElement("CodigoError", 0), new XElement("Exitoso", true), new XElement("MensajeError", ""),
                new XElement("TFD", tfd.ToString(SaveOptions.DisableFormatting)), new XElement("UUID", uuid), new XElement("XMLTimbrado", timbrado) };
        }

        object[] ObtenPdf(string uuid)
        {
            XElement cfdi = Timbrado(uuid);
            if (cfdi == null) return new object[] { new XElement("Exitoso", false) };
            var lineas = new List<string> { "Comprobante Fiscal Digital por Internet 3.3",
                "UUID: " + uuid.ToUpper(),
                "Serie y folio: " + (string)cfdi.Attribute("Serie") + " " + (string)cfdi.Attribute("Folio"),
                "Emisor: " + (string)cfdi.Element(Cfdi + "Emisor").Attribute("Rfc") + " " + (string)cfdi.Element(Cfdi + "Emisor").Attribute("Nombre"),
                "Receptor: " + (string)cfdi.Element(Cfdi + "Receptor").Attribute("Rfc") + " " + (string)cfdi.Element(Cfdi + "Receptor").Attribute("Nombre"),
                "Total: " + (string)cfdi.Attribute("Total") + " " + (string)cfdi.Attribute("Moneda") };
            string datos = Path.Combine(timbrados, uuid.ToUpper() + ".datos.xml");
            if (File.Exists(datos))
                lineas.AddRange(XElement.Load(datos).Descendants().Where(e => !e.HasElements && e.Value != "").Select(e => e.Name.LocalName + ": " + e.Value));
            return new object[] { new XElement("Exitoso", true), new XElement("PDF", Convert.ToBase64String(Pdf(lineas))) };
        }

        object[] Cancela(string rfc, string uuid)
        {
            Func<int, string, object[]> error = (codigo, mensaje) => new object[] { new XElement("CancelacionExitosa", false), new XElement("CodigoError", codigo), new XElement("MensajeError", mensaje), new XElement("UUID", uuid) };
            XElement cfdi = Timbrado(uuid);
            if (cfdi == null) return error(205, "El UUID no existe");
            if ((string)cfdi.Element(Cfdi + "Emisor").Attribute("Rfc") != rfc) return error(203, "El UUID no corresponde al RFC del emisor");
            string acuse = Path.Combine(cancelados, uuid.ToUpper() + ".xml");
            if (File.Exists(acuse)) return error(202, "El UUID ya fue cancelado previamente");
            if (decimal.Parse((string)cfdi.Attribute("Total"), CultureInfo.InvariantCulture) > MontoConAceptacion)
                return error(1, "Solicitud de cancelacion en proceso: requiere la aceptacion del receptor");
            string fecha = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            XElement xml = new XElement("Acuse", new XAttribute("Fecha", fecha), new XAttribute("RfcEmisor", rfc),
                new XElement("Folios", new XElement("UUID", uuid.ToUpper()), new XElement("EstatusUUID", 201)),
                new XElement("SelloSAT", Firma(llaveSat, "||" + fecha + "|" + rfc + "|" + uuid.ToUpper() + "|201||")));
            File.WriteAllText(acuse, xml.ToString(SaveOptions.DisableFormatting));
            return new object[] { new XElement("AcuseCancelacion", xml.ToString(SaveOptions.DisableFormatting)), new XElement("CancelacionExitosa", true),
                new XElement("CodigoError", 201), new XElement("MensajeError", ""), new XElement("UUID", uuid.ToUpper()) };
        }

        object[] Valida(string xml)
        {
            XElement cfdi;
            try { cfdi = XElement.Parse(xml); }
            catch (Exception e)
            {
                return new object[] { new XElement("EnListasNegras", false), new XElement("EstructuraValida", false), new XElement("MensajeValidacion", "XML mal formado: " + e.Message),
                    new XElement("SelloValido", false), new XElement("StatusSAT", "No Encontrado"), new XElement("Total", 0), new XElement("ValidacionRealizada", true) };
            }
            XElement tfd = cfdi.Descendants(Tfd + "TimbreFiscalDigital").FirstOrDefault();
            string falta = Estructura(cfdi) ?? (tfd == null ? "no tiene TimbreFiscalDigital" : null);
            bool selloValido = tfd != null && SelloValido(cfdi) && (string)tfd.Attribute("SelloCFD") == (string)cfdi.Attribute("Sello")
                && Verifica(llaveSat, CadenaTfd(tfd), (string)tfd.Attribute("SelloSAT"));
            string uuid = (string)tfd?.Attribute("UUID") ?? "";
            string estado = Timbrado(uuid) == null ? "No Encontrado" : File.Exists(Path.Combine(cancelados, uuid.ToUpper() + ".xml")) ? "Cancelado" : "Vigente";
            string rfcEmisor = (string)cfdi.Element(Cfdi + "Emisor")?.Attribute("Rfc") ?? "";
            string[] lista = listasNegras.FirstOrDefault(l => l[0] == rfcEmisor);
            decimal total;
            decimal.TryParse((string)cfdi.Attribute("Total"), NumberStyles.Number, CultureInfo.InvariantCulture, out total);
            return new object[] { new XElement("EnListasNegras", lista != null), new XElement("EstructuraValida", falta == null),
                new XElement("FechaPublicacionListasNegras", lista?[2] ?? ""), new XElement("MensajeError", ""),
                new XElement("MensajeValidacion", falta != null ? "Estructura invalida: " + falta : selloValido ? "Comprobante valido" : "El sello del comprobante no es valido"),
                new XElement("RFCEmisor", rfcEmisor), new XElement("RFCReceptor", (string)cfdi.Element(Cfdi + "Receptor")?.Attribute("Rfc") ?? ""),
                new XElement("SelloValido", selloValido), new XElement("StatusSAT", estado), new XElement("TipoListasNegras", lista?[1] ?? ""),
                new XElement("Total", total), new XElement("UUID", uuid), new XElement("ValidacionRealizada", true) };
        }

        XElement Timbrado(string uuid)
        {
            Guid g;
            string ruta = Guid.TryParse(uuid, out g) ? Path.Combine(timbrados, g.ToString().ToUpper() + ".xml") : null;
            return ruta != null && File.Exists(ruta) ? XElement.Load(ruta) : null;
        }

        /// <summary>What CFDI 3.3 requires that is missing, or null.</summary>
        static string Estructura(XElement c)
        {
            // Only these attributes and nodes are checked for presence, and the two amounts for
            // being numbers. There is no check against the CFDI 3.3 schema or the SAT catalogs,
            // which real stamping applies, so a document a real provider rejects may be stamped
            // here.
            if (c.Name != Cfdi + "Comprobante") return "el nodo raiz no es cfdi:Comprobante";
            if ((string)c.Attribute("Version") != "3.3") return "Version no es 3.3";
            foreach (string a in new[] { "Fecha", "Sello", "NoCertificado", "Certificado", "SubTotal", "Moneda", "Total", "TipoDeComprobante", "LugarExpedicion" })
                if (string.IsNullOrEmpty((string)c.Attribute(a))) return "falta el atributo " + a;
            decimal n;
            foreach (string a in new[] { "SubTotal", "Total" })
                if (!decimal.TryParse((string)c.Attribute(a), NumberStyles.Number, CultureInfo.InvariantCulture, out n)) return "el atributo " + a + " no es un importe";
            var requeridos = new Dictionary<string, string[]> {
                { "Emisor", new[] { "Rfc", "RegimenFiscal" } }, { "Receptor", new[] { "Rfc", "UsoCFDI" } } };
            foreach (var r in requeridos)
            {
                XElement e = c.Element(Cfdi + r.Key);
                if (e == null) return "falta el nodo cfdi:" + r.Key;
                foreach (string a in r.Value) if (string.IsNullOrEmpty((string)e.Attribute(a))) return "falta el atributo " + a + " de cfdi:" + r.Key;
            }
            var conceptos = c.Element(Cfdi + "Conceptos")?.Elements(Cfdi + "Concepto").ToList();
            if (conceptos == null || conceptos.Count == 0) return "falta el nodo cfdi:Conceptos con al menos un cfdi:Concepto";
            foreach (XElement e in conceptos)
                foreach (string a in new[] { "ClaveProdServ", "Cantidad", "ClaveUnidad", "Descripcion", "ValorUnitario", "Importe" })
                    if (string.IsNullOrEmpty((string)e.Attribute(a))) return "falta el atributo " + a + " de cfdi:Concepto";
            return null;
        }

        static string Cadena(XElement comprobante)
        {
            var valores = new List<string>();
            Action<XElement> recorre = null;
            recorre = e =>
            {
                foreach (XAttribute a in e.Attributes())
                    if (!a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None && !(e == comprobante && (a.Name == "Sello" || a.Name == "Certificado")))
                        valores.Add(string.Join(" ", a.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)));
                foreach (XElement h in e.Elements())
                    if (h.Name != Cfdi + "Complemento" && h.Name != Cfdi + "Addenda") recorre(h);
            };
            recorre(comprobante);
            return "||" + string.Join("|", valores) + "||";
        }

        static string CadenaTfd(XElement t)
        {
            // The TFD 1.1 cadena original puts Leyenda between RfcProvCertif and SelloCFD when
            // that attribute is present; here it is always left out.
            return "||1.1|" + string.Join("|", new[] { "UUID", "FechaTimbrado", "RfcProvCertif", "SelloCFD", "NoCertificadoSAT" }.Select(a => (string)t.Attribute(a))) + "||";
        }

        static bool SelloValido(XElement cfdi)
        {
            try
            {
                var llave = new RSACryptoServiceProvider();
                llave.ImportCspBlob(Convert.FromBase64String((string)cfdi.Attribute("Certificado")));
                return Verifica(llave, Cadena(cfdi), (string)cfdi.Attribute("Sello"));
            }
            catch (Exception) { return false; }
        }

        static string Firma(RSACryptoServiceProvider llave, string cadena)
        {
            return Convert.ToBase64String(llave.SignData(Encoding.UTF8.GetBytes(cadena), "SHA256"));
        }

        static bool Verifica(RSACryptoServiceProvider llave, string cadena, string sello)
        {
            try { return llave.VerifyData(Encoding.UTF8.GetBytes(cadena), "SHA256", Convert.FromBase64String(sello)); }
            catch (Exception) { return false; }
        }

        static string NoCertificado(RSACryptoServiceProvider llave)
        {
            byte[] h = new SHA1Managed().ComputeHash(llave.ExportCspBlob(false));
            // In CFDI, NoCertificado is the certificate's 20-digit serial number. Here it is 11
            // fixed digits followed by the first four bytes of the SHA-1 hash of the public blob,
            // taken modulo 1000000000 and padded to nine digits, so the same key always yields the
            // same number.
            return "30001000000" + (BitConverter.ToUInt32(h, 0) % 1000000000).ToString("D9");
        }

        static RSACryptoServiceProvider Llave(string ruta)
        {
            var llave = new RSACryptoServiceProvider(2048);
            if (File.Exists(ruta)) llave.FromXmlString(File.ReadAllText(ruta));
            else File.WriteAllText(ruta, llave.ToXmlString(true));
            return llave;
        }

        /// <summary>A one-page PDF with one line of text per entry.</summary>
        static byte[] Pdf(List<string> lineas)
        {
            Encoding latin = Encoding.GetEncoding("iso-8859-1");
            string texto = "BT /F1 11 Tf 50 790 Td 16 TL " + string.Concat(lineas.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T* ")) + "ET";
            string[] objetos = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + latin.GetByteCount(texto) + " >>\nstream\n" + texto + "\nendstream" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posiciones = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                posiciones.Add(latin.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            int xref = latin.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int p in posiciones) pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objetos.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return latin.GetBytes(pdf.ToString());
        }
    }
}
