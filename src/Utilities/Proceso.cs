/*
 * Turns a tilde-delimited text document into CFDI 3.3 comprobante XML, and posts stamping,
 * cancellation and validation results to configured SOAP endpoints. parseComprobante calls parse,
 * which groups records by their first field and passes each group to a procesa* method. Those
 * methods fill the shared comprobante, ComercioExt11, pagos and DA fields, and procesaAddenda
 * returns the customer addenda text. obtenComercio, obtenPagos and ObtenXML then turn that state
 * into serialized XML; ObtenXML stores the addenda in Addendacomprobante instead of the document.
 * The SendPost methods, the zip and PDF helpers and procesaRespuesta* work only on their arguments
 * and settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;
using Ionic.Zip;
using System.Globalization;
using GalnoBex.Models;
using GalnoBex.Properties;
using RestSharp;
using System.Net;
using System.Security;
using GalnoBex.WS;
using ComercioGalnoBex.Models;

namespace GalnoBex.Utilities
{

    /// <summary>
    /// Holds the state of one parsed document. comprobante is filled by the procesa* methods, the
    /// complement fields stay null until their records appear, and DA collects extra name/value
    /// data per document and per concept. Nothing here is cleared between calls, so a second parse
    /// on the same instance keeps whatever the first set in fields the second does not overwrite.
    /// </summary>
    public class Proceso
    {
        //Objeto Principal
        Comprobante comprobante;
        /// <summary>
        /// Namespace of the CFDI root element. obtenAddenda and quitarAddenda use it to find the
        /// Addenda child by qualified name, because an unqualified lookup would not match
        /// cfdi:Addenda.
        /// </summary>
        XNamespace _cfdi = "http://www.sat.gob.mx/cfd/3";
        /// <summary>
        /// Stays null unless procesaComercio finds a ccomext record. procesaMercancias and
        /// obtenComercio both skip their work while it is null.
        /// </summary>
        ComercioExterior11 ComercioExt11;
        /// <summary>
        /// Created only by a cabpagos record in procesaPago. obtenPagos emits the payment
        /// complement only when this holds at least one Pago.
        /// </summary>
        Pagos pagos;
        /// <summary>
        /// Collects additional data that is not part of the CFDI itself. Global values and
        /// per-concept values, bracketed by AbreConcepto and CierraConcepto, reach
        /// TimbradoModel.datosAdicionales through FinalizaXML.
        /// </summary>
        DatosAdicionales DA;

        /// <summary>
        /// Filled by addAddenda during ObtenXML with the addenda wrapped in cfdi:Addenda, and read
        /// by parseComprobante after parse returns. It stays empty when procesaAddenda produced no
        /// text.
        /// </summary>
        string Addendacomprobante = "";
        /// <summary>
        /// Set by procesaAddenda only for the listed customer numbers. ObtenXML parses it and
        /// places it in the Complemento, not in the addenda.
        /// </summary>
        string AddendaDetallista = "";
        
        public Proceso()
        {
            // Creates the comprobante and DA that every procesa* method writes into. ComercioExt11
            // and pagos are left null, so their complements are emitted only when records for them
            // exist.
            this.comprobante = new Comprobante();
            this.DA = new DatosAdicionales();

        }

        /// <summary>
        /// Appends one line to the log file at pathFile, prefixed with the local time in sortable
        /// format, e.g. 2018-03-22T16:24:51 followed by a space and the text. Any exception from
        /// opening or writing the file ends in the catch and is discarded, so logging never stops
        /// the caller's work.
        /// </summary>
        public void EscribirDoc(string pathFile, string logText)
        {
            int count = 0;
            try
            {
                do
                {
                    // File.AppendText creates the file when it is missing. The using block flushes
                    // and closes the writer after the single line, so the file is not held open
                    // between calls.
                    using (System.IO.StreamWriter w = System.IO.File.AppendText(pathFile))
                    {
                        w.WriteLine(DateTime.Now.ToString("s") + " " + logText);
                        count = 2;
                    }
                } while (count < 2);
            }
            catch (Exception)
            {
                count++;
            }
        }
        /*
         * Funcion que genera un Zip del documento y el PDF
         */
        public string ObtenZip(string usr, string psw, string xml, string uuid)
        {
            // The archive goes through a file named after the UUID in Settings.rutaZip: it is
            // saved, read back as bytes and deleted before the Base64 text is returned. For uuid
            // abc the archive holds abc.xml, with the UTF-8 bytes of xml, and abc.pdf, with the
            // bytes from ObtenPdf.
            string zipname = Path.Combine(Settings.Default.rutaZip,uuid + ".zip");
            byte[] fileBytes;
            // crear un zip
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // se convierte los documentos a memory stream
                    byte[] vs = System.Text.Encoding.UTF8.GetBytes(xml);

                    // The PDF is fetched once, outside the retry loops below; DownloadPdf already
                    // asks the service up to four times. Any exception from it goes to the outer
                    // catch and becomes the generic zip error.
                    byte[] pf = ObtenPdf(usr, psw, uuid);

                    // Each AddEntry gets up to four tries. count starts at 1, a failure adds one,
                    // success jumps to 5, and the loop runs while count is under 5, so attempts
                    // happen at 1, 2, 3 and 4. If all four fail, the archive is saved without that
                    // entry.
                    int count = 1;
                    do
                    {
                        try
                        {
                            // Each entry reads from its own MemoryStream over the byte array, and
                            // the zip library reads these streams when Save runs, not here.
                            zip.AddEntry(uuid + ".xml", new MemoryStream(vs));
                            count = 5;
                        }
                        catch (Exception ex)
                        {
                            count++;
                        }
                    } while (count < 5);
                    // The PDF entry uses the same four-try scheme with its own counter.
                    int count1 = 1;                    
                    do
                    {
                        try
                        {
                            zip.AddEntry(uuid + ".pdf", new MemoryStream(pf));
                            count1 = 5;
                        }
                        catch (Exception ex)
                        {
                            count1++;
                        }
                    } while (count1 < 5);

                    // Save writes the whole archive to zipname. It must run before the using block
                    // disposes the ZipFile, and ReadAllBytes after the block needs the file to
                    // exist.
                    zip.Save(zipname);
                }

                fileBytes = File.ReadAllBytes(zipname);
                // The temporary zip is deleted right after reading, so only the returned Base64
                // text survives the call.
                File.Delete(zipname);
            }
            catch (Exception e)
            {
                // Every failure, including a failed PDF download or a missing rutaZip folder, ends
                // up with this one message; the inner exception is not attached.
                throw new Exception("Error al generar el docuento Zip");
            }
            // Base64 grows the data by about a third: every 3 bytes of the archive become 4
            // characters.
            return Convert.ToBase64String(fileBytes);
        }

        /// <summary>
        /// Builds a SOAP response envelope from a RespuestaNombre, saves it to docres and posts it
        /// to Settings.urlWS with HTTP basic authentication. The text fields in respuesta are the
        /// AES-encrypted strings made by procesaRespuestaNombre, so the envelope carries
        /// ciphertext; only the log line decrypts the error message. Returns the name of the HTTP
        /// status code, such as OK for 200.
        /// </summary>
        internal string SendPost(RespuestaNombre respuesta, string logpath, TimbradoModel tim,string docres)
        {
            Utilerias util = new Utilerias();
            // The template holds every element empty, and the branches below fill each one by
            // replacing its exact empty pair, e.g. <UUID></UUID> becomes <UUID>value</UUID>. Any
            // change to the spelling of an empty pair here makes the matching Replace do nothing,
            // without an error.
            string xml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:jalrero.telmevik.poc\">\r\n   <soapenv:Header/>\r\n   <soapenv:Body>\r\n      <urn:MT_TELMEVIK_DocumentResponse>\r\n         <DocumentoResult>\r\n               <Archivo></Archivo>\r\n\t\t         <CodigoError></CodigoError>\r\n\t\t         <Exitoso></Exitoso>\r\n\t\t         <MensajeError></MensajeError>\r\n\t\t         <TFD></TFD>\r\n\t\t         <UUID></UUID>\r\n\t\t         <XMLTimbrado></XMLTimbrado>\r\n                 <Nombre></Nombre>\r\n            </DocumentoResult>\r\n      </urn:MT_TELMEVIK_DocumentResponse>\r\n   </soapenv:Body>\r\n</soapenv:Envelope>";
            // Exitoso is copied unencrypted by procesaRespuestaNombre, which is why it can be
            // tested directly here.
            if (respuesta.Exitoso)
            {
                // EscapaXml returns null for a null field, and concatenating null adds nothing, so
                // a missing value gives an empty element rather than an exception.
                xml = xml.Replace("<Archivo></Archivo>", "<Archivo>" + EscapaXml(respuesta.Archivo) + "</Archivo>");
                xml = xml.Replace("<Exitoso></Exitoso>", "<Exitoso>true</Exitoso>");
                xml = xml.Replace("<TFD></TFD>", "<TFD>" + EscapaXml(respuesta.TFD) + "</TFD>");
                xml = xml.Replace("<UUID></UUID>", "<UUID>" + EscapaXml(respuesta.UUID) + "</UUID>");
                xml = xml.Replace("<XMLTimbrado></XMLTimbrado>", "<XMLTimbrado>" + EscapaXml(respuesta.XMLTimbrado) + "</XMLTimbrado>");
                xml = xml.Replace("<Nombre></Nombre>", "<Nombre>" + EscapaXml(respuesta.Nombre) + "</Nombre>");
                // A success is logged with the generated CFDI text from tim.xml, not with the
                // stamped XML.
                EscribirDoc(logpath, "Documento timbrado Exitosamente" + Environment.NewLine + tim.xml);
            }
            else
            {
                // On failure Archivo, TFD, UUID and XMLTimbrado stay empty, and only Exitoso, the
                // two error fields and Nombre are filled.
                xml = xml.Replace("<Exitoso></Exitoso>", "<Exitoso>false</Exitoso>");
                xml = xml.Replace("<MensajeError></MensajeError>", "<MensajeError>" + EscapaXml(respuesta.MensajeError) + "</MensajeError>");
                xml = xml.Replace("<CodigoError></CodigoError>", "<CodigoError>" + EscapaXml(respuesta.CodigoError) + "</CodigoError>");
                xml = xml.Replace("<Nombre></Nombre>", "<Nombre>" + EscapaXml(respuesta.Nombre) + "</Nombre>");
                // MensajeError was encrypted by procesaRespuestaNombre. It is decrypted here only
                // for the log, while the envelope above carries the encrypted form.
                EscribirDoc(logpath, "Documento Con el siguiente error: " + util.AESDecrypt(respuesta.MensajeError) + Environment.NewLine + tim.xml);
            }
            // The envelope is written to docres before the request, so the file exists even when
            // the post fails or throws.
            File.WriteAllText(docres, xml);
            // Setting SecurityProtocol changes the protocol for every later ServicePointManager
            // connection in the process, not only for this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Every 99Z in the configured URL is replaced by an ampersand. A setting ending in
            // ?a=199Zb=2, for example, is requested as ?a=1&b=2.
            var client = new RestClient(Settings.Default.urlWS.Replace("99Z","&"));
            var req = new RestRequest(Method.POST);
            // Basic authentication value: user and password joined by a colon, UTF-8 encoded, then
            // Base64 encoded. User u with password p gives u:p, which becomes Basic dTpw.
            string authInfo = Settings.Default.usuarioWS + ":" + Settings.Default.pswWS;
            authInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
            authInfo = "Basic " + authInfo;
            req.AddHeader("content-type", "text/xml");
            // The envelope is the raw request body; RestSharp uses a RequestBody parameter's name
            // as the body's content type.
            req.AddParameter("application/xml", xml, ParameterType.RequestBody);
            if (authInfo != null)
            {
                req.AddHeader("Authorization", authInfo);
            }
            // Execute does not throw on HTTP error codes. The caller sees only the status name
            // returned below, and the response body is never read.
            IRestResponse res = client.Execute(req);
            return res.StatusCode.ToString();
        }

        /// <summary>
        /// Same flow as SendPost for a cancellation result, posted to Settings.urlWSCancel. On
        /// failure the error is logged as given, and guardaregistro may insert a
        /// cancelacionregistros row for the UUID using the stored stamp data.
        /// </summary>
        internal string SendPostCancelacion(RespuestaCancelacionNombre respuesta, string logpath, respuestaCancelacion res, string docres, string nombre, string uuid)
        {
            // Same empty-pair template scheme as SendPost. The Replace calls below depend on the
            // exact text of each empty element, not on the spaces around it.
            string xml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:jalrero.com.0373_cancelledDocuments_TELMEVIK_to_AS400\">\r\n   <soapenv:Header/>\r\n   <soapenv:Body>\r\n      <urn:MT_TELMEVIK_Cancellation>\r\n         <CancelaDocumentoResponse>\r\n            <CancelaDocumentoResult>               \r\n               <AcuseCancelacion></AcuseCancelacion>               \r\n               <CancelacionExitosa></CancelacionExitosa>               \r\n               <CodigoError></CodigoError>               \r\n               <MensajeError></MensajeError>               \r\n               <UUID></UUID>               \r\n               <Nombre></Nombre>\r\n            </CancelaDocumentoResult>\r\n         </CancelaDocumentoResponse>\r\n      </urn:MT_TELMEVIK_Cancellation>\r\n   </soapenv:Body>\r\n</soapenv:Envelope>";

            // CancelacionExitosa picks the branch: a success fills the acknowledgement and UUID, a
            // failure fills the error fields. Nombre is filled in both.
            if (respuesta.CancelacionExitosa)
            {
                xml = xml.Replace("<CancelacionExitosa></CancelacionExitosa>", "<CancelacionExitosa>true</CancelacionExitosa>");                
                xml = xml.Replace("<AcuseCancelacion></AcuseCancelacion>", "<AcuseCancelacion>" + EscapaXml(respuesta.AcuseCancelacion) + "</AcuseCancelacion>");
                xml = xml.Replace("<UUID></UUID>", "<UUID>" + EscapaXml(respuesta.UUID) + "</UUID>");
                xml = xml.Replace("<Nombre></Nombre>", "<Nombre>" + EscapaXml(respuesta.Nombre) + "</Nombre>");
                // Only the UUID from the cancellation response is logged, not the document.
                EscribirDoc(logpath, "Documento Cancelado Exitosamente" + Environment.NewLine + res.UUID);
            }
            else
            {
                xml = xml.Replace("<CancelacionExitosa></CancelacionExitosa>", "<CancelacionExitosa>false</CancelacionExitosa>");
                xml = xml.Replace("<MensajeError></MensajeError>", "<MensajeError>" + EscapaXml(respuesta.MensajeError) + "</MensajeError>");
                xml = xml.Replace("<CodigoError></CodigoError>", "<CodigoError>" + EscapaXml(respuesta.CodigoError) + "</CodigoError>");
                xml = xml.Replace("<Nombre></Nombre>", "<Nombre>" + EscapaXml(respuesta.Nombre) + "</Nombre>");
                // Unlike SendPost, MensajeError is logged here as given, without AES decryption.
                EscribirDoc(logpath, "Documento cancelaro Con el siguiente error: " + respuesta.MensajeError + Environment.NewLine + res.UUID);
                // The database step runs before the envelope is written and posted. guardaregistro
                // swallows its own errors, so a database problem does not stop the post.
                guardaregistro(res, nombre, uuid);
            }
            File.WriteAllText(docres, xml);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Posts to the cancellation URL setting, with the same 99Z replacement, TLS setting
            // and credentials as SendPost.
            var client = new RestClient(Settings.Default.urlWSCancel.Replace("99Z", "&"));
            var req = new RestRequest(Method.POST);
            string authInfo = Settings.Default.usuarioWS + ":" + Settings.Default.pswWS;
            authInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
            authInfo = "Basic " + authInfo;
            req.AddHeader("content-type", "text/xml");
            req.AddParameter("application/xml", xml, ParameterType.RequestBody);
            if (authInfo != null)
            {
                req.AddHeader("Authorization", authInfo);
            }
            IRestResponse res2 = client.Execute(req);
            return res2.StatusCode.ToString();
        }

        /// <summary>
        /// Builds the validation response envelope by direct concatenation, writes it to docres and
        /// posts it to Settings.urlWSCancel, the same setting SendPostCancelacion uses.
        /// ValidacionExitosa is a bool, so ToString writes True or False with a capital letter,
        /// while the other two senders write lowercase true or false. Nombre comes from the nombre
        /// argument, not from respuesta.
        /// </summary>
        internal string SendPostValidacion(RespuestaValidacion respuesta, string logpath, respuestaValidacion res, string docres, string nombre, string uuid)
        {
            // Text fields go through EscapaXml, but the values written with ToString are inserted
            // as they are. Every element has the aut prefix, bound on the envelope root.
            string xml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tim=\"https://timbrador.telmevik.mx\" xmlns:aut=\"http://schemas.datacontract.org/2004/07/GalnoBex.Models\">\n" +
                    "<soapenv:Header/>\n" +
                    "<soapenv:Body>\n" +
                    "   <tim:ValidaComprobanteResponse>         \n" +
                "<tim:ValidaComprobanteResult>            \n" +
                 "<aut:ValidacionExitosa>"+ respuesta.ValidacionExitosa.ToString() +"</aut:ValidacionExitosa>\n" +
                "<aut:MensajeError>"+ EscapaXml(respuesta.MensajeError) +"</aut:MensajeError>            \n" +
                "<aut:ListasNegras>"+ respuesta.ListasNegras.ToString() +"</aut:ListasNegras>            \n" +
                "<aut:TipoListaNegra>"+ EscapaXml(respuesta.TipoListaNegra) +"</aut:TipoListaNegra>           \n" +
                "<aut:EstructuraValida>"+ respuesta.EstructuraValida.ToString() +"</aut:EstructuraValida>            \n" +
                "<aut:MensajeValidacion>"+ EscapaXml(respuesta.MensajeValidacion) +"</aut:MensajeValidacion>            \n" +
                "<aut:UUID>"+ EscapaXml(respuesta.UUID) +"</aut:UUID>            \n" +
                "<aut:Total>"+ EscapaXml(respuesta.Total) +"</aut:Total>            \n" +
                "<aut:RFCEmisor>"+ EscapaXml(respuesta.RFCEmisor) + "</aut:RFCEmisor>        \n" +
                "<aut:RFCReceptor>"+ EscapaXml(respuesta.RFCReceptor) + "</aut:RFCReceptor>        \n" +
                "<aut:StatusSAT>" + EscapaXml(respuesta.StatusSAT) + "</aut:StatusSAT>            \n" +
                "<aut:Nombre>" + EscapaXml(nombre) + "</aut:Nombre>\n" +
                "</tim:ValidaComprobanteResult>\n" +
                "</tim:ValidaComprobanteResponse>\n" +
                "</soapenv:Body>\n" +
                "</soapenv:Envelope>\n";

            // The result only decides which log line is written; the envelope has the same shape
            // either way.
            if (respuesta.ValidacionExitosa)
            {
                EscribirDoc(logpath, "Documento ValidacionExitosa" + Environment.NewLine + res.UUID);
            }
            else
            {
                EscribirDoc(logpath, "Documento Validacioneduy3t2fyuhwkJhe5ur4444444jer5t8tu78uurrrrrryfut5gu87tyg7fjhduetbbbbbbvgvgdyytugyftfrdrfgfwuebguytf6rtf6trfyreyg4ryyyyyhfyrfrgtrfgyurgyjuekgtnmkmknhyyjhjjikhojyujlkykujnh, Con el siguiente error: " + respuesta.MensajeError + Environment.NewLine + res.UUID);
            }
            File.WriteAllText(docres, xml);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var client = new RestClient(Settings.Default.urlWSCancel.Replace("99Z", "&"));
            var req = new RestRequest(Method.POST);
            string authInfo = Settings.Default.usuarioWS + ":" + Settings.Default.pswWS;
            authInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
            authInfo = "Basic " + authInfo;
            req.AddHeader("content-type", "text/xml");
            req.AddParameter("application/xml", xml, ParameterType.RequestBody);
            if (authInfo != null)
            {
                req.AddHeader("Authorization", authInfo);
            }
            IRestResponse res2 = client.Execute(req);
            return res2.StatusCode.ToString();
        }

        /// <summary>
        /// Escapes the five XML special characters in the value's ToString text through
        /// SecurityElement.Escape, e.g. A&lt;B &amp; C becomes A&amp;lt;B &amp;amp; C. A null value
        /// stays null, which the callers' string concatenation turns into an empty element body.
        /// </summary>
        private static string EscapaXml(object valor)
        {
            return valor == null ? null : SecurityElement.Escape(valor.ToString());
        }

        /// <summary>
        /// Records a failed cancellation whose error message contains proceso in any letter case,
        /// copying issuer, receiver and total from the stored timbres row for the UUID. Nothing is
        /// written when the cancellation succeeded, when the message lacks that word, or when no
        /// stamp with that UUID exists. Every exception, a null MensajeError included, is
        /// swallowed, so the caller never learns whether the row was saved.
        /// </summary>
        private void guardaregistro(respuestaCancelacion res, string nombre, string uuid)
        {
            try
            {
                prodcepdiEntities db = new prodcepdiEntities();
                if (!res.CancelacionExitosa)
                {
                    // ToLower makes the match case-insensitive, so Proceso and PROCESO both
                    // qualify.
                    if (res.MensajeError.ToLower().Contains("proceso"))
                    {
                        // Only the first stamp with this UUID is used; without one no row is
                        // added.
                        timbres tim = db.timbres.FirstOrDefault(u => u.uuid == uuid);
                        if (tim != null)
                        {
                            cancelacionregistros reg = new cancelacionregistros();
                            reg.fecharegistro = DateTime.Now;
                            reg.identificador = nombre;
                            reg.idcliente = Settings.Default.idcliente;
                            // A new row starts with intentos 1 and status 1. total is stored as
                            // the text form of the stamp's total.
                            reg.intentos = 1;
                            reg.rfcemisor = tim.rfcemisor;
                            reg.rfcreceptor = tim.rfcreceptor;
                            reg.status = 1;
                            reg.total = tim.total.ToString();
                            reg.uuid = uuid;
                            db.cancelacionregistros.Add(reg);
                            db.SaveChanges();
                        }
                    }
                }
                // The context is disposed only on the normal path; when an exception occurs, the
                // empty catch is reached first.
                db.Dispose();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Calls ObtenPdf until a call returns without throwing, at most four times. count starts
        /// at 1, each exception adds one, and the loop stops when count reaches 5; null is returned
        /// when all four attempts throw. A call that returns normally is returned at once, because
        /// DownloadPdf hands back the last response's PDF whether or not it reported success.
        /// </summary>
        public byte[] ObtenPdfConReintentos(string usr, string psw, string uuid)
        {
            try
            {
                int count = 1;
                do
                {
                    try
                    {
                        byte[] pdf = ObtenPdf(usr, psw, uuid);
                        count = 5;
                        return pdf;                        
                    }
                    catch (Exception ex)
                    {
                        count++;
                    }
                } while (count < 5);
            }
            catch (Exception e)
            {
                throw new Exception("Proceso.Obtenpdf Error al generar el docuento Pdf");
            }
            return null;
        }
        /*
         * Funcion que genera un PDF del documento 
         */
        private byte[] ObtenPdf(string usuario, string password, String UUID)
        {
            // Direct pass-through: retrying and endpoint selection happen in DownloadPdf.
            return DownloadPdf(usuario, password, UUID);
        }

        /*
         * Servicio para generar el PDF
         */
        private byte[] DownloadPdf(string usuario, string password, string UUID)
        {
            // Calls the WS proxy's ObtenerPDF for the UUID, choosing the production or demo path
            // under Settings.urlTimbrador.
            WS.WS ws = new WS.WS();
            respuestaPDF res = new respuestaPDF();
            int count = 0;
            // Only the exact value P selects the production path; any other value, including
            // lowercase p or an empty string, uses the demo path.
            if (Settings.Default.Ambiente == "P")
            {
                ws.Url = Settings.Default.urlTimbrador + "/WSProduccion/WS?WSDL";
            }
            else
            {
                ws.Url = Settings.Default.urlTimbrador + "/WSDemo/WS?WSDL";

            }
            // Up to four calls. count starts at 0, a failed answer adds one, success sets 5, and
            // the loop runs while count is under 4, so attempts happen at 0, 1, 2 and 3. An
            // exception from ObtenerPDF is not caught here and leaves at once.
            do
            {
                res = ws.ObtenerPDF(usuario, password, UUID);
                if (res.Exitoso)
                {
                    count = 5;
                }
                else
                {
                    count++;
                }
            } while (count < 4);
            // Returns the PDF field of the last response, even when Exitoso stayed false after all
            // four calls; the caller gets no exception for an unsuccessful answer.
            return res.PDF;
        }

        /*
         * Recibe la respuesta del WS y la convierte
         */
        public Respuesta procesaRespuesta(respuestaTimbrado res, string zipFile)
        {
            //Recibe la respuesta y la convierte a Respuesta del Api
            Respuesta response = new Respuesta();
            // Copies the service answer field by field into the API response and sets Archivo to
            // the zip text given by the caller. Any failure, such as a null res, is rethrown with
            // the message prefix, and the original stack is dropped.
            try
            {
                response.CodigoError = res.CodigoError;
                response.Exitoso = res.Exitoso;
                response.MensajeError = res.MensajeError;
                response.TFD = res.TFD;
                response.UUID = res.UUID;
                response.XMLTimbrado = res.XMLTimbrado;
                // Archivo carries the caller's zip string, usually the Base64 output of ObtenZip,
                // and not anything taken from res.
                response.Archivo = zipFile;
                if (res.Exitoso)
                {
                    response.Exitoso = true;
                }
                else
                {
                    response.Exitoso = false;
                }
            }
            catch (Exception ex)
            {
                response.Exitoso = false;
                throw new Exception("Al procesar la respuesta :" + ex.Message);
            }
            return response;
        }
        
        /// <summary>
        /// Maps a stamping answer to a RespuestaNombre. Its text fields and the PDF are encrypted
        /// with Utilerias.AESEncrypt, while Exitoso is copied as the plain bool that SendPost
        /// tests. Nombre is not set here. A null res or a failure inside encryption is rethrown
        /// with the message prefix, and the original stack is dropped.
        /// </summary>
        public RespuestaNombre procesaRespuestaNombre(respuestaTimbrado res, byte[] pdf)
        {
            //Recibe la respuesta y la convierte a Respuesta del Api
            Utilerias util = new Utilerias();
            RespuestaNombre response = new RespuestaNombre();
            try
            {
                // CodigoError goes through ToString before encryption, so the code is encrypted as
                // text.
                response.CodigoError = util.AESEncrypt(res.CodigoError.ToString());
                response.Exitoso = res.Exitoso;
                response.MensajeError = util.AESEncrypt(res.MensajeError);
                response.TFD = util.AESEncrypt(res.TFD);
                response.UUID = util.AESEncrypt(res.UUID);
                response.XMLTimbrado = util.AESEncrypt(res.XMLTimbrado);
                // The PDF bytes are passed to the byte-array overload of AESEncrypt, so Archivo
                // holds encrypted text instead of raw Base64.
                response.Archivo = util.AESEncrypt(pdf);
                if (res.Exitoso)
                {
                    response.Exitoso = true;
                }
                else
                {
                    response.Exitoso = false;
                }
            }
            catch (Exception ex)
            {
                response.Exitoso = false;
                throw new Exception("Al procesar la respuesta :" + ex.Message);
            }
            return response;
        }
        /// <summary>
        /// Entry point for the text document. parse fills the instance state and returns the CFDI
        /// XML; only after that call are Addendacomprobante and DA complete, which is why both are
        /// read after it. datosAdicionales is whatever DA.FinalizaXML builds from all values the
        /// procesa* methods added.
        /// </summary>
        public TimbradoModel parseComprobante(string documento)
        {
            TimbradoModel resp = new TimbradoModel();
            string cfdi=parse(documento);
            resp.addenda = Addendacomprobante;         
            resp.xml = cfdi;
            resp.datosAdicionales = DA.FinalizaXML();
            return resp;
        }

        /// <summary>
        /// Returns the cfdi:Addenda element of the root as XML text. It returns an empty string
        /// when there is no such element or when documento does not parse. The Remove only changes
        /// the parsed copy, which is then discarded, so documento itself is untouched.
        /// </summary>
        private string obtenAddenda(string documento)
        {
            string addenda = string.Empty;
            XElement adenda = null;
            XElement cfdi = null;
            try
            {
                cfdi = XElement.Parse(documento);
                adenda = cfdi.Element(_cfdi + "Addenda");
                if (adenda != null)
                {
                    addenda = adenda.ToString();
                    cfdi.Element(_cfdi + "Addenda").Remove();
                }
            }
            catch (Exception)
            {

            }
            return addenda;
        }

        /// <summary>
        /// Inserts the addenda text right after every closing cfdi:Complemento tag, separated by
        /// two spaces, a newline, a carriage return and a tab. Without that tag the XML comes back
        /// unchanged. Any exception, such as one from a null xml, also returns xml as given.
        /// </summary>
        public string agregaAddenda(string xml, string addenda)
        {
            try
            {
                if (xml.Contains("</cfdi:Complemento>"))
                {
                    xml = xml.Replace("</cfdi:Complemento>", "</cfdi:Complemento>  \n\r\t" + addenda);
                }
            }
            catch (Exception)
            {

            }
            return xml;
        }

        /// <summary>
        /// Returns documento, parsed and written out again, without its cfdi:Addenda child.
        /// XElement.ToString reformats the text with indentation and leaves out the XML
        /// declaration, so the output differs in layout from the input.
        /// </summary>
        private string quitarAddenda(string documento)
        {
            XElement cfdi = null;
            try
            {
                cfdi = XElement.Parse(documento);
                if (cfdi.Element(_cfdi + "Addenda") != null)
                {
                    cfdi.Element(_cfdi + "Addenda").Remove();
                }
            }
            catch (Exception)
            {

            }
            return cfdi.ToString();
        }

        /// <summary>
        /// Splits the input into lines at \n, keeps only lines that contain a tilde, and uses the
        /// first tilde field of each, in any case, as the record type. The procesa* calls run in a
        /// fixed order that later steps rely on, as the notes on each call explain. Any exception
        /// is printed to the console and rethrown with only its message.
        /// </summary>
        private string parse(string documento)
        {
            string xml = "";
            // On CRLF input each line keeps a trailing \r, which most procesa* methods strip per
            // record before splitting. A line such as linfac~1~ABC~2 is kept; a line with no tilde
            // is dropped.
            List<string> doc = documento.Split(new string[] { "\n" }, StringSplitOptions.None).Where(a => a.Contains("~")).ToList();
            try
            {
                // Counts only tilde lines, so an input with text but no tilde fields is rejected
                // as having no valid structure.
                if (doc.Count > 0)
                {
                    // Only the first cabfac record is used; any later one is ignored. When there
                    // is no cabfac, the null record makes procesaComprobante do nothing.
                    procesaComprobante(doc.FirstOrDefault(a => a.Split('~')[0].ToLower().Equals("cabfac")));
                    // procesaImpuestos writes only into comprobante.Impuestos, which exists only
                    // if the cabfac record carried a tax total, so it must run after
                    // procesaComprobante.
                    procesaImpuestos(doc.Where(a => a.Split('~')[0].ToLower().Equals("impfac")).ToList());

                    // linadd records go to procesaConceptos as well. There they are matched to
                    // linfac lines by line number for per-concept extra data, and they are read
                    // again below for the addenda. Concepts also need Moneda from cabfac.
                    procesaConceptos(doc.Where(a => a.Split('~')[0].ToLower().Equals("linfac") || a.Split('~')[0].ToLower().Equals("implfac") || a.Split('~')[0].ToLower().Equals("prdlfac") || a.Split('~')[0].ToLower().Equals("adulfac") || a.Split('~')[0].ToLower().Equals("linadd")).ToList());
                    // A cabpagos record rewrites Serie, Folio, Fecha, Emisor, Receptor, totals and
                    // Conceptos. In a document with both headers, the payment header therefore
                    // overrides what cabfac and the linfac lines set.
                    procesaPago(doc.Where(a => a.Split('~')[0].ToLower().Equals("cabpagos") || a.Split('~')[0].ToLower().Equals("cpago") || a.Split('~')[0].ToLower().Equals("cpagodr") || a.Split('~')[0].ToLower().Equals("cpagoimpuestos") || a.Split('~')[0].ToLower().Equals("cpagoimpuesto")).ToList());
                    // Runs after both headers, because the headers set
                    // CfdiRelacionados.TipoRelacion and this call only adds the UUID list to that
                    // object, or creates one.
                    procesaRelacionados(doc.Where(a => a.Split('~')[0].ToLower().Equals("cfdirel")).ToList());
                    // Besides the ccomext record it receives the first cabfac, destinatar and
                    // domicilio records, because the foreign-trade issuer and receiver addresses
                    // come from cabfac positions.
                    procesaComercio(doc.FirstOrDefault(a => a.Split('~')[0].ToLower().Equals("ccomext")), doc.FirstOrDefault(a => a.Split('~')[0].ToLower().Equals("cabfac")), doc.FirstOrDefault(a => a.Split('~')[0].ToLower().Equals("destinatar")), doc.FirstOrDefault(a => a.Split('~')[0].ToLower().Equals("domicilio")));
                    // Needs ComercioExt11 from the previous call; without a ccomext record the
                    // merchandise records are ignored.
                    procesaMercancias(doc.Where(a => a.Split('~')[0].ToLower().Equals("cmerc") || a.Split('~')[0].ToLower().Equals("cdesce")).ToList());                    
                    // The addenda uses cabadd, descadd and linadd, plus every linfac line so that
                    // each linadd can take quantity and prices from the linfac with the same line
                    // number. It also sets Receptor.consignatario and Receptor.pais, which
                    // ObtenXML reads for the fiscal legend, so it must run before ObtenXML. It
                    // reads Fecha, Folio, totals, Impuestos, Emisor and Receptor already in place.
                    string addenda = procesaAddenda(doc.Where(a => a.Split('~')[0].ToLower().Equals("cabadd") || a.Split('~')[0].ToLower().Equals("descadd") || a.Split('~')[0].ToLower().Equals("linadd")).ToList(), doc.Where(a => a.Split('~')[0].ToLower().Equals("linfac")).ToList());
                    // obtenPagos runs after obtenComercio and replaces Complemento outright. If a
                    // document has both, only the payment complement survives; ObtenXML adds its
                    // own nodes after it.
                    obtenComercio();
                    obtenPagos();
                    // The addenda text is passed in but does not end up in the returned XML;
                    // ObtenXML stores it in Addendacomprobante.
                    xml = ObtenXML(addenda);
                }
                else
                {
                    // Thrown inside the try, so it reaches the caller through the catch below with
                    // the same message.
                    throw new Exception("El documento no contiene una estructura valida");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // A new Exception keeps only the message; the type and stack of the original, such
                // as a FormatException from a decimal field, are lost.
                throw new Exception(e.Message);
            }
            return xml;
        }

        /// <summary>
        /// Builds the customer addenda from cabadd, descadd and linadd records. listfac gives the
        /// linfac lines matched by line number. The first matching layout wins: the adendaSelbeto
        /// layout when header extras or descadd text exist; then the Factura layout when header
        /// references exist and no TipoAddenda or delivery number was given; then the factura
        /// layout when an exchange rate or any per-line bill of lading, packing list or ASN was
        /// given; then the layout named after TipoAddenda.
        /// </summary>
        private string procesaAddenda(List<string> list, List<string> listfac)
        {
            // formatoTipoAddenda is set by a TipoAddenda or by a delivery-document number in
            // cabadd. formatoFactura is set by an exchange rate in cabadd, or by a bill of lading,
            // packing list or ASN on any linadd. Both feed the layout choice after the loop.
            bool formatoTipoAddenda = false;
            bool formatoFactura = false;
            string addenda = string.Empty;
            string atributosFactura = string.Empty;
            string versionconformat = string.Empty;
            string TipoAddenda = "";
            string partesTipoAddenda = string.Empty;
            // The pieces of every layout are built together in one pass over the records, and only
            // one set is used at the end. The Factura layout uses refconformat, tipomoneda,
            // codigoproveedor, planta and detallemabe. The factura layout uses atributosFactura,
            // atributosmoneda, idProveedor, plantacodigo and partesFactura. The TipoAddenda layout
            // uses versionconformat, noproveedor, nodoccomplementa and partesTipoAddenda.
            // adendaSelbeto uses atributosSelbeto, descripcionadicional and conceptosSelbeto.
            string partesFactura = string.Empty;
            string noproveedor = string.Empty;
            string codigoproveedor = string.Empty;
            string nodoccomplementa = string.Empty;
            string planta = string.Empty;
            string plantacodigo = string.Empty;
            string tipomoneda = string.Empty;
            string atributosmoneda = string.Empty;
            string refconformat = string.Empty;
            string detallemabe = string.Empty;
            string conceptosSelbeto = string.Empty;
            string atributosSelbeto = string.Empty;
            string descripcionadicional = string.Empty;
            string OrdenCompra = string.Empty;
            string Remision = string.Empty;
            string Adicionalultimoconcepto = string.Empty;
            string numerocliente = string.Empty;
            string idProveedor = string.Empty;
            decimal imp;
            try
            {
                foreach (string line in list)
                {
                    // Every field is escaped for XML before splitting. The ampersand is replaced
                    // first, so the entities added by the later replacements are not escaped
                    // twice: A&B <1> becomes A&amp;B &lt;1&gt;. These escaped values go both into
                    // the addenda attributes and into DA, and \r is removed from the last field.
                    string[] cadena = line.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "").Split('~');
                    if (cadena[0].ToLower().Equals("cabadd"))
                    {
                        // The cabadd record is read by fixed position. Fields up to index 49 must
                        // exist or IndexOutOfRangeException is thrown. Fields 50 to 66 are read
                        // only when the record has them.
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            // refconformat collects the attributes of the Factura layout root.
                            // ordenCompra, version, tipoDocumento and referencia1 are added in
                            // that order when present.
                            refconformat += " ordenCompra=\"" + cadena[3] + "\"";
                            DA.AgregaDatoAdicionalGlobal("ordenCompra", cadena[3]);
                        }
                        if (!string.IsNullOrEmpty(cadena[8]))
                        {
                            // Field 8 feeds three layouts at once: a Proveedor child element for
                            // Factura, a NoProveedor attribute for the TipoAddenda layout, and a
                            // codigo attribute on the factura layout's proveedor element.
                            codigoproveedor += "<renmeno:Proveedor codigo=\"" + cadena[8] + "\"/>\r\n";
                            noproveedor += "NoProveedor=\"" + cadena[8] + "\"";
                            idProveedor += " codigo=\"" + cadena[8] + "\"";
                            DA.AgregaDatoAdicionalGlobal("Proveedor", cadena[8]);
                        }
                        if (!string.IsNullOrEmpty(cadena[12]))
                        {
                            // Field 12, the delivery plant, likewise becomes an Entrega element
                            // for Factura and a codigo attribute on the factura layout's destino
                            // element.
                            planta += "<renmeno:Entrega plantaEntrega=\"" + cadena[12] + "\"/>\r\n";
                            plantacodigo += " codigo=\"" + cadena[12] + "\"";
                            DA.AgregaDatoAdicionalGlobal("plantaEntrega", cadena[12]);
                        }
                        if (!string.IsNullOrEmpty(cadena[22]))
                        {
                            tipomoneda += "<renmeno:Moneda tipoMoneda=\"" + cadena[22] + "\"/>\r\n";
                            atributosmoneda += " tipoMoneda=\"" + cadena[22] + "\"";
                            DA.AgregaDatoAdicionalGlobal("tipoMoneda", cadena[22]);
                        }
                        if (!string.IsNullOrEmpty(cadena[23]))
                        {
                            // An exchange rate alone is enough to select the factura layout,
                            // provided the adendaSelbeto and Factura conditions, which are tested
                            // first, do not hold.
                            atributosmoneda += " tipoCambio=\"" + cadena[23] + "\"";
                            DA.AgregaDatoAdicionalGlobal("tipoCambio", cadena[23]);
                            formatoFactura = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[30]))
                        {
                            refconformat += " version=\"" + cadena[30] + "\"";
                            versionconformat += " Version=\"" + cadena[30] + "\"";
                            atributosFactura += " version=\"" + cadena[30] + "\"";
                            DA.AgregaDatoAdicionalGlobal("version", cadena[30]);
                        }
                        if (!string.IsNullOrEmpty(cadena[31]))
                        {
                            versionconformat += " TipoAddenda=\"" + cadena[31] + "\"";
                            // TipoAddenda becomes the element prefix of the whole TipoAddenda
                            // layout: the value PMT gives <PMT:Factura ...>, <PMT:Proveedor .../>
                            // and <PMT:Parte .../>. ObtenXML declares namespaces for eight such
                            // prefixes on the root.
                            TipoAddenda = cadena[31];
                            formatoTipoAddenda = true;
                            DA.AgregaDatoAdicionalGlobal("TipoAddenda", cadena[31]);
                        }
                        if (!string.IsNullOrEmpty(cadena[32]))
                        {
                            refconformat += " tipoDocumento=\"" + cadena[32] + "\"";
                            atributosFactura += " tipoDocumento=\"" + cadena[32] + "\"";
                            DA.AgregaDatoAdicionalGlobal("tipoDocumento", cadena[32]);
                        }
                        if (!string.IsNullOrEmpty(cadena[33]))
                        {
                            versionconformat += " TipoDocumentoFiscal=\"" + cadena[33] + "\"";
                            atributosFactura += " TipoDocumentoFiscal=\"" + cadena[33] + "\"";
                            DA.AgregaDatoAdicionalGlobal("TipoDocumentoFiscal", cadena[33]);
                        }
                        if (!string.IsNullOrEmpty(cadena[34]))
                        {
                            // Uses TipoAddenda as set from field 31 of this same record. The
                            // prefix is right here only because field 31 is read before field 34.
                            nodoccomplementa += "<" + TipoAddenda + ":Referencias Nodocumentoentrega=\"" + cadena[34] + "\"/>\r\n";
                            formatoTipoAddenda = true;
                            DA.AgregaDatoAdicionalGlobal("Nodocumentoentrega", cadena[34]);
                        }
                        if (!string.IsNullOrEmpty(cadena[35]))
                        {
                            atributosFactura += " referenciaProveedor=\"" + cadena[35] + "\"";
                            DA.AgregaDatoAdicionalGlobal("referenciaProveedor", cadena[35]);
                        }
                        if (!string.IsNullOrEmpty(cadena[42]))
                        {
                            refconformat += " referencia1=\"" + cadena[42] + "\"";
                            DA.AgregaDatoAdicionalGlobal("referencia1", cadena[42]);
                        }
                        if (!string.IsNullOrEmpty(cadena[49]))
                        {
                            atributosSelbeto += " Consignatario=\"" + cadena[49] + "\"";
                            DA.AgregaDatoAdicionalGlobal("Consignatario", cadena[49]);
                            // The consignee is taken from the unescaped line, so a name containing
                            // & keeps the raw character. ObtenInmex matches exactly this raw text
                            // against razonsocial.
                            comprobante.Receptor.consignatario = line.Replace("\r", "").Split('~')[49];
                        }
                        // Fields after index 49 are optional: each is read only when the split
                        // produced that many fields, so a cabadd that ends at field 49 still
                        // parses.
                        if (cadena.Length > 50)
                        {
                            if (!string.IsNullOrEmpty(cadena[50]))
                            {
                                atributosSelbeto += " Calle=\"" + cadena[50] + "\"";
                                DA.AgregaDatoAdicionalGlobal("Calle", cadena[50]);
                            }
                            if (cadena.Length > 51)
                            {
                                if (!string.IsNullOrEmpty(cadena[51]))
                                {
                                    atributosSelbeto += " Colonia=\"" + cadena[51] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("Colonia", cadena[51]);
                                }
                                if (cadena.Length > 52 && !string.IsNullOrEmpty(cadena[52]))
                                {
                                    atributosSelbeto += " Estado=\"" + cadena[52] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("Estado", cadena[52]);
                                }
                                if (cadena.Length > 53 && !string.IsNullOrEmpty(cadena[53]))
                                {
                                    atributosSelbeto += " Pais=\"" + cadena[53] + "\"";
                                    // Pais is also copied to Receptor.pais. ObtenXML adds the
                                    // fiscal legend only when that value is exactly MEXICO in
                                    // uppercase, so a different spelling turns the legend off.
                                    comprobante.Receptor.pais = cadena[53];
                                    DA.AgregaDatoAdicionalGlobal("Pais", cadena[53]);
                                }
                                if (cadena.Length > 54 && !string.IsNullOrEmpty(cadena[54]))
                                {
                                    atributosSelbeto += " OrdenCompra=\"" + cadena[54] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("OrdenCompra", cadena[54]);
                                    // OrdenCompra, and Remision from field 64, are kept for the
                                    // detallista block, which uses one or the other depending on
                                    // the customer number.
                                    OrdenCompra = cadena[54];
                                }
                                if (cadena.Length > 55 && !string.IsNullOrEmpty(cadena[55]))
                                {
                                    atributosSelbeto += " Incoterms=\"" + cadena[55] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("Incoterms", cadena[55]);
                                }
                                if (cadena.Length > 56 && !string.IsNullOrEmpty(cadena[56]))
                                {
                                    atributosSelbeto += " TotalTN=\"" + cadena[56] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("TotalTN", cadena[56]);
                                }
                                if (cadena.Length > 57 && !string.IsNullOrEmpty(cadena[57]))
                                {
                                    atributosSelbeto += " TotalPzas=\"" + cadena[57] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("TotalPzas", cadena[57]);
                                }
                                if (cadena.Length > 58 && !string.IsNullOrEmpty(cadena[58]))
                                {
                                    atributosSelbeto += " ValorFOB=\"" + cadena[58] + "\"";
                                    // The amount is parsed with the current culture and written to
                                    // DA with the N format: 1234.5 becomes 1,234.50 under a
                                    // culture with comma grouping and a point decimal. A text that
                                    // does not parse throws and aborts the whole addenda, while
                                    // the adendaSelbeto attribute keeps the original text.
                                    imp = decimal.Parse(cadena[58]);
                                    DA.AgregaDatoAdicionalGlobal("ValorFOB", string.Format("{0:N}", imp));
                                }
                                if (cadena.Length > 59 && !string.IsNullOrEmpty(cadena[59]))
                                {
                                    atributosSelbeto += " ValorFlete=\"" + cadena[59] + "\"";
                                    imp = decimal.Parse(cadena[59]);
                                    DA.AgregaDatoAdicionalGlobal("ValorFlete", string.Format("{0:N}", imp));
                                }
                                if (cadena.Length > 60 && !string.IsNullOrEmpty(cadena[60]))
                                {
                                    atributosSelbeto += " ValorCFR=\"" + cadena[60] + "\"";
                                    imp = decimal.Parse(cadena[60]);
                                    DA.AgregaDatoAdicionalGlobal("ValorCFR", string.Format("{0:N}", imp));
                                }
                                if (cadena.Length > 61 && !string.IsNullOrEmpty(cadena[61]))
                                {
                                    atributosSelbeto += " PaisOrigen=\"" + cadena[61] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("PaisOrigen", cadena[61]);
                                }
                                if (cadena.Length > 62 && !string.IsNullOrEmpty(cadena[62]))
                                {
                                    atributosSelbeto += " VIA=\"" + cadena[62] + "\"";
                                    DA.AgregaDatoAdicionalGlobal("VIA", cadena[62]);
                                }
                                if (cadena.Length > 63 && !string.IsNullOrEmpty(cadena[63]))
                                {
                                    atributosSelbeto += " Seguro=\"" + cadena[63] + "\"";
                                    imp = decimal.Parse(cadena[63]);
                                    DA.AgregaDatoAdicionalGlobal("Seguro", string.Format("{0:N}", imp));
                                }
                                if (cadena.Length > 64)
                                {
                                    if (!string.IsNullOrEmpty(cadena[64]))
                                    {
                                        atributosSelbeto += " Remision=\"" + cadena[64] + "\"";
                                        DA.AgregaDatoAdicionalGlobal("remision", cadena[64]);
                                        Remision = cadena[64];
                                    }
                                }
                                if (cadena.Length > 65)
                                {
                                    if (!string.IsNullOrEmpty(cadena[65]))
                                    {
                                        atributosSelbeto += " NumeroCliente=\"" + cadena[65] + "\"";
                                        DA.AgregaDatoAdicionalGlobal("NumeroCliente", cadena[65]);
                                        // NumeroCliente also decides below whether the detallista
                                        // block is built.
                                        numerocliente = cadena[65];
                                    }
                                    if (cadena.Length > 66 && !string.IsNullOrEmpty(cadena[66]))
                                    {
                                        atributosSelbeto += " NumeroConsignatario=\"" + cadena[66] + "\"";
                                        DA.AgregaDatoAdicionalGlobal("NumeroConsignatario", cadena[66]);
                                    }
                                }
                            }
                        }
                    }
                    else if (cadena[0].ToLower().Equals("descadd"))
                    {
                        // Each non-empty descadd adds a descripcionAdicional element for
                        // adendaSelbeto and one line to Adicionalultimoconcepto, joined with \n:
                        // two records X and Y give X\nY.
                        if (!string.IsNullOrEmpty(cadena[1]))
                        {
                            descripcionadicional += "<descripcionAdicional>\r\n                <texto valor=\"" + cadena[1] + "\"/>\r\n            </descripcionAdicional>\r\n           ";
                            if (string.IsNullOrEmpty(Adicionalultimoconcepto))
                            {
                                Adicionalultimoconcepto += cadena[1];
                            }
                            else
                            {
                                Adicionalultimoconcepto += "\n" + cadena[1];
                            }
                        }
                    }
                    else if (cadena[0].ToLower().Equals("linadd"))
                    {
                        // Every linadd opens one element in each of the four layouts at once. The
                        // attributes added below differ per layout, and the elements are closed
                        // after all fields are read.
                        conceptosSelbeto += "<concepto";
                        detallemabe += "<renmeno:Detalle";
                        // The prefix is whatever TipoAddenda holds at this point, so the cabadd
                        // record must come before the linadd records in the document for the parts
                        // to get the right prefix.
                        partesTipoAddenda += "<" + TipoAddenda + ":Parte";
                        partesFactura += "<part";
                        string referenciasParte = "";
                        if (!string.IsNullOrEmpty(cadena[1]))
                        {
                            // Finds the linfac whose line number, field 1, equals this linadd's
                            // field 1; the linfac side is lowercased before comparing. The linfac
                            // fields are used unescaped, because listfac does not go through the
                            // escaping above.
                            var lineaLinfac = listfac.FirstOrDefault(l => l.Split('~')[0].ToLower().Equals("linfac") && l.Split('~')[1].ToLower().Equals(cadena[1]));
                            if (!string.IsNullOrEmpty(lineaLinfac))
                            {
                                string[] factura = lineaLinfac.Split('~');
                                if (!string.IsNullOrEmpty(factura[3]))
                                {
                                    detallemabe += " cantidad=\"" + factura[3] + "\"";
                                    // The quantity has no decimals in the TipoAddenda layout and
                                    // two in the factura layout: 3.25 gives 3 and 3.25. Both parse
                                    // with the current culture.
                                    partesTipoAddenda += " cantidad=\"" + decimal.Parse(factura[3]).ToString("0") + "\"";
                                    partesFactura += " cantidad=\"" + decimal.Parse(factura[3]).ToString("0.00") + "\"";
                                }
                                if (!string.IsNullOrEmpty(factura[2]))
                                {
                                    detallemabe += " codigoArticulo=\"" + factura[2] + "\"";
                                }

                                // Field 7 of linfac is the line amount and field 6 the unit price.
                                // The Factura layout labels them as amounts without tax, the
                                // factura layout as line amount and unit price.
                                if (!string.IsNullOrEmpty(factura[7]))
                                {
                                    detallemabe += " importeSinIva=\"" + factura[7] + "\"";
                                    partesFactura += " montoDeLinea=\"" + factura[7] + "\"";
                                }


                                if (!string.IsNullOrEmpty(factura[6]))
                                {
                                    detallemabe += " precioSinIva=\"" + factura[6] + "\"";
                                    partesFactura += " precioUnitario=\"" + factura[6] + "\"";
                                }
                            }
                            if (!string.IsNullOrEmpty(cadena[1]))
                            {
                                detallemabe += " noLineaArticulo=\"" + cadena[1] + "\"";
                                partesTipoAddenda += " consecutivo=\"" + cadena[1] + "\"";
                            }
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            partesTipoAddenda += " OrdenCompra=\"" + cadena[7] + "\"";
                            // Field 7 is the line's purchase order: an OrdenCompra attribute on
                            // the TipoAddenda part, and an ordenCompra on the factura layout's
                            // references element.
                            referenciasParte += " ordenCompra=\"" + cadena[7] + "\"";
                        }

                        if (!string.IsNullOrEmpty(cadena[12]))
                        {
                            partesTipoAddenda += " descripcion=\"" + cadena[12] + "\"";
                            detallemabe += " descripcion=\"" + cadena[12] + "\"";

                        }
                        if (!string.IsNullOrEmpty(cadena[19]))
                        {
                            partesFactura += " numero=\"" + cadena[19] + "\"";

                        }
                        if (!string.IsNullOrEmpty(cadena[16]))
                        {
                            partesTipoAddenda += " unidad=\"" + cadena[16] + "\"";
                            detallemabe += " unidad=\"" + cadena[16] + "\"";
                            partesFactura += " unidadDeMedida=\"" + cadena[16] + "\"";
                        }
                        if (!string.IsNullOrEmpty(cadena[17]))
                        {
                            // Fields 17 and 18 are the amounts with tax for the Factura layout;
                            // the TipoAddenda layout uses them as importe and valorUnitario.
                            detallemabe += " importeConIva=\"" + cadena[17] + "\"";
                            partesTipoAddenda += " importe=\"" + cadena[17] + "\"";
                        }
                        if (!string.IsNullOrEmpty(cadena[18]))
                        {
                            detallemabe += " precioConIva=\"" + cadena[18] + "\"";
                            partesTipoAddenda += " valorUnitario=\"" + cadena[18] + "\"";
                        }
                        if (!string.IsNullOrEmpty(cadena[20]))
                        {
                            // A bill of lading, packing list or ASN on any linadd selects the
                            // factura layout, unless an earlier layout condition holds.
                            referenciasParte += " billOfLading=\"" + cadena[20] + "\"";
                            formatoFactura = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[21]))
                        {
                            referenciasParte += " packingList=\"" + cadena[21] + "\"";
                            formatoFactura = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[22]))
                        {
                            referenciasParte += " asn=\"" + cadena[22] + "\"";
                            formatoFactura = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[25]))
                        {
                            conceptosSelbeto += " Empaque=\"" + cadena[25] + "\"";
                        }
                        // Fields 26 to 36 are read only as far as the record reaches.
                        // procesaConceptoSelbeto reads the same positions into DA, so a change to
                        // one set of positions needs the same change in the other.
                        if (cadena.Length > 26)
                        {
                            if (!string.IsNullOrEmpty(cadena[26]))
                            {
                                conceptosSelbeto += " NumerodeParte=\"" + cadena[26] + "\"";
                            }
                            if (cadena.Length > 27 && !string.IsNullOrEmpty(cadena[27]))
                            {
                                conceptosSelbeto += " PartidaOrdenCompra=\"" + cadena[27] + "\"";
                            }
                            if (cadena.Length > 28 && !string.IsNullOrEmpty(cadena[28]))
                            {
                                conceptosSelbeto += " FraccionArancelaria=\"" + cadena[28] + "\"";
                            }
                            if (cadena.Length > 29 && !string.IsNullOrEmpty(cadena[29]))
                            {
                                conceptosSelbeto += " Origen=\"" + cadena[29] + "\"";
                            }
                            if (cadena.Length > 30 && !string.IsNullOrEmpty(cadena[30]))
                            {
                                conceptosSelbeto += " Ancho=\"" + cadena[30] + "\"";
                            }

                            if (cadena.Length > 31 && !string.IsNullOrEmpty(cadena[31]))
                            {
                                conceptosSelbeto += " Largo=\"" + cadena[31] + "\"";
                            }
                            if (cadena.Length > 32 && !string.IsNullOrEmpty(cadena[32]))
                            {
                                conceptosSelbeto += " Espesor=\"" + cadena[32] + "\"";
                            }
                            if (cadena.Length > 33 && !string.IsNullOrEmpty(cadena[33]))
                            {
                                conceptosSelbeto += " Presentacion=\"" + cadena[33] + "\"";
                            }
                            if (cadena.Length > 34 && !string.IsNullOrEmpty(cadena[34]))
                            {
                                conceptosSelbeto += " Acero=\"" + cadena[34] + "\"";
                            }
                            if (cadena.Length > 35 && !string.IsNullOrEmpty(cadena[35]))
                            {
                                conceptosSelbeto += " Acabado=\"" + cadena[35] + "\"";
                            }
                            if (cadena.Length > 36 && !string.IsNullOrEmpty(cadena[36]))
                            {
                                conceptosSelbeto += " Recubrimiento=\"" + cadena[36] + "\"";
                            }
                        }
                        // The factura part is written as an open and close pair so the optional
                        // references child can go inside it. A line with only a packing list gives
                        // <part ...>, then <references  packingList="..."/>, then </part>.
                        partesFactura += ">\r\n";
                        if (!string.IsNullOrEmpty(referenciasParte))
                        {
                            referenciasParte = "<references " + referenciasParte + "/>";
                            partesFactura += "\r\n" + referenciasParte + "\r\n";
                            partesFactura += "</part>\r\n";
                        }
                        else
                        {
                            partesFactura += "</part>\r\n";
                        }

                        // The other three layouts use self-closing elements, closed here after all
                        // attributes are added.
                        conceptosSelbeto += "/>\r\n";
                        detallemabe += "/>\r\n";
                        partesTipoAddenda += "/>\r\n";
                    }
                }
                if (!string.IsNullOrEmpty(atributosSelbeto) || !string.IsNullOrEmpty(descripcionadicional))
                {
                    // adendaSelbeto is chosen whenever any header field from 49 on or any descadd
                    // text exists, even if TipoAddenda or an exchange rate was also given.
                    addenda += "<adendaSelbeto" + atributosSelbeto + ">\r\n";
                    addenda += descripcionadicional;
                    addenda += "<Conceptos>\r\n\t";

                    addenda += conceptosSelbeto;
                    addenda += "</Conceptos>\r\n\t";
                    addenda += "</adendaSelbeto>\r\n\t";
                    //include aqui la addenda de detallista
                    if (numerocliente == "18332" || numerocliente == "18113" || numerocliente == "16631" || numerocliente == "18621")
                    {
                        // The detallista block is built only for these four customer numbers from
                        // cabadd field 65, and only inside the adendaSelbeto branch. It is stored
                        // in AddendaDetallista, which ObtenXML places in the Complemento, not in
                        // the addenda.
                        AddendaDetallista = "<detallista:detallista type=\"SimpleInvoiceType\" documentStructureVersion=\"AMC8.1\" documentStatus=\"ORIGINAL\" contentVersion=\"1.3.1\" xmlns:detallista=\"http://www.sat.gob.mx/detallista\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd\">";
                        // Series B, EX and PAL mark the document as INVOICE, NCGO as DEBIT_NOTE
                        // and NCRD as CREDIT_NOTE. Any other series leaves out the
                        // requestForPaymentIdentification element.
                        if (comprobante.Serie == "B" || comprobante.Serie == "EX" || comprobante.Serie == "PAL")
                        {
                           AddendaDetallista += "<detallista:requestForPaymentIdentification>\r\n\t\t<detallista:entityType>INVOICE</detallista:entityType>\r\n\t</detallista:requestForPaymentIdentification>\t";
                        }
                        else if (comprobante.Serie == "NCGO")
                        {
                            AddendaDetallista += "<detallista:requestForPaymentIdentification>\r\n\t\t<detallista:entityType>DEBIT_NOTE</detallista:entityType>\r\n\t</detallista:requestForPaymentIdentification>\t";
                        }
                        else if (comprobante.Serie == "NCRD")
                        {
                            AddendaDetallista += "<detallista:requestForPaymentIdentification>\r\n\t\t<detallista:entityType>CREDIT_NOTE</detallista:entityType>\r\n\t</detallista:requestForPaymentIdentification>\t";
                        }
                        // Customer 18113 takes the order reference from cabadd field 54; the other
                        // three take it from field 64. The same value fills both the ON and the DQ
                        // reference.
                        string orden = "";
                        if (numerocliente == "18113")
                        {
                            orden = OrdenCompra;
                        }
                        else if(numerocliente == "18332" || numerocliente == "16631" || numerocliente == "18621")
                        {
                            orden = Remision;
                        }
                        AddendaDetallista += "<detallista:orderIdentification>\r\n\t\t<detallista:referenceIdentification type=\"ON\">"+orden+"</detallista:referenceIdentification>\t\t\r\n\t</detallista:orderIdentification>";
                        AddendaDetallista += "<detallista:AdditionalInformation>\r\n\t\t<detallista:referenceIdentification type=\"DQ\">"+ orden + "</detallista:referenceIdentification>\r\n\t</detallista:AdditionalInformation>\t";
                        AddendaDetallista += "<detallista:buyer>\r\n\t\t\t\t<detallista:gln>0000000000000</detallista:gln>\r\n\t\t\t</detallista:buyer>";
                        AddendaDetallista += "<detallista:seller>\r\n\t\t\t\t<detallista:gln>0000000000000</detallista:gln>\r\n\t\t\t\t<detallista:alternatePartyIdentification type=\"SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY\"></detallista:alternatePartyIdentification>\r\n\t\t\t</detallista:seller>";
                        AddendaDetallista += "<detallista:shipmentDetail/>";
                        AddendaDetallista += "<detallista:totalAmount>\r\n\t\t\t\t<detallista:Amount>0</detallista:Amount>\r\n\t\t\t</detallista:totalAmount>";
                        AddendaDetallista += "\r\n\t</detallista:detallista>";
                    }
                }
                else if (!string.IsNullOrEmpty(refconformat) && !formatoTipoAddenda)
                {
                    // Factura layout. Fecha is written as yyyy-MM-dd, so 22 March 2018 gives
                    // 2018-03-22. SubTotal, Total and the tax amounts are the parsed comprobante
                    // decimals, turned into text with the current culture.
                    addenda = addenda + "<renmeno:Factura fecha=\"" + comprobante.Fecha.ToString("yyyy-MM-dd") + "\" folio=\"" + comprobante.Folio + "\"" + refconformat + " xmlns:renmeno=\"http://recepcionfe.torveria.com/cfd/addenda/v1\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n\t\t              xsi:schemaLocation=\"http://recepcionfe.torveria.com/cfd/addenda/v1 http://recepcionfe.torveria.com/cfd/addenda/v1/mabev1.xsd\">\r\n";
                    addenda += tipomoneda;
                    addenda += codigoproveedor;
                    addenda += planta;
                    addenda += "<renmeno:Detalles>\r\n\t";
                    addenda += detallemabe;
                    addenda += "</renmeno:Detalles>\r\n\t";
                    addenda = addenda + "<renmeno:Subtotal importe=\"" + comprobante.SubTotal + "\"/>\r\n\t";
                    // The transfers come from comprobante.Impuestos as filled by procesaImpuestos,
                    // so this layout reflects the impfac records, not the per-line taxes.
                    if (comprobante.Impuestos != null)
                    {
                        addenda += "<renmeno:Traslados>\r\n\t";
                        foreach (ComprobanteImpuestosTraslado item in comprobante.Impuestos.Traslados)
                        {
                            addenda += "<renmeno:Traslado "; 
                            if (!string.IsNullOrEmpty(item.Impuesto))
                            {
                                string name = "";
                                // Maps the tax code to its name: 001 ISR, 002 IVA, 003 IEPS. Any
                                // other code writes an empty tipo attribute.
                                switch (item.Impuesto.Trim())
                                {
                                    case "001":
                                        name = "ISR";
                                        break;
                                    case "002":
                                        name = "IVA";
                                        break;
                                    case "003":
                                        name = "IEPS";
                                        break;
                                }
                                addenda = addenda + " tipo=\"" + name + "\"";
                            }
                            if (!string.IsNullOrEmpty(item.TasaOCuota))
                            {
                                
                                addenda = addenda + " tasa=\"" + item.TasaOCuota + "\"";
                            }
                            addenda = addenda + " importe=\"" + item.Importe + "\"";
                            addenda += "/>";
                        }
                        addenda += "</renmeno:Traslados>\r\n\t";
                    }
                    addenda = addenda + "<renmeno:Total importe=\"" + comprobante.Total + "\"/>\r\n\t";
                    addenda += "</renmeno:Factura>\r\n\t";
                }
                else if (formatoFactura)
                {
                    // factura layout. Issuer and receiver names and the issuer RFC come from
                    // comprobante; the supplier and plant codes come from cabadd fields 8 and 12.
                    addenda = addenda + "<factura" + atributosFactura + ">\r\n";
                    if (!string.IsNullOrEmpty(atributosmoneda))
                    {
                        addenda = addenda + "<moneda" + atributosmoneda + "/>\r\n";
                    }
                    addenda = addenda + "<proveedor " + idProveedor + " nombre=\"" + comprobante.Emisor.Nombre + "\" rfc=\"" + comprobante.Emisor.Rfc + "\" />\r\n";
                    addenda = addenda + "<destino " + plantacodigo + " nombre=\"" + comprobante.Receptor.Nombre + "\" />\r\n";
                    // partesTipoAddenda and partesFactura both grow on every linadd, so testing
                    // one tells whether the other has parts.
                    if (!string.IsNullOrEmpty(partesTipoAddenda))
                    {
                        addenda += "<partes>\r\n\t";
                        addenda += partesFactura;
                        addenda += "</partes>\r\n\t";
                    }
                    addenda += "</factura>\r\n\t";
                }
                else if (formatoTipoAddenda)
                {
                    // TipoAddenda layout. With TipoAddenda PMT and version 1.0 it starts
                    // <PMT:Factura Version="1.0" TipoAddenda="PMT">, then <PMT:Proveedor
                    // NoProveedor="..."/>, any Referencias element, the parts and the closing tag.
                    addenda = addenda + "<" + TipoAddenda + ":Factura" + versionconformat + ">\r\n";
                    addenda = addenda + "<" + TipoAddenda + ":Proveedor " + noproveedor + "/>\r\n";
                    addenda += nodoccomplementa;
                    if (!string.IsNullOrEmpty(partesTipoAddenda))
                    {
                        addenda = addenda + "<" + TipoAddenda + ":Partes>\r\n\t";
                        addenda += partesTipoAddenda;
                        addenda = addenda + "</" + TipoAddenda + ":Partes>\r\n\t";
                    }
                    addenda = addenda + "</" + TipoAddenda + ":Factura>\r\n\t";
                }
                // The joined descadd text goes to DA whichever layout was chosen, even when no
                // addenda text was produced.
                if (!string.IsNullOrEmpty(Adicionalultimoconcepto))
                {
                    DA.AgregaDatoAdicionalGlobal("adicionalUltimoConcepto", Adicionalultimoconcepto);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing required field or a bad decimal, is rethrown
                // with this prefix and only the inner message.
                throw new Exception("Error al generar la Addenda por el siguiente motivo : " + ex.Message);
            }
            return addenda;
        }

        private void obtenComercio()
        {
            // Serializes ComercioExt11 and makes it the only Complemento node, but only when
            // TotalUSD, ClaveDePedimento or TipoOperacion was set; a ccomext record with none of
            // them produces no complement. Any Complemento already present is replaced.
            if (ComercioExt11 != null)
            {
                if (!String.IsNullOrEmpty(ComercioExt11.TotalUSD) || !string.IsNullOrEmpty(ComercioExt11.ClaveDePedimento) || !string.IsNullOrEmpty(ComercioExt11.TipoOperacion))
                {
                    string xml = GetXmlFromComercioExt();
                    XmlDocument nodo = new XmlDocument();
                    // Loading the text into an XmlDocument gives the XmlElement that
                    // ComprobanteComplemento.Any holds, so the complement is embedded as a node
                    // and not as escaped text.
                    nodo.LoadXml(xml);
                    comprobante.Complemento=new ComprobanteComplemento();
                    comprobante.Complemento.Any = new System.Xml.XmlElement[]{nodo.DocumentElement};
                }
            }
        }
        private void obtenPagos()
        {
            // Serializes pagos and makes it the only Complemento node when at least one Pago
            // exists. A cabpagos header with no cpago records leaves the Complemento as it was.
            if (pagos != null && pagos.Pago != null && pagos.Pago.Length > 0)
            {
                string xml = GetXmlFromPagos();
                XmlDocument nodo = new XmlDocument();
                nodo.LoadXml(xml);
                comprobante.Complemento = new ComprobanteComplemento();
                comprobante.Complemento.Any = new System.Xml.XmlElement[] { nodo.DocumentElement };
            }
        }
        /// <summary>
        /// A StringWriter reports UTF-16 by default, and XmlSerializer writes the writer's encoding
        /// into the XML declaration. This subclass makes the declaration read utf-8.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return new UTF8Encoding(false); }
            }
        }
        /// <summary>
        /// Serializes ComercioExt11 with the xsi and cce11 prefixes declared on its root. Wherever
        /// the output contains xmlns:cfdi, a cfdv33 schemaLocation is inserted ahead of it.
        /// ObtenXML later strips the cce11 declarations from the element and declares them on the
        /// comprobante root.
        /// </summary>
        private string GetXmlFromComercioExt()
        {
            string xml = "";
            try
            {
                using (StringWriter sw = new Utf8StringWriter())
                {
                    XmlSerializer xsSubmit = new XmlSerializer(typeof(ComercioExterior11));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    ns.Add("cce11", "http://www.sat.gob.mx/ComercioExterior11");
                    xsSubmit.Serialize(sw, ComercioExt11,ns);
                    xml = sw.ToString().Replace("xmlns:cfdi", "xsi:schemaLocation=\"http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd\" xmlns:cfdi");
                }
            }catch(Exception ex)
            {
                throw new Exception("Error al generar el complemento cce por el siguiente motivo : " + ex.Message);
            }
            return xml;
        }
        /// <summary>
        /// Serializes pagos with the xsi and pago10 prefixes. No schemaLocation is added here;
        /// ObtenXML rewrites the namespace declarations after the whole comprobante is serialized.
        /// </summary>
        private string GetXmlFromPagos()
        {
            string xml = "";
            try
            {
                using (StringWriter sw = new Utf8StringWriter())
                {
                    XmlSerializer xsSubmit = new XmlSerializer(typeof(Pagos));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    ns.Add("pago10", "http://www.sat.gob.mx/Pagos");
                    xsSubmit.Serialize(sw, pagos, ns);
                    xml = sw.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error al generar el complemento cce por el siguiente motivo : " + ex.Message);
            }
            return xml;
        }
        /// <summary>
        /// Builds the payment complement from cabpagos, cpago, cpagodr, cpagoimpuestos and
        /// cpagoimpuesto records, read in document order. Related documents and tax blocks are
        /// gathered in lists and attached to the latest cpago only when the next cpago arrives or
        /// the loop ends. cpago A, cpagodr D1, cpagodr D2, cpago B, cpagodr D3 gives A the
        /// documents D1 and D2, and B the document D3. Any exception becomes the generic
        /// header-format message.
        /// </summary>
        private void procesaPago(List<string> list)
        {
            try
            {
                List<PagosPago> pago = new List<PagosPago>();
                List<PagosPagoDoctoRelacionado> DoctoRelacionado = new List<PagosPagoDoctoRelacionado>();
                List<PagosPagoImpuestos> PagosImpuestos = new List<PagosPagoImpuestos>();
                List<PagosPagoImpuestosRetencion> ImpuestosRetencion = new List<PagosPagoImpuestosRetencion>();
                List<PagosPagoImpuestosTraslado> ImpuestosTraslado = new List<PagosPagoImpuestosTraslado>();
                PagosPago forPago = null;                
                foreach (string line in list)
                {
                    // Each record has \r removed and its type trimmed. Fields are read by fixed
                    // position, so a record shorter than its highest index used throws and is
                    // reported as a format error.
                    List<string> cadena = line.Replace("\r", "").Split('~').ToList();
                    if (cadena[0].ToLower().Trim().Equals("cabpagos"))
                    {
                        //Cabecera de pagos
                        pagos = new Pagos();
                        // A payment header turns the comprobante into a type P document: currency
                        // XXX, zero totals, and one fixed concept with quantity 1. This replaces
                        // any concepts and totals set from cabfac.
                        comprobante.Certificado = "cert";
                        comprobante.NoCertificado = "nocer";
                        comprobante.Sello = "sello";
                        comprobante.Moneda = "XXX";
                        comprobante.Total = 0;
                        comprobante.SubTotal = 0;
                        comprobante.TipoDeComprobante = "P";
                        comprobante.Conceptos = new GalnoBex.Models.ComprobanteConcepto[] {
                            new GalnoBex.Models.ComprobanteConcepto
                            {
                                Cantidad=1,
                                ClaveProdServ ="84111506",
                                ClaveUnidad ="ACT",
                                Descripcion="Pago",
                                Importe=0,
                                ValorUnitario=0
                            }
                        };
                        // cabpagos fields 1 to 33 must exist; field 34, the relation type, is read
                        // only when present.
                        if (!string.IsNullOrEmpty(cadena[1]))
                        {
                            pagos.Version = cadena[1];
                        }
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            comprobante.Serie = cadena[2];
                        }
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            comprobante.Folio = cadena[3];
                        }
                        if (!string.IsNullOrEmpty(cadena[4]))
                        {
                            comprobante.Fecha = obtieneFecha(cadena[4]);
                        }
                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            // Field 5 always starts a new Emisor, while field 6 keeps one made by
                            // field 5. Field 7 needs one of them; otherwise setting Nombre throws
                            // and the record is reported as a format error.
                            comprobante.Emisor = new ComprobanteEmisor();
                            comprobante.Emisor.RegimenFiscal = cadena[5];
                        }
                        if (!string.IsNullOrEmpty(cadena[6]))
                        {
                            if (comprobante.Emisor == null)
                            {
                                comprobante.Emisor = new ComprobanteEmisor();
                            }
                            comprobante.Emisor.Rfc = cadena[6];
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            comprobante.Emisor.Nombre = cadena[7];
                        }
                        if (!string.IsNullOrEmpty(cadena[8]))
                        {
                            DA.AgregaDatoAdicionalGlobal("calle_e", cadena[8]);
                        }
                        if (!string.IsNullOrEmpty(cadena[9]))
                        {
                            DA.AgregaDatoAdicionalGlobal("next_e", cadena[9]);
                        }
                        if (!string.IsNullOrEmpty(cadena[10]))
                        {
                            DA.AgregaDatoAdicionalGlobal("nint_e", cadena[10]);
                        }
                        if (!string.IsNullOrEmpty(cadena[11]))
                        {
                            DA.AgregaDatoAdicionalGlobal("colonia_e", cadena[11]);
                        }
                        if (!string.IsNullOrEmpty(cadena[12]))
                        {
                            DA.AgregaDatoAdicionalGlobal("local_e", cadena[12]);
                        }
                        if (!string.IsNullOrEmpty(cadena[13]))
                        {
                            DA.AgregaDatoAdicionalGlobal("ref_e", cadena[13]);
                        }
                        if (!string.IsNullOrEmpty(cadena[14]))
                        {
                            DA.AgregaDatoAdicionalGlobal("municip_e", cadena[14]);
                        }
                        if (!string.IsNullOrEmpty(cadena[15]))
                        {
                            DA.AgregaDatoAdicionalGlobal("estado_e", cadena[15]);
                        }
                        if (!string.IsNullOrEmpty(cadena[16]))
                        {
                            DA.AgregaDatoAdicionalGlobal("pais_e", cadena[16]);
                        }
                        if (!string.IsNullOrEmpty(cadena[17]))
                        {
                            DA.AgregaDatoAdicionalGlobal("cp_e", cadena[17]);
                        }
                        if (!string.IsNullOrEmpty(cadena[18]))
                        {
                            comprobante.LugarExpedicion = cadena[18];
                        }
                        if (!string.IsNullOrEmpty(cadena[19]))
                        {
                            // Receptor exists only when field 19 carries the RFC, and its UsoCFDI
                            // is then set to P01. Fields 20, 31 and 32 need it.
                            comprobante.Receptor = new ComprobanteReceptor();
                            comprobante.Receptor.Rfc = cadena[19];
                            comprobante.Receptor.UsoCFDI = "P01";
                        }
                        if (!string.IsNullOrEmpty(cadena[20]))
                        {
                            comprobante.Receptor.Nombre = cadena[20];
                        }
                        if (!string.IsNullOrEmpty(cadena[21]))
                        {
                            DA.AgregaDatoAdicionalGlobal("calle_r", cadena[21]);
                        }
                        if (!string.IsNullOrEmpty(cadena[22]))
                        {
                            DA.AgregaDatoAdicionalGlobal("next_r", cadena[22]);
                        }
                        if (!string.IsNullOrEmpty(cadena[23]))
                        {
                            DA.AgregaDatoAdicionalGlobal("nint_r", cadena[23]);
                        }
                        if (!string.IsNullOrEmpty(cadena[24]))
                        {
                            DA.AgregaDatoAdicionalGlobal("colonia_r", cadena[24]);
                        }
                        if (!string.IsNullOrEmpty(cadena[25]))
                        {
                            DA.AgregaDatoAdicionalGlobal("local_r", cadena[25]);
                        }
                        if (!string.IsNullOrEmpty(cadena[26]))
                        {
                            DA.AgregaDatoAdicionalGlobal("ref_r", cadena[26]);
                        }
                        if (!string.IsNullOrEmpty(cadena[27]))
                        {
                            DA.AgregaDatoAdicionalGlobal("munic_r", cadena[27]);
                        }
                        if (!string.IsNullOrEmpty(cadena[28]))
                        {
                            DA.AgregaDatoAdicionalGlobal("estado_r", cadena[28]);
                        }
                        if (!string.IsNullOrEmpty(cadena[29]))
                        {
                            DA.AgregaDatoAdicionalGlobal("pais_r", cadena[29]);

                        }
                        if (!string.IsNullOrEmpty(cadena[30]))
                        {
                            DA.AgregaDatoAdicionalGlobal("cp_r", cadena[30]);
                        }
                        if (!string.IsNullOrEmpty(cadena[31]))
                        {
                            comprobante.Receptor.ResidenciaFiscal = cadena[31];
                            comprobante.Receptor.ResidenciaFiscalSpecified = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[32]))
                        {
                            comprobante.Receptor.NumRegIdTrib = cadena[32];
                        }
                        if (!string.IsNullOrEmpty(cadena[33]))
                        {
                            comprobante.Confirmacion = cadena[33];
                        }
                        if (cadena.Count>34 && !string.IsNullOrEmpty(cadena[34]))
                        {
                            // The relation type creates CfdiRelacionados here; procesaRelacionados
                            // later adds the UUID list to this object.
                            comprobante.CfdiRelacionados = new ComprobanteCfdiRelacionados();
                            comprobante.CfdiRelacionados.TipoRelacion = cadena[34];
                        }
                    }
                    else if (cadena[0].ToLower().Trim().Equals("cpago"))
                    {
                        // A new cpago first closes the previous payment: pending documents, tax
                        // lines and tax blocks are attached to the last entry of pago. That entry
                        // is still the previous payment, because forPago is added only at the end
                        // of this branch.
                        forPago = new PagosPago();
                        // Documents read before the first cpago are kept. pago is empty at that
                        // point, so they stay in the list and end up on the first payment.
                        if (DoctoRelacionado.Count > 0 && pago.Count>0)
                        {
                            pago.LastOrDefault().DoctoRelacionado = DoctoRelacionado.ToArray();
                            DoctoRelacionado = null;
                            DoctoRelacionado = new List<PagosPagoDoctoRelacionado>();
                        }
                        // Pending retention and transfer lines go to the latest tax block. If no
                        // cpagoimpuestos block exists, they are dropped when the lists are
                        // renewed.
                        if (ImpuestosRetencion.Count > 0 || ImpuestosTraslado.Count > 0)
                        {
                            if (PagosImpuestos.Count > 0)
                            {
                                if (ImpuestosRetencion.Count > 0){
                                    PagosImpuestos.LastOrDefault().Retenciones = ImpuestosRetencion.ToArray();
                                }
                                if (ImpuestosTraslado.Count > 0)
                                {
                                    PagosImpuestos.LastOrDefault().Traslados = ImpuestosTraslado.ToArray();
                                }
                            }
                            ImpuestosRetencion = null;
                            ImpuestosRetencion = new List<PagosPagoImpuestosRetencion>();
                            ImpuestosTraslado = null;
                            ImpuestosTraslado = new List<PagosPagoImpuestosTraslado>();
                        }
                        // Tax blocks read before the first cpago go through the else branch and
                        // are dropped, because there is no payment to attach them to.
                        if (pago.Count > 0 && PagosImpuestos.Count > 0)
                        {
                            pago.LastOrDefault().Impuestos = PagosImpuestos.ToArray();
                            PagosImpuestos = null;
                            PagosImpuestos = new List<PagosPagoImpuestos>();

                        }
                        else
                        {
                            PagosImpuestos = new List<PagosPagoImpuestos>();
                        }
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            forPago.FechaPago = obtieneFecha(cadena[2]);
                        }
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            forPago.FormaDePagoP = cadena[3];
                        }
                        if (!string.IsNullOrEmpty(cadena[4]))
                        {
                            forPago.MonedaP = cadena[4];
                        }
                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            // The exchange rate is rounded to six decimals by formatting and
                            // parsing again, so 17.1234567 becomes 17.123457. TipoCambioPSpecified
                            // is set only for a positive rate, which leaves a zero rate out of the
                            // XML.
                            forPago.TipoCambioP = decimal.Parse( decimal.Parse(cadena[5]).ToString("0.000000"));
                            if (forPago.TipoCambioP > 0)
                            {
                                forPago.TipoCambioPSpecified = true;
                            }
                        }
                        if (!string.IsNullOrEmpty(cadena[6]))
                        {
                            // Monto is rounded to two decimals the same way: 100.456 gives 100.46.
                            forPago.Monto = decimal.Parse(decimal.Parse(cadena[6]).ToString("0.00"));
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            forPago.NumOperacion = cadena[7];
                        }
                        if (!string.IsNullOrEmpty(cadena[8]))
                        {
                            forPago.RfcEmisorCtaOrd = cadena[8];
                        }
                        if (!string.IsNullOrEmpty(cadena[9]))
                        {
                            forPago.NomBancoOrdExt = cadena[9];
                        }
                        if (!string.IsNullOrEmpty(cadena[10]))
                        {
                            forPago.CtaOrdenante = cadena[10];
                        }
                        if (!string.IsNullOrEmpty(cadena[11]))
                        {
                            forPago.RfcEmisorCtaBen = cadena[11];
                        }
                        if (!string.IsNullOrEmpty(cadena[12]))
                        {
                            forPago.CtaBeneficiario = cadena[12];
                        }
                        if (!string.IsNullOrEmpty(cadena[13]))
                        {
                            forPago.TipoCadPago = cadena[13];
                            forPago.TipoCadPagoSpecified = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[14]))
                        {
                            // CertPago and SelloPago hold the UTF-8 bytes of the field text as
                            // given; nothing is Base64-decoded here.
                            forPago.CertPago = Encoding.UTF8.GetBytes(cadena[14]);
                        }
                        if (!string.IsNullOrEmpty(cadena[15]))
                        {
                            forPago.CadPago = cadena[15];
                        }
                        if (!string.IsNullOrEmpty(cadena[16]))
                        {
                            forPago.SelloPago = Encoding.UTF8.GetBytes(cadena[16]);
                        }
                        // Adding the payment last keeps pago.LastOrDefault pointing at it for the
                        // cpagodr and cpagoimpuestos records that follow.
                        pago.Add(forPago);
                        forPago = null;
                    }
                    else if (cadena[0].ToLower().Trim().Equals("cpagodr")) {
                        // A related document is only collected here. The next cpago, or the code
                        // after the loop, attaches it to a payment.
                        PagosPagoDoctoRelacionado Docto = new PagosPagoDoctoRelacionado();
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            Docto.IdDocumento = cadena[2];
                        }
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            Docto.Serie = cadena[3];
                        }
                        if (!string.IsNullOrEmpty(cadena[4]))
                        {
                            Docto.Folio = cadena[4];
                        }
                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            Docto.MonedaDR = cadena[5];
                        }
                        if (!string.IsNullOrEmpty(cadena[6]))
                        {
                            Docto.TipoCambioDR = (decimal.Parse(decimal.Parse(cadena[6]).ToString("0.000000")));
                            if (Docto.TipoCambioDR > 0)
                            {
                                Docto.TipoCambioDRSpecified = true;
                            }
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            Docto.MetodoDePagoDR = cadena[7];
                        }
                        if (!string.IsNullOrEmpty(cadena[8]))
                        {
                            Docto.NumParcialidad = cadena[8];
                        }
                        if (!string.IsNullOrEmpty(cadena[9]))
                        {
                            // The previous balance, paid amount and remaining balance are each
                            // rounded to two decimals. Each is marked specified whenever its field
                            // is present, zero included.
                            Docto.ImpSaldoAnt = decimal.Parse(decimal.Parse(cadena[9]).ToString("0.00"));
                            Docto.ImpSaldoAntSpecified = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[10]))
                        {
                            Docto.ImpPagado = decimal.Parse(decimal.Parse(cadena[10]).ToString("0.00"));
                            Docto.ImpPagadoSpecified = true;
                        }
                       if (!string.IsNullOrEmpty(cadena[11]))
                        {
                            Docto.ImpSaldoInsoluto = decimal.Parse(decimal.Parse(cadena[11]).ToString("0.00"));
                            Docto.ImpSaldoInsolutoSpecified = true;
                        }
                        DoctoRelacionado.Add(Docto);
                        Docto = null;
                    } else if (cadena[0].ToLower().Trim().Equals("cpagoimpuestos"))
                    {
                        // A new tax block first gives any pending retention and transfer lines to
                        // the previous block, so lines between two cpagoimpuestos records belong
                        // to the first. Lines pending when no block exists stay in their lists and
                        // later go to this new block.
                        PagosPagoImpuestos Impuestos = new PagosPagoImpuestos();
                        if (ImpuestosRetencion.Count > 0 || ImpuestosTraslado.Count > 0)
                        {
                            if (PagosImpuestos.Count > 0)
                            {
                                if (ImpuestosRetencion.Count > 0)
                                {
                                    PagosImpuestos.LastOrDefault().Retenciones = ImpuestosRetencion.ToArray();
                                    ImpuestosRetencion = null;
                                    ImpuestosRetencion = new List<PagosPagoImpuestosRetencion>();
                                }
                                if (ImpuestosTraslado.Count > 0)
                                {
                                    PagosImpuestos.LastOrDefault().Traslados = ImpuestosTraslado.ToArray();
                                    ImpuestosTraslado = null;
                                    ImpuestosTraslado = new List<PagosPagoImpuestosTraslado>();
                                }
                            }
                            Impuestos = null;
                            Impuestos = new PagosPagoImpuestos();
                        }
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            // Totals are parsed without rounding. Each is marked specified only
                            // when greater than zero, so a zero total is left out.
                            Impuestos.TotalImpuestosRetenidos = decimal.Parse(cadena[2]);
                            if (Impuestos.TotalImpuestosRetenidos > 0)
                            {
                                Impuestos.TotalImpuestosRetenidosSpecified = true;
                            }
                        }
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            Impuestos.TotalImpuestosTrasladados = decimal.Parse(cadena[3]);
                            if (Impuestos.TotalImpuestosTrasladados > 0)
                            {
                                Impuestos.TotalImpuestosTrasladadosSpecified = true;
                            }
                        }
                        PagosImpuestos.Add(Impuestos);
                        Impuestos = null;
                    } else if (cadena[0].ToLower().Trim().Equals("cpagoimpuesto"))
                    {
                        // Field 2 selects the kind: C is a retention with tax and amount, B a
                        // transfer that also has a factor type and a rate. Any other value is
                        // ignored. These amounts are parsed without rounding.
                        if (cadena[2].Trim() == "C")
                        {
                            PagosPagoImpuestosRetencion retencion = new PagosPagoImpuestosRetencion();
                            if (!string.IsNullOrEmpty(cadena[3]))
                            {
                                retencion.Impuesto = cadena[3];
                            }
                            if (!string.IsNullOrEmpty(cadena[4]))
                            {
                                retencion.Importe = decimal.Parse(cadena[4]);
                            }
                            ImpuestosRetencion.Add(retencion);
                            retencion = null;
                        } else if (cadena[2].Trim() == "B")
                        {
                            PagosPagoImpuestosTraslado traslado = new PagosPagoImpuestosTraslado();
                            if (!string.IsNullOrEmpty(cadena[3]))
                            {
                                traslado.Impuesto = cadena[3];
                            }
                            if (!string.IsNullOrEmpty(cadena[4]))
                            {
                                traslado.Importe = decimal.Parse(cadena[4]);
                            }
                            if (!string.IsNullOrEmpty(cadena[5]))
                            {
                                traslado.TipoFactor = cadena[5];
                            }
                            if (!string.IsNullOrEmpty(cadena[6]))
                            {
                                traslado.TasaOCuota = decimal.Parse(cadena[6]);
                            }
                            ImpuestosTraslado.Add(traslado);
                            traslado = null;
                        }
                    }
                }
                // After the last record the same attachments run once more, so the final payment
                // receives its documents and taxes.
                if (DoctoRelacionado.Count > 0 && pago.Count > 0)
                {
                    pago.LastOrDefault().DoctoRelacionado = DoctoRelacionado.ToArray();
                    DoctoRelacionado = null;
                }
                // Pending lines go to the latest tax block before the blocks are attached to the
                // last payment.
                if ((ImpuestosRetencion.Count > 0 || ImpuestosTraslado.Count > 0))
                {
                    if (PagosImpuestos.Count > 0)
                    {
                        if (ImpuestosRetencion.Count > 0)
                        {
                            PagosImpuestos.LastOrDefault().Retenciones = ImpuestosRetencion.ToArray();
                        }
                        if (ImpuestosTraslado.Count > 0)
                        {
                            PagosImpuestos.LastOrDefault().Traslados = ImpuestosTraslado.ToArray();
                        }
                    }
                    ImpuestosRetencion = null;
                    ImpuestosTraslado = null;
                }
                if (pago.Count > 0 && PagosImpuestos.Count > 0)
                {
                    pago.LastOrDefault().Impuestos = PagosImpuestos.ToArray();
                    PagosImpuestos = null;
                }
                // pagos is non-null here only if a cabpagos record appeared. cpago records without
                // a header make this assignment throw, and the catch reports that as a format
                // error.
                if (pago.Count > 0)
                {
                    pagos.Pago = pago.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("El encabezado no contiene el formato correcto");
            }
        }

        /// <summary>
        /// Fills ComercioExt11 from the ccomext record, the issuer and receiver addresses from
        /// fixed cabfac positions, and one destinatario from the destinatar and domicilio records.
        /// Nothing happens without a ccomext record. Every error, including a missing position or a
        /// bad number, becomes the generic header-format message.
        /// </summary>
        private void procesaComercio(string comercio, string cabecera, string dest, string domiciliodestinatario)
        {
            try
            {
                if (!string.IsNullOrEmpty(comercio))
                {
                    // ccomext is read by fixed position up to index 32, so the record needs at
                    // least 33 fields. Position 4 and positions 15 to 28 are not read.
                    List<string> cadena = comercio.Replace("\r", "").Split('~').ToList();
                    ComercioExt11 = new ComercioExterior11();
                    if (!string.IsNullOrEmpty(cadena[1]))
                    {
                        ComercioExt11.TipoOperacion = cadena[1];
                    }
                    if (!string.IsNullOrEmpty(cadena[2]))
                    {
                        ComercioExt11.ClaveDePedimento = cadena[2];
                        ComercioExt11.ClaveDePedimentoSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(cadena[3]))
                    {
                        // CertificadoOrigen and Subdivision are parsed as integers, so a value
                        // like 1.0 throws and is reported as a format error.
                        ComercioExt11.CertificadoOrigen = Int32.Parse(cadena[3]);
                        ComercioExt11.CertificadoOrigenSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(cadena[5]))
                    {
                        ComercioExt11.NumCertificadoOrigen = cadena[5];
                    }
                    if (!string.IsNullOrEmpty(cadena[6]))
                    {
                        ComercioExt11.NumeroExportadorConfiable = cadena[6];
                    }
                    if (!string.IsNullOrEmpty(cadena[7]))
                    {
                        ComercioExt11.Incoterm = cadena[7];
                        ComercioExt11.IncotermSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(cadena[8]))
                    {
                        ComercioExt11.Subdivision = Int32.Parse(cadena[8]);
                        ComercioExt11.SubdivisionSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(cadena[9]))
                    {
                        ComercioExt11.Observaciones = cadena[9];
                    }
                    if (!string.IsNullOrEmpty(cadena[10]))
                    {
                        // Rounded to six decimals and marked specified only when positive, as with
                        // the payment exchange rates.
                        ComercioExt11.TipoCambioUSD =decimal.Parse(decimal.Parse(cadena[10]).ToString("0.000000"));
                        if (ComercioExt11.TipoCambioUSD > 0)
                        {
                            ComercioExt11.TipoCambioUSDSpecified = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(cadena[11]))
                    {
                        // TotalUSD is kept as the given text. It is one of the three values
                        // obtenComercio checks before emitting the complement.
                        ComercioExt11.TotalUSD = cadena[11];
                        ComercioExt11.TotalUSDSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(cadena[12]))
                    {
                        ComercioExt11.Emisor = new ComercioExteriorEmisor11();
                        ComercioExt11.Emisor.Curp = cadena[12];
                    }
                    if (!string.IsNullOrEmpty(cadena[13]))
                    {
                        DA.AgregaDatoAdicionalGlobal("curp_r", cadena[13]);
                    }
                    // Field 14 creates an empty foreign-trade receptor and stores the tax id on
                    // comprobante.Receptor, which must already exist from cabfac field 44.
                    if (!string.IsNullOrEmpty(cadena[14]))
                    {
                        ComercioExt11.Receptor = new ComercioExteriorReceptor11();
                        comprobante.Receptor.NumRegIdTrib = cadena[14];
                    }
                    if (!string.IsNullOrEmpty(cadena[29]))
                    {
                        ComercioExt11.Version = cadena[29];
                    }
                    if (!string.IsNullOrEmpty(cadena[30]))
                    {
                        ComercioExt11.MotivoTraslado = cadena[30];
                        ComercioExt11.MotivoTrasladoSpecified = true;
                    }
                    // Propietario is added only when field 31 or 32 gave a value.
                    ComercioExteriorPropietario prop = new ComercioExteriorPropietario();
                    if (!string.IsNullOrEmpty(cadena[31]))
                    {
                        prop.NumRegIdTrib = cadena[31];
                    }
                    if (!string.IsNullOrEmpty(cadena[32]))
                    {
                        prop.ResidenciaFiscal = cadena[32];
                    }
                    if (!string.IsNullOrEmpty(prop.NumRegIdTrib) || !string.IsNullOrEmpty(prop.ResidenciaFiscal))
                    {
                        ComercioExt11.Propietario = new ComercioExteriorPropietario[] { prop };
                    }
                    if (!string.IsNullOrEmpty(cabecera)){
                        // The issuer and receiver objects are created whenever a cabfac exists,
                        // even if no address is assigned below.
                        if (ComercioExt11.Emisor == null)
                        {
                            ComercioExt11.Emisor = new ComercioExteriorEmisor11();
                        }
                        if(ComercioExt11.Receptor==null)
                        {
                            ComercioExt11.Receptor = new ComercioExteriorReceptor11();
                        }
                        
                        ComercioExteriorEmisorDomicilio domicilio = new ComercioExteriorEmisorDomicilio();
                        ComercioExteriorReceptorDomicilio domicilior = new ComercioExteriorReceptorDomicilio();
                        
                        // These are the cabfac positions procesaComprobante sends to DA: 23 to 32
                        // as calle_e to cp_e, and 46 to 55 as calle_r to cp_r.
                        string[] linea = cabecera.Replace("\r", "").Split('~');
                        if (!string.IsNullOrEmpty(linea[23]))
                        {
                            domicilio.Calle = linea[23];
                        }

                        if (!string.IsNullOrEmpty(linea[24]))
                        {
                            domicilio.NumeroExterior = linea[24];
                        }

                        if (!string.IsNullOrEmpty(linea[25]))
                        {
                            domicilio.NumeroInterior = linea[25];
                        }

                        if (!string.IsNullOrEmpty(linea[26]))
                        {
                            domicilio.Colonia = linea[26];
                            domicilio.ColoniaSpecified = true;
                        }

                        if (!string.IsNullOrEmpty(linea[27]))
                        {
                            domicilio.Localidad = linea[27];
                            domicilio.LocalidadSpecified = true;
                        }

                        if (!string.IsNullOrEmpty(linea[28]))
                        {
                            domicilio.Referencia = linea[28];
                        }
                        
                        if (!string.IsNullOrEmpty(linea[29]))
                        {
                            domicilio.Municipio = linea[29];
                            domicilio.MunicipioSpecified = true;
                        }

                        if (!string.IsNullOrEmpty(linea[30]))
                        {
                            domicilio.Estado = linea[30];
                        }

                        if (!string.IsNullOrEmpty(linea[31]))
                        {
                            domicilio.Pais = linea[31];
                        }
                        if (!string.IsNullOrEmpty(linea[32]))
                        {
                            domicilio.CodigoPostal = linea[32];
                        }
                        // An address is attached only when Calle, NumeroExterior, Pais or
                        // CodigoPostal is set; a cabfac with only a colonia or a state gives no
                        // Domicilio.
                        if (!string.IsNullOrEmpty(domicilio.Calle) || !string.IsNullOrEmpty(domicilio.NumeroExterior) || !string.IsNullOrEmpty(domicilio.Pais) || !string.IsNullOrEmpty(domicilio.CodigoPostal))
                        {
                            ComercioExt11.Emisor.Domicilio = domicilio;
                            domicilio = null;
                        }
                        /* Receptor*/
                        if (!string.IsNullOrEmpty(linea[46]))
                        {
                            domicilior.Calle = linea[46];
                        }

                        if (!string.IsNullOrEmpty(linea[47]))
                        {
                            domicilior.NumeroExterior = linea[47];
                            DA.AgregaDatoAdicionalGlobal("next_r", linea[47]);
                        }

                        if (!string.IsNullOrEmpty(linea[48]))
                        {
                            domicilior.NumeroInterior = linea[48];
                        }

                        if (!string.IsNullOrEmpty(linea[49]))
                        {
                            domicilior.Colonia = linea[49];
                        }

                        if (!string.IsNullOrEmpty(linea[50]))
                        {
                            domicilior.Localidad = linea[50];
                        }

                        if (!string.IsNullOrEmpty(linea[51]))
                        {
                            domicilior.Referencia = linea[51];
                        }
                        
                        if (!string.IsNullOrEmpty(linea[52]))
                        {
                            domicilior.Municipio = linea[52];
                        }
                        if (!string.IsNullOrEmpty(linea[53]))
                        {
                            domicilior.Estado = linea[53];
                        }
                        if (!string.IsNullOrEmpty(linea[54]))
                        {
                            domicilior.Pais = linea[54];
                        }
                        if (!string.IsNullOrEmpty(linea[55]))
                        {
                            domicilior.CodigoPostal = linea[55];
                        }
                        if (!string.IsNullOrEmpty(domicilior.Calle) || !string.IsNullOrEmpty(domicilior.NumeroExterior) || !string.IsNullOrEmpty(domicilior.Pais) || !string.IsNullOrEmpty(domicilior.CodigoPostal))
                        {
                            ComercioExt11.Receptor.Domicilio = domicilior;
                            domicilior = null;
                        }
                    }
                    if (!string.IsNullOrEmpty(dest) || !string.IsNullOrEmpty(domiciliodestinatario))
                    {
                        // Without a destinatar record only the domicilio record is read.
                        cadena = (dest ?? string.Empty).Replace("\r", "").Split('~').ToList();
                        // A missing destinatar record gives a single empty field, and the length
                        // checks below keep fields 1 and 2 from throwing. The domicilio record has
                        // no such checks, so it needs at least eight fields.
                        ComercioExteriorDestinatario11 destinatario = new ComercioExteriorDestinatario11();
                        if (cadena.Count > 1 && !string.IsNullOrEmpty(cadena[1]))
                        {
                            DA.AgregaDatoAdicionalGlobal("destinatario_numregidtrib", cadena[1]);
                            destinatario.NumRegIdTrib = cadena[1];
                        }
                        if (cadena.Count > 2 && !string.IsNullOrEmpty(cadena[2]))
                        {
                            DA.AgregaDatoAdicionalGlobal("destinatario_nombre", cadena[2]);
                            destinatario.Nombre = cadena[2];
                        }
                        if (!string.IsNullOrEmpty(domiciliodestinatario))
                        {
                            cadena = domiciliodestinatario.Replace("\r", "").Split('~').ToList();
                            destinatario.Domicilio = new ComercioExteriorDestinatarioDomicilio11();
                            if (!string.IsNullOrEmpty(cadena[1]))
                            {
                                DA.AgregaDatoAdicionalGlobal("destinatario_calle", cadena[1]);
                                destinatario.Domicilio.Calle = cadena[1];
                            }
                            if (!string.IsNullOrEmpty(cadena[2]))
                            {
                                DA.AgregaDatoAdicionalGlobal("destinatario_colonia", cadena[2]);
                                destinatario.Domicilio.Colonia = cadena[2];
                            }
                            if (!string.IsNullOrEmpty(cadena[3]))
                            {
                                DA.AgregaDatoAdicionalGlobal("destinatario_localidad", cadena[3]);
                                destinatario.Domicilio.Localidad = cadena[3];
                            }
                            if (!string.IsNullOrEmpty(cadena[4]))
                            {
                                DA.AgregaDatoAdicionalGlobal("destinatario_municipio", cadena[4]);
                                destinatario.Domicilio.Municipio = cadena[4];
                            }
                            if (!string.IsNullOrEmpty(cadena[5]))
                            {
                                DA.AgregaDatoAdicionalGlobal("destinatario_estado", cadena[5]);
                                destinatario.Domicilio.Estado = cadena[5];
                            }
                            if (!string.IsNullOrEmpty(cadena[6]))
                            {
                                DA.AgregaDatoAdicionalGlobal("destinatario_pais", cadena[6]);
                                destinatario.Domicilio.Pais = cadena[6];
                            }
                            if (!string.IsNullOrEmpty(cadena[7]))
                            {
                                DA.AgregaDatoAdicionalGlobal("destinatario_codigopostal", cadena[7]);
                                destinatario.Domicilio.CodigoPostal = cadena[7];
                            }
                        }
                        // Curp and Rfc are not set in this method, so the destinatario is kept
                        // when it has a tax id, a name or an address.
                        if (!string.IsNullOrEmpty(destinatario.NumRegIdTrib) || !string.IsNullOrEmpty(destinatario.Curp) || !string.IsNullOrEmpty(destinatario.Nombre) || !string.IsNullOrEmpty(destinatario.Rfc) || destinatario.Domicilio !=null)
                        {
                            List<ComercioExteriorDestinatario11> list = new List<ComercioExteriorDestinatario11>();
                            list.Add(destinatario);
                            ComercioExt11.Destinatario = list.ToArray();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("El encabezado no contiene el formato correcto");
            }
        }
        

        /// <summary>
        /// Returns the LeyendasFiscales element for the receiver's consignee, built from the IMMEX
        /// value found by ObtenInmex. When no value is found, a notice is mailed to every address
        /// in Constants.listacorreos, one message each, and an exception stops the whole document.
        /// The norma and legend text are also copied into DA.
        /// </summary>
        string Obtencomplemento()
        {
            string titulonorma = ObtenInmex();
            if (string.IsNullOrEmpty(titulonorma))
            {
                foreach (string item in Constants.listacorreos)
                {
                    Correo correo = new Correo();
                    // The subject ends in PR when Ambiente is exactly P, and in Demo otherwise.
                    if (Settings.Default.Ambiente == "P")
                    {
                        correo.AddSubject("IMMEX no encontrado PR");
                    }
                    else
                    {
                        correo.AddSubject("IMMEX no encontrado Demo");
                    }
                    correo.AddBody(Mensajes.GetApproveSupplierMessage("No se encontro un valor IMMEX registrado en el sistema para el consignatario:" + comprobante.Receptor.consignatario, comprobante.Serie, comprobante.Folio));
                    correo.AddTo(item);
                    correo.SendMail();
                }
                throw new Exception("No se encontro un valor IMMEX registrado en el sistema para el consignatario:" + comprobante.Receptor.consignatario);
            }
            string normavalue = "";
            string textoLeyenda = "";
            normavalue = "5.2.6, 5.2.7. Y 4.3.21";
            // The IMMEX value is inserted into the fixed legend text, which goes into an XML
            // attribute without escaping. ObtenXML parses the result, so the value must not
            // contain an ampersand, a less-than sign or a double quote.
            textoLeyenda = "IMMEX " + titulonorma + " PRODUCTO ACERO INOXIDABLE, OPERACIÓN VIRTUAL DE CONFORMIDAD CON EL ART 29 FRACC I DE LA LIVA REGLAS 5.2.6, 5.2.7. Y 4.3.21 DE LAS RGCE";
            DA.AgregaDatoAdicionalGlobal("disposicionFiscal", "RGCE");
            DA.AgregaDatoAdicionalGlobal("norma", normavalue);
            DA.AgregaDatoAdicionalGlobal("textoLeyenda", textoLeyenda);
            string legend = "<leyendasFisc:LeyendasFiscales version=\"1.0\" xmlns:leyendasFisc=\"http://www.sat.gob.mx/leyendasFiscales\">\r\n" +
                            "			<leyendasFisc:Leyenda disposicionFiscal=\"RGCE\" norma=\"" + normavalue + "\" textoLeyenda=\"" + textoLeyenda + "\"/>\r\n" +
                            "			</leyendasFisc:LeyendasFiscales>";
            return legend;
        }

        bool ObtenTasaCero()
        {
            // True only when the comprobante has tax totals, the transferred total is zero, and
            // there is exactly one transfer line whose TasaOCuota text is exactly 0.000000; a rate
            // written as 0.00 does not count. A null Traslados array throws inside the try and
            // gives false.
            bool tasacero = false;
            try
            {
                if (comprobante.Impuestos != null)
                {
                    if (comprobante.Impuestos.TotalImpuestosTrasladados == 0 && comprobante.Impuestos.Traslados.Length == 1 && comprobante.Impuestos.Traslados.FirstOrDefault().TasaOCuota == "0.000000")
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return tasacero;
        }

        /// <summary>
        /// True if any related UUID is a stamp stored with series "B".
        /// </summary>
        bool ObtenRelacionado()
        {
            bool unrelacionado = false;
            // Each related UUID is looked up separately, and the context is disposed on every
            // path. A CfdiRelacionados without a UUID list throws inside the try and gives false.
            prodcepdiEntities db = new prodcepdiEntities();
            try
            {
                if (comprobante.CfdiRelacionados != null)
                {
                    foreach (var relacionado in comprobante.CfdiRelacionados.CfdiRelacionado)
                    {
                        timbres Relacionado = db.timbres.FirstOrDefault(t => t.uuid == relacionado.UUID);
                        if (Relacionado != null && Relacionado.serie == "B")
                        {
                            db.Dispose();
                            return true;
                        }
                    }
                }
                db.Dispose();
            }
            catch (Exception ex)
            {
                db.Dispose();
                Console.WriteLine(ex);
            }
            return unrelacionado;
        }

        string ObtenInmex()
        {
            // Looks up the IMMEX value whose razonsocial equals the raw consignee name from cabadd
            // field 49. When no row matches, FirstOrDefault returns null and reading immex throws;
            // the catch turns that into an empty result, which Obtencomplemento treats as not
            // found.
            string Inmex = "";
            prodcepdiEntities db = new prodcepdiEntities();
            try
            {
                Inmex = db.dic_immex_jalrero.FirstOrDefault(i => i.razonsocial == comprobante.Receptor.consignatario).immex;
                db.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                db.Dispose();
            }
            return Inmex;
        }

        string ObtenXML(string addenda)
        {
            // Serializes comprobante into the final CFDI text. First the extra Complemento nodes,
            // the fiscal legend and the detallista block, are built. Then comprobante is
            // serialized with the cfdi and xsi prefixes. Finally string replacements move each
            // complement's namespace and schema location onto the comprobante root. The addenda is
            // handed to addAddenda, which keeps it apart from the returned text.
            string xml = "";
            try
            {
                using (StringWriter sw = new Utf8StringWriter())
                {
                    List<XmlElement> nodes = new List<XmlElement>();
                    // The fiscal legend applies only to series B, NCRD and NCGO with a single
                    // zero-rate transfer and the receiver country MEXICO. NCRD and NCGO also need
                    // a related stamp of series B in the database.
                    if (comprobante.Serie == "B" || comprobante.Serie == "NCRD" || comprobante.Serie == "NCGO")
                    {
                        if (ObtenTasaCero() && comprobante.Receptor.pais == "MEXICO")
                        {
                            bool accept = true;
                            if (comprobante.Serie == "NCRD" || comprobante.Serie == "NCGO")
                            {
                                accept = ObtenRelacionado();
                            }
                            if (accept)
                            {
                                XmlDocument nodo = new XmlDocument();
                                // Obtencomplemento throws when no IMMEX value is registered, so
                                // for a qualifying document a missing value aborts the XML with
                                // the wrapped message.
                                nodo.LoadXml(Obtencomplemento());
                                nodes.Add(nodo.DocumentElement);
                            }
                        }

                    }
                    if (!string.IsNullOrEmpty(AddendaDetallista))
                    {
                        XmlDocument nodo = new XmlDocument();
                        // AddendaDetallista must be well-formed XML on its own. It declares its
                        // own detallista namespace, which is moved to the root further down.
                        nodo.LoadXml(AddendaDetallista);
                        nodes.Add(nodo.DocumentElement);
                    }
                    // A payment or foreign-trade complement set earlier stays ahead of the legend
                    // or detallista node.
                    if (nodes.Count > 0)
                    {
                        if (comprobante.Complemento != null) { nodes.InsertRange(0, comprobante.Complemento.Any); }
                        comprobante.Complemento = new ComprobanteComplemento();
                        comprobante.Complemento.Any = nodes.ToArray();
                    }
                    // A new serializer is created for each call; the cfdi and xsi prefixes are
                    // declared on the serialized root.
                    XmlSerializer xsSubmit = new XmlSerializer(typeof(Comprobante));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    ns.Add("cfdi", "http://www.sat.gob.mx/cfd/3");
                    xsSubmit.Serialize(sw, comprobante, ns);
                    // A cfdv33 schemaLocation is inserted in front of xmlns:cfdi wherever that
                    // text appears. For the root this gives xsi:schemaLocation with the cfdi pair
                    // followed by the cfdi declaration, and the replacements below extend this
                    // same attribute.
                    xml = sw.ToString().Replace("xmlns:cfdi","xsi:schemaLocation=\"http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd\" xmlns:cfdi");
                    // For each complement found in the text, its xmlns and xsi:schemaLocation
                    // attributes are removed from the inner element. Its namespace and schema pair
                    // are appended to the root schemaLocation after cfdv33.xsd, and its xmlns is
                    // declared on the root ahead of xmlns:cfdi. With a payment complement, the
                    // root schemaLocation becomes the cfdi pair followed by the Pagos pair.
                    if (xml.Contains("http://www.sat.gob.mx/ComercioExterior11"))
                    {
                        // These removals match the exact attribute text the serializer writes;
                        // different spacing or quoting would leave the inner declaration in place.
                        xml = xml.Replace("xmlns:cce11=\"http://www.sat.gob.mx/ComercioExterior11\"", "");
                        xml = xml.Replace("xsi:schemaLocation=\"http://www.sat.gob.mx/ComercioExterior11 http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior11/ComercioExterior11.xsd\"", "");
                        xml = xml.Replace("http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", "http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd http://www.sat.gob.mx/ComercioExterior11 http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior11/ComercioExterior11.xsd");
                        xml = xml.Replace("xmlns:cfdi", "xmlns:cce11=\"http://www.sat.gob.mx/ComercioExterior11\" xmlns:cfdi");
                    }
                    if (xml.Contains("http://www.sat.gob.mx/Pagos"))
                    {
                        xml = xml.Replace("xsi:schemaLocation=\"http://www.sat.gob.mx/Pagos http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos10.xsd\"", "");
                        xml = xml.Replace("xmlns:pago10=\"http://www.sat.gob.mx/Pagos\"", "");
                        xml = xml.Replace("http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", "http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd http://www.sat.gob.mx/Pagos http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos10.xsd");
                        xml = xml.Replace("xmlns:cfdi", "xmlns:pago10=\"http://www.sat.gob.mx/Pagos\" xmlns:cfdi");
                    }
                    if (xml.Contains("detallista:detallista"))
                    {
                        // The removed schemaLocation text must match, character for character, the
                        // one written into AddendaDetallista by procesaAddenda.
                        xml = xml.Replace("xsi:schemaLocation=\"http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd\"", "");
                        xml = xml.Replace("xmlns:detallista=\"http://www.sat.gob.mx/detallista\"", "");
                        xml = xml.Replace("http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", "http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd");
                        xml = xml.Replace("xmlns:cfdi", "xmlns:detallista=\"http://www.sat.gob.mx/detallista\" xmlns:cfdi");

                    }
                    if (xml.Contains("leyendasFisc:LeyendasFiscales"))
                    {
                        // The legend string from Obtencomplemento has no schemaLocation, so for it
                        // only the xmlns removal and the root additions take effect.
                        xml = xml.Replace("xsi:schemaLocation=\"http://www.sat.gob.mx/leyendasFiscales http://www.sat.gob.mx/sitio_internet/cfd/leyendasFiscales/leyendasFisc.xsd\"", "");
                        xml = xml.Replace("xmlns:leyendasFisc=\"http://www.sat.gob.mx/leyendasFiscales\"", "");
                        xml = xml.Replace("http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd", "http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd http://www.sat.gob.mx/leyendasFiscales http://www.sat.gob.mx/sitio_internet/cfd/leyendasFiscales/leyendasFisc.xsd");
                        xml = xml.Replace("xmlns:cfdi", "xmlns:leyendasFisc=\"http://www.sat.gob.mx/leyendasFiscales\" xmlns:cfdi");

                    }

                }
                // addAddenda leaves xml unchanged; it only sets Addendacomprobante when the
                // closing comprobante tag is present.
                if (!string.IsNullOrEmpty(addenda))
                {
                    xml = addAddenda(xml, addenda);
                }
                //Agregar el xmlns de las addendas
                if (addenda.Contains("<FPP:Factura") || addenda.Contains("<FSE:Factura") || addenda.Contains("<FTI:Factura") || addenda.Contains("<PFL:Factura") || addenda.Contains("<PMT:Factura") || addenda.Contains("<PNC:Factura") || addenda.Contains("<PSG:Factura") || addenda.Contains("<PSV:Factura"))
                {
                    xml = xml.Replace("<cfdi:Comprobante", "<cfdi:Comprobante xmlns:FPP=\"http://www.ixvitor.com/FPP\" xmlns:FSE=\"http://www.ixvitor.com/FSE\" xmlns:FTI=\"http://www.ixvitor.com/FTI\" xmlns:PFL=\"http://www.ixvitor.com/PFL\" xmlns:PMT=\"http://www.ixvitor.com/PMT\" xmlns:PNC=\"http://www.ixvitor.com/PNC\" xmlns:PSG=\"http://www.ixvitor.com/PSG\" xmlns:PSV=\"http://www.ixvitor.com/PSV\"");                
                }
            }
            catch (Exception ex)
            {
                // Failures from the legend lookup, the LoadXml calls or the serialization are
                // rethrown with this prefix and only the inner message.
                throw new Exception("Error al generar el documento por el siguiente motivo : " + ex.Message);
            }
            return xml;
        }

        /// <summary>
        /// Wraps the addenda in cfdi:Addenda and stores it in Addendacomprobante, which
        /// parseComprobante returns as TimbradoModel.addenda; the cfdi text is returned unchanged.
        /// Without a closing cfdi:Comprobante tag nothing is stored.
        /// </summary>
        public string addAddenda(string cfdi, string addenda)
        {
            if (cfdi.Contains("</cfdi:Comprobante>"))
            {
                Addendacomprobante = "\t\t<cfdi:Addenda>\r\n\t\t "+addenda+"</cfdi:Addenda>\r\n";
            }
            return cfdi;
        }

        private void procesaMercancias(List<string> list)
        {
            // Builds the merchandise list from cmerc and cdesce records in document order. Each
            // cmerc starts an item, and cdesce records go to the item before the next cmerc, or to
            // the last item after the loop. Descriptions before the first cmerc stay pending and
            // end up on the first item. Without ComercioExt11 the list stays empty and nothing is
            // set; exceptions are not caught here.
            ComercioExteriorMercancia mercancia = new ComercioExteriorMercancia();
            List<ComercioExteriorMercancia> mercancias = new List<ComercioExteriorMercancia>();
            List<ComercioExteriorMercanciaDescripcionesEspecificas> descripciones = new List<ComercioExteriorMercanciaDescripcionesEspecificas>();
            if (ComercioExt11 != null)
            {
                foreach (string line in list)
                {
                    string[] cadena = line.Replace("\r", "").Split('~');
                    if (cadena[0].ToLower().Equals("cmerc"))
                    {
                        mercancia = new ComercioExteriorMercancia();
                        // mercancias.LastOrDefault is still the previous item here, because the
                        // new item is added only at the end of this branch.
                        if (descripciones.Count > 0 && mercancias.Count > 0)
                        {
                            mercancias.LastOrDefault().DescripcionesEspecificas = descripciones.ToArray();
                            descripciones = null;
                            descripciones = new List<ComercioExteriorMercanciaDescripcionesEspecificas>();
                        }
                        
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            mercancia.NoIdentificacion = cadena[2];
                        }
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            mercancia.FraccionArancelaria = cadena[3];
                            mercancia.FraccionArancelariaSpecified = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[4]))
                        {
                            // CantidadAduana is rounded to three decimals and ValorUnitarioAduana
                            // to two, while ValorDolares is kept as parsed. A quantity of 10.12345
                            // gives 10.123.
                            mercancia.CantidadAduana = decimal.Parse(decimal.Parse(cadena[4]).ToString("0.000"));
                            mercancia.CantidadAduanaSpecified = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            mercancia.UnidadAduana = cadena[5];
                            mercancia.UnidadAduanaSpecified = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[6]))
                        {
                            mercancia.ValorUnitarioAduana = decimal.Parse(decimal.Parse(cadena[6]).ToString("0.00"));
                            mercancia.ValorUnitarioAduanaSpecified = true;
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            mercancia.ValorDolares = decimal.Parse(cadena[7]);
                        }
                        mercancias.Add(mercancia);
                        
                        mercancia = null;
                    }
                    else if (cadena[0].ToLower().Equals("cdesce"))
                    {
                        ComercioExteriorMercanciaDescripcionesEspecificas especificas = new ComercioExteriorMercanciaDescripcionesEspecificas();
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            especificas.Marca = cadena[2];
                        }
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            especificas.Modelo = cadena[3];
                        }
                        if (!string.IsNullOrEmpty(cadena[4]))
                        {
                            especificas.SubModelo = cadena[4];
                        }
                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            especificas.NumeroSerie = cadena[5];
                        }
                        descripciones.Add(especificas);
                        especificas = null;
                    }
                }
                if (descripciones.Count > 0 && mercancias.Count > 0){
                    mercancias.LastOrDefault().DescripcionesEspecificas = descripciones.ToArray();
                    descripciones = null;
                }
            }
            // The list can only be non-empty when ComercioExt11 was set, because items are added
            // only inside the check above.
            if (mercancias.Count > 0)
            {
                ComercioExt11.Mercancias = mercancias.ToArray();
            }
        }

        private void procesaConceptos(List<string> list)
        {
            // Builds the CFDI concepts from linfac records and attaches implfac taxes, prdlfac
            // property accounts and adulfac customs entries to the concept they follow. Taxes and
            // customs entries are gathered, then attached to the previous concept when the next
            // linfac starts, or to the last concept after the loop. Each linfac also opens a DA
            // concept, closing the previous one first, so per-concept DA values land on the right
            // line. Exceptions are not caught here and reach parse.
            List<ComprobanteConcepto> conceptos = new List<ComprobanteConcepto>();
            List<ComprobanteConceptoImpuestosTraslado> TrasladosConcepto = new List<ComprobanteConceptoImpuestosTraslado>();
            List<ComprobanteConceptoImpuestosRetencion> RetencionesConcepto = new List<ComprobanteConceptoImpuestosRetencion>();
            List<ComprobanteConceptoInformacionAduanera> Aduanas = new List<ComprobanteConceptoInformacionAduanera>();
            ComprobanteConcepto con;
            foreach (string line in list)
            {
                string[] cadena = line.Replace("\r", "").Split('~');
                if (cadena[0].ToLower().Equals("linfac"))
                {

                    con = new ComprobanteConcepto();
                    // conceptos.LastOrDefault is still the previous line here, which is why its
                    // pending taxes and customs entries are attached at this point.
                    if (conceptos.Count > 0)
                    {
                        // Taxes read before the first linfac are kept: conceptos is empty then, so
                        // they remain pending and go to the first concept at the next linfac.
                        if (TrasladosConcepto.Count > 0 || RetencionesConcepto.Count > 0) {
                            ComprobanteConceptoImpuestos impuestos = new ComprobanteConceptoImpuestos();
                            if (RetencionesConcepto.Count > 0)
                            {
                                impuestos.Retenciones = RetencionesConcepto.ToArray();
                                RetencionesConcepto = null;
                                RetencionesConcepto = new List<ComprobanteConceptoImpuestosRetencion>();
                            }
                            if (TrasladosConcepto.Count > 0)
                            {
                                impuestos.Traslados = TrasladosConcepto.ToArray();
                                TrasladosConcepto = null;
                                TrasladosConcepto = new List<ComprobanteConceptoImpuestosTraslado>();
                                
                            }
                            conceptos.LastOrDefault().Impuestos = impuestos;                            
                        }
                        if (Aduanas.Count > 0)
                        {
                            conceptos.LastOrDefault().InformacionAduanera = Aduanas.ToArray();
                            Aduanas = null;
                            Aduanas = new List<ComprobanteConceptoInformacionAduanera>();

                        }
                        DA.CierraConcepto();
                        DA.AbreConcepto();
                    }
                    else
                    {
                        DA.AbreConcepto();
                    }              
                    // linadd records share this list. The one whose trimmed field 1 equals this
                    // linfac's trimmed line number supplies extra per-concept values through
                    // procesaConceptoSelbeto while this line's DA concept is open.
                    var lineasLinadd = list.Where(a => a.Split('~')[0].ToLower().Equals("linadd")).ToList();
                    if (lineasLinadd != null && lineasLinadd.Count > 0)
                    {
                        string lineaLinadd= lineasLinadd.FirstOrDefault(l => l.Split('~')[1].Trim() == cadena[1].Trim());
                        if (!string.IsNullOrEmpty(lineaLinadd))
                        {
                            procesaConceptoSelbeto(lineaLinadd);
                        }                        
                    }
                    if (!string.IsNullOrEmpty(cadena[2]))
                    {
                        con.NoIdentificacion = cadena[2];
                    }
                    if (!string.IsNullOrEmpty(cadena[3]))
                    {
                        con.Cantidad = decimal.Parse(cadena[3]);
                    }
                    if (!string.IsNullOrEmpty(cadena[4]))
                    {
                        con.Unidad = cadena[4];
                    }
                    if (!string.IsNullOrEmpty(cadena[6]))
                    {
                        con.ValorUnitario = decimal.Parse(cadena[6]);
                    }
                    if (!string.IsNullOrEmpty(cadena[7]))
                    {
                        con.Importe = decimal.Parse(cadena[7]);
                    }
                    if (!string.IsNullOrEmpty(cadena[8]))
                    {
                        con.ClaveProdServ = cadena[8];
                    }
                    if (!string.IsNullOrEmpty(cadena[9]))
                    {
                        con.ClaveUnidad = cadena[9];
                    }
                    // Descuento is marked specified only when positive, so a zero discount is left
                    // out.
                    if (!string.IsNullOrEmpty(cadena[10]))
                    {
                        con.Descuento = decimal.Parse(cadena[10]);
                        if (con.Descuento > 0)
                        {
                            con.DescuentoSpecified=true;
                        }
                    }
                    // The description is read after Importe and uses comprobante.Moneda from
                    // cabfac. When it contains the marker checked on the next line, the DA text
                    // carries this line's amount and currency, e.g. 150.00 MXN.
                    if (!string.IsNullOrEmpty(cadena[5]))
                    {
                        con.Descripcion = cadena[5];
                        if (con.Descripcion.ToUpper().Contains("IMINOX"))
                        {
                            string iminoxagregar = "CUOTA COBRADA POR CUENTA Y ORDEN DEL INSTITUTO MEXICANO DEL INOXIDABLE AC (IMINOX) POR LA CANTIDAD DE " + con.Importe + " " + comprobante.Moneda + "\r\n" +
                            "EL COMPROBANTE CON REQUISITOS FISCALES DEBERA SER SOLICITADO AL INSTITUTO MEXICANO DEL INOXIDABLE AC.";
                            DA.AgregaDatoAdicionalConcepto("descripcion", iminoxagregar);
                        }
                    }
                    conceptos.Add(con);
                    con = null;
                }
                else if (cadena[0].ToLower().Equals("implfac"))
                {
                    // Field 3 C makes the line a retention. Any other value, not only B, makes it
                    // a transfer; impfac and cpagoimpuesto, by contrast, drop unknown kinds.
                    if (cadena[3].ToUpper().Trim() == "C") { 

                        ComprobanteConceptoImpuestosRetencion retencion = new ComprobanteConceptoImpuestosRetencion();
                        if (!string.IsNullOrEmpty(cadena[4]))
                        {
                            // Base and Importe are rounded to two decimals, so 1000.456 gives
                            // 1000.46. TasaOCuota is kept as the text given.
                            retencion.Base = decimal.Parse(decimal.Parse(cadena[4]).ToString("0.00"));
                        }
                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            retencion.Impuesto = cadena[5];
                        }
                        if (!string.IsNullOrEmpty(cadena[6]))
                        {
                            retencion.TipoFactor = cadena[6];
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            retencion.TasaOCuota = cadena[7];
                        }
                        if (!string.IsNullOrEmpty(cadena[8]))
                        {
                            retencion.Importe = decimal.Parse(decimal.Parse(cadena[8]).ToString("0.00"));
                        }
                        RetencionesConcepto.Add(retencion);
                        retencion = null;
                    }
                    else
                    {
                        ComprobanteConceptoImpuestosTraslado traslado = new ComprobanteConceptoImpuestosTraslado();                        
                        if (!string.IsNullOrEmpty(cadena[4]))
                        {
                            traslado.Base = decimal.Parse(decimal.Parse(cadena[4]).ToString("0.00"));
                            // Transfer values are also sent to DA for the open concept. base and
                            // importe use the n format with the current culture, so 1000.46
                            // becomes 1,000.46 with comma grouping.
                            DA.AgregaDatoAdicionalConcepto("base", String.Format("{0:n}", traslado.Base));
                        }
                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            traslado.Impuesto = cadena[5];
                            DA.AgregaDatoAdicionalConcepto("impuesto", traslado.Impuesto);
                        }
                        if (!string.IsNullOrEmpty(cadena[6]))
                        {
                            traslado.TipoFactor = cadena[6];
                            DA.AgregaDatoAdicionalConcepto("tipofactor", traslado.TipoFactor);
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            traslado.TasaOCuota = cadena[7];
                            traslado.TasaOCuotaSpecified = true;
                            DA.AgregaDatoAdicionalConcepto("tasaocuota", traslado.TasaOCuota);
                        }
                        if (!string.IsNullOrEmpty(cadena[8]))
                        {
                            traslado.Importe = decimal.Parse(decimal.Parse(cadena[8]).ToString("0.00"));
                            traslado.ImporteSpecified = true;
                            DA.AgregaDatoAdicionalConcepto("importe", String.Format("{0:n}", traslado.Importe));
                        }
                        TrasladosConcepto.Add(traslado);
                        traslado = null;
                    }
                }
                else if (cadena[0].ToLower().Equals("prdlfac"))
                {
                    // A prdlfac before any linfac is ignored. Otherwise it replaces the
                    // CuentaPredial of the latest concept, so with two for one line only the last
                    // is kept.
                    if (conceptos.Count > 0)
                    {
                        ComprobanteConceptoCuentaPredial cuentapredial = new ComprobanteConceptoCuentaPredial();

                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            cuentapredial.Numero = cadena[2];
                            DA.AgregaDatoAdicionalConcepto("numprd", cadena[2]);
                        }
                        conceptos.LastOrDefault().CuentaPredial = cuentapredial;
                        cuentapredial = null;
                    }
                }
                else if (cadena[0].ToLower().Equals("adulfac")) 
                {
                    // adulfac entries before any linfac are dropped; the rest accumulate and are
                    // attached together with the pending taxes.
                    if (conceptos.Count > 0) {
                        ComprobanteConceptoInformacionAduanera aduana = new ComprobanteConceptoInformacionAduanera();
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            aduana.NumeroPedimento = cadena[2];
                        }
                        Aduanas.Add(aduana);
                        aduana = null;
                    }
                }
            }
            // Closes the DA concept opened for the last line.
            DA.CierraConcepto();
            if (TrasladosConcepto.Count > 0 || RetencionesConcepto.Count > 0)
            {
                if (conceptos.Count > 0)
                {
                    ComprobanteConceptoImpuestos impuestos = new ComprobanteConceptoImpuestos();
                    if (RetencionesConcepto.Count > 0)
                    {
                        impuestos.Retenciones = RetencionesConcepto.ToArray();
                        RetencionesConcepto = null;
                    }
                    if (TrasladosConcepto.Count > 0)
                    {
                        impuestos.Traslados = TrasladosConcepto.ToArray();
                        TrasladosConcepto = null;
                    }
                    conceptos.LastOrDefault().Impuestos = impuestos;
                }
            }
            if (Aduanas.Count > 0)
            {
                conceptos.LastOrDefault().InformacionAduanera = Aduanas.ToArray();
                Aduanas = null;
            }
            if (conceptos.Count > 0)
            {
                // Without any linfac, comprobante.Conceptos keeps its previous value.
                comprobante.Conceptos = conceptos.ToArray();
            }

        }

        /// <summary>
        /// Reads the same linadd fields used by adendaSelbeto into DA for the current concept.
        /// Field 25 is required to exist, and fields 26 to 36 are read when the record has them.
        /// </summary>
        private void procesaConceptoSelbeto(string line)
        {
            // Fields are used without the escaping procesaAddenda applies, so DA receives the raw
            // text while adendaSelbeto gets the escaped form.
            string[] cadena = line.Split('~');
            if (cadena[0].ToLower().Equals("linadd"))
            {
                if (!string.IsNullOrEmpty(cadena[25].Trim())){
                    DA.AgregaDatoAdicionalConcepto("empaque", cadena[25]);
                }
                if (cadena.Length > 26)
                {
                    if (!string.IsNullOrEmpty(cadena[26]))
                    {
                        DA.AgregaDatoAdicionalConcepto("numerodeparte", cadena[26]);
                    }
                    if (cadena.Length > 27 && !string.IsNullOrEmpty(cadena[27]))
                    {
                        DA.AgregaDatoAdicionalConcepto("partidaordencompra", cadena[27]);
                    }
                    if (cadena.Length > 28 && !string.IsNullOrEmpty(cadena[28]))
                    {
                        DA.AgregaDatoAdicionalConcepto("fraccionarancelaria", cadena[28]);
                    }
                    if (cadena.Length > 29 && !string.IsNullOrEmpty(cadena[29]))
                    {
                        DA.AgregaDatoAdicionalConcepto("origen", cadena[29]);
                    }
                    if (cadena.Length > 30 && !string.IsNullOrEmpty(cadena[30]))
                    {
                        DA.AgregaDatoAdicionalConcepto("ancho", cadena[30]);
                    }
                    if (cadena.Length > 31 && !string.IsNullOrEmpty(cadena[31]))
                    {
                        DA.AgregaDatoAdicionalConcepto("largo", cadena[31]);
                    }
                    if (cadena.Length > 32 && !string.IsNullOrEmpty(cadena[32]))
                    {
                        DA.AgregaDatoAdicionalConcepto("espesor", cadena[32]);
                    }
                    if (cadena.Length > 33 && !string.IsNullOrEmpty(cadena[33]))
                    {
                        DA.AgregaDatoAdicionalConcepto("presentacion", cadena[33]);
                    }
                    if (cadena.Length > 34 && !string.IsNullOrEmpty(cadena[34]))
                    {
                        DA.AgregaDatoAdicionalConcepto("acero", cadena[34]);
                    }
                    if (cadena.Length > 35 && !string.IsNullOrEmpty(cadena[35]))
                    {
                        DA.AgregaDatoAdicionalConcepto("acabado", cadena[35]);
                    }
                    if (cadena.Length > 36 && !string.IsNullOrEmpty(cadena[36]))
                    {
                        DA.AgregaDatoAdicionalConcepto("recubrimiento", cadena[36]);
                    }                    
                }                
            }            
        }

        private void procesaImpuestos(List<string> list)
        {
            // Fills the comprobante-level retention and transfer arrays from impfac records, but
            // only when procesaComprobante created comprobante.Impuestos from the cabfac totals;
            // without those totals every impfac is ignored. Field 4 chooses the kind: C gives a
            // retention with tax and amount, B a transfer that also has a rate and a factor type,
            // and anything else is skipped. TasaOCuota keeps its exact text, which ObtenTasaCero
            // compares with 0.000000.
            List<ComprobanteImpuestosTraslado> Traslados = new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> Retenciones = new List<ComprobanteImpuestosRetencion>();
            if (comprobante.Impuestos != null)
            {
                foreach (string line in list)
                {
                    string[] cadena = line.Replace("\r", "").Split('~');
                    if (cadena[4].ToUpper().Trim() == "C") {
                        
                        ComprobanteImpuestosRetencion retencion = new ComprobanteImpuestosRetencion();
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            retencion.Impuesto = cadena[2];
                        }

                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            retencion.Importe = decimal.Parse(cadena[5]);
                        }
                        Retenciones.Add(retencion);
                        retencion = null;
                    }
                    else if (cadena[4].ToUpper().Trim() == "B")
                    {
                        ComprobanteImpuestosTraslado traslado = new ComprobanteImpuestosTraslado();
                        if (!string.IsNullOrEmpty(cadena[2]))
                        {
                            traslado.Impuesto = cadena[2];
                        }
                        if (!string.IsNullOrEmpty(cadena[3]))
                        {
                            traslado.TasaOCuota = cadena[3];
                        }

                        if (!string.IsNullOrEmpty(cadena[5]))
                        {
                            traslado.Importe = decimal.Parse(cadena[5]);
                        }
                        if (!string.IsNullOrEmpty(cadena[7]))
                        {
                            traslado.TipoFactor = cadena[7];
                        }
                        Traslados.Add(traslado);
                        traslado = null;
                    }
                }
                if (Retenciones.Count > 0)
                {
                    comprobante.Impuestos.Retenciones = Retenciones.ToArray();
                }
                if (Traslados.Count > 0)
                {
                    comprobante.Impuestos.Traslados = Traslados.ToArray();
                }
            }
        }
        
        /// <summary>
        /// Parses ddMMyyyyHHmmss, so "22032018162451" becomes 22 March 2018 16:24:51. Any other
        /// format is rejected by the catch.
        /// </summary>
        DateTime obtieneFecha(string dato)
        {
            //22032018162451 ddMMyyyyHHmmss
            string[] formats = new string[] { "ddMMyyyyHHmmss" };
            DateTime fecha = DateTime.Now;
          
            try
            {
                // ParseExact with the invariant culture needs all fourteen digits in this order; a
                // thirteen-digit value such as 2203201816245 is rejected.
                fecha = DateTime.ParseExact(dato, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            catch (Exception)
            {
                // Both callers, procesaComprobante and procesaPago, replace this message with
                // their own header-format message.
                throw new Exception("El documento no contiene un formato de fecha falido");
            }
            return fecha;

        }

        private void procesaComprobante(string contenido)
        {
            // Fills the comprobante header, issuer, receiver and totals from the cabfac record,
            // and sends address and reference fields to DA as global values. Positions 0 to 62 are
            // all read, so a cabfac with fewer than 63 fields fails. Any error, a bad date or
            // number included, is reported only as the header-format message. A null or empty
            // record leaves the comprobante untouched.
            try
            {
                if (!string.IsNullOrEmpty(contenido))
                {
                    ComprobanteImpuestos impuestos;
                    string[] linea = contenido.Replace("\r", "").Split('~');
                    comprobante.Certificado = "cert";
                    comprobante.NoCertificado = "nocer";
                    comprobante.Sello = "sello";
                    if (!string.IsNullOrEmpty(linea[2]))
                    {
                        comprobante.Serie = linea[2];
                    }
                    if (!string.IsNullOrEmpty(linea[3]))
                    {
                        comprobante.Folio = linea[3];
                    }
                    if (!string.IsNullOrEmpty(linea[4]))
                    {
                        comprobante.Fecha = obtieneFecha(linea[4]);
                    }
                    if (!string.IsNullOrEmpty(linea[5]))
                    {
                        comprobante.FormaPago = linea[5];
                        comprobante.FormaPagoSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(linea[6]))
                    {
                        comprobante.CondicionesDePago = linea[6];
                    }
                    if (!string.IsNullOrEmpty(linea[7]))
                    {
                        // SubTotal and Total are parsed with the current culture and are not
                        // rounded.
                        comprobante.SubTotal = decimal.Parse(linea[7]);
                    }
                    if (!string.IsNullOrEmpty(linea[8]))
                    {
                        comprobante.Descuento = decimal.Parse(linea[8]);
                        if (comprobante.Descuento > 0)
                        {
                            comprobante.DescuentoSpecified = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(linea[9]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("motivo_desc", linea[9]);
                    }
                    if (!string.IsNullOrEmpty(linea[10]))
                    {
                        // The exchange rate is rounded to six decimals and marked specified only
                        // when positive; 19.1234567 gives 19.123457.
                        comprobante.TipoCambio = decimal.Parse(decimal.Parse(linea[10]).ToString("0.000000"));
                        if (comprobante.TipoCambio > 0)
                        {
                            comprobante.TipoCambioSpecified = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(linea[11]))
                    {
                        comprobante.Moneda = linea[11];
                    }
                    if (!string.IsNullOrEmpty(linea[12]))
                    {
                        comprobante.Total = decimal.Parse(linea[12]);
                    }
                    if (!string.IsNullOrEmpty(linea[13]))
                    {
                        comprobante.TipoDeComprobante = linea[13];
                    }
                    if (!string.IsNullOrEmpty(linea[14]))
                    {
                        comprobante.MetodoPago = linea[14];
                        comprobante.MetodoPagoSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(linea[15]))
                    {
                        comprobante.LugarExpedicion = linea[15];
                    }
                    if (!string.IsNullOrEmpty(linea[16]))
                    {
                        DA.AgregaDatoAdicionalGlobal("numctapago", linea[16]);
                    }
                    if (!string.IsNullOrEmpty(linea[17]))
                    {
                        DA.AgregaDatoAdicionalGlobal("foliofiscalorig", linea[17]);
                    }
                    if (!string.IsNullOrEmpty(linea[18]))
                    {
                        DA.AgregaDatoAdicionalGlobal("seriefiscalorig", linea[18]);
                    }
                    if (!string.IsNullOrEmpty(linea[19]))
                    {
                        DA.AgregaDatoAdicionalGlobal("fechafoliofiscalorig", linea[19]);
                    }
                    if (!string.IsNullOrEmpty(linea[20]))
                    {
                        DA.AgregaDatoAdicionalGlobal("fechafoliofiscalorig", linea[20]);
                    }
                    if (!string.IsNullOrEmpty(linea[21]))
                    {
                        // Emisor exists only when field 21 has the RFC. Fields 22 and 43 need it;
                        // without it they throw and the header is reported as malformed.
                        comprobante.Emisor = new ComprobanteEmisor();
                        comprobante.Emisor.Rfc = linea[21];
                    }
                    if (!string.IsNullOrEmpty(linea[22]))
                    {
                        comprobante.Emisor.Nombre = linea[22];
                    }
                    if (!string.IsNullOrEmpty(linea[23]))
                    {
                        DA.AgregaDatoAdicionalGlobal("calle_e", linea[23]);
                    }
                    if (!string.IsNullOrEmpty(linea[24]))
                    {
                        DA.AgregaDatoAdicionalGlobal("next_e", linea[24]);
                    }
                    if (!string.IsNullOrEmpty(linea[25]))
                    {
                        DA.AgregaDatoAdicionalGlobal("nint_e", linea[25]);
                    }
                    if (!string.IsNullOrEmpty(linea[26]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("colonia_e", linea[26]);
                    }
                    if (!string.IsNullOrEmpty(linea[27]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("local_e", linea[27]);
                    }
                    if (!string.IsNullOrEmpty(linea[28]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("ref_e", linea[28]);
                    }
                    if (!string.IsNullOrEmpty(linea[29]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("municip_e", linea[29]);
                    }
                    if (!string.IsNullOrEmpty(linea[30]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("estado_e", linea[30]);
                    }
                    if (!string.IsNullOrEmpty(linea[31]))
                    {                       
                        DA.AgregaDatoAdicionalGlobal("pais_e", linea[31]);
                    }
                    if (!string.IsNullOrEmpty(linea[32]))
                    {
                        DA.AgregaDatoAdicionalGlobal("cp_e", linea[32]);
                    }
                    if (!string.IsNullOrEmpty(linea[33]))
                    {
                        DA.AgregaDatoAdicionalGlobal("calle_x", linea[33]);
                    }
                    if (!string.IsNullOrEmpty(linea[34]))
                    {
                        DA.AgregaDatoAdicionalGlobal("next_x", linea[34]);
                    }
                    if (!string.IsNullOrEmpty(linea[35]))
                    {
                        DA.AgregaDatoAdicionalGlobal("nint_x", linea[35]);
                    }
                    if (!string.IsNullOrEmpty(linea[36]))
                    {
                        DA.AgregaDatoAdicionalGlobal("colonia_x", linea[36]);
                    }
                    if (!string.IsNullOrEmpty(linea[37]))
                    {
                        DA.AgregaDatoAdicionalGlobal("local_x", linea[37]);
                    }
                    if (!string.IsNullOrEmpty(linea[38]))
                    {
                        DA.AgregaDatoAdicionalGlobal("ref_x", linea[38]);
                    }
                    if (!string.IsNullOrEmpty(linea[39]))
                    {
                        DA.AgregaDatoAdicionalGlobal("municip_x", linea[39]);
                    }
                    if (!string.IsNullOrEmpty(linea[40]))
                    {
                        DA.AgregaDatoAdicionalGlobal("estado_x", linea[40]);
                    }
                    if (!string.IsNullOrEmpty(linea[41]))
                    {
                        DA.AgregaDatoAdicionalGlobal("pais_x", linea[41]);
                    }
                    if (!string.IsNullOrEmpty(linea[42]))
                    {
                        DA.AgregaDatoAdicionalGlobal("cp_x", linea[42]);
                    }
                    if (!string.IsNullOrEmpty(linea[43]))
                    {
                        comprobante.Emisor.RegimenFiscal = linea[43];
                    }
                    if (!string.IsNullOrEmpty(linea[44]))
                    {
                        // Receptor exists only when field 44 has the RFC. Field 45 needs it, while
                        // fields 59 to 61 check for it first.
                        comprobante.Receptor = new ComprobanteReceptor();
                        comprobante.Receptor.Rfc = linea[44];
                    }
                    if (!string.IsNullOrEmpty(linea[45]))
                    {
                        comprobante.Receptor.Nombre = linea[45];
                    }
                    if (!string.IsNullOrEmpty(linea[46]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("calle_r", linea[46]);
                    }
                    if (!string.IsNullOrEmpty(linea[47]))
                    {                        
                        DA.AgregaDatoAdicionalGlobal("next_r", linea[47]);
                    }
                    if (!string.IsNullOrEmpty(linea[48]))
                    {
                        DA.AgregaDatoAdicionalGlobal("nint_r", linea[48]);
                    }
                    if (!string.IsNullOrEmpty(linea[49]))
                    {
                        DA.AgregaDatoAdicionalGlobal("colonia_r", linea[49]);
                    }
                    if (!string.IsNullOrEmpty(linea[50]))
                    {
                        DA.AgregaDatoAdicionalGlobal("local_r", linea[50]);
                    }
                    if (!string.IsNullOrEmpty(linea[51]))
                    {
                        DA.AgregaDatoAdicionalGlobal("ref_r", linea[51]);
                    }
                    if (!string.IsNullOrEmpty(linea[52]))
                    {
                        DA.AgregaDatoAdicionalGlobal("munic_r", linea[52]);
                    }
                    if (!string.IsNullOrEmpty(linea[53]))
                    {
                        DA.AgregaDatoAdicionalGlobal("estado_r", linea[53]);
                    }
                    if (!string.IsNullOrEmpty(linea[54]))
                    {
                        DA.AgregaDatoAdicionalGlobal("pais_r", linea[54]);

                    }
                    if (!string.IsNullOrEmpty(linea[55]))
                    {
                        DA.AgregaDatoAdicionalGlobal("cp_r", linea[55]);
                    }
                    // comprobante.Impuestos is set only when field 56 or 57 gave a total.
                    // procesaImpuestos and the Factura addenda read it, and without it impfac
                    // lines are ignored.
                    impuestos = new ComprobanteImpuestos();
                    if (!string.IsNullOrEmpty(linea[56]))
                    {
                        impuestos.TotalImpuestosRetenidos = decimal.Parse(linea[56]);
                        impuestos.TotalImpuestosRetenidosSpecified=true;
                    }
                    if (!string.IsNullOrEmpty(linea[57]))
                    {
                        impuestos.TotalImpuestosTrasladados = decimal.Parse(linea[57]);
                        impuestos.TotalImpuestosTrasladadosSpecified = true;
                    }
                    if (impuestos.TotalImpuestosTrasladadosSpecified || impuestos.TotalImpuestosRetenidosSpecified){
                        comprobante.Impuestos = impuestos;
                    }
                    if (!string.IsNullOrEmpty(linea[58]))
                    {
                        comprobante.Confirmacion = linea[58];
                    }
                    if (!string.IsNullOrEmpty(linea[59]) && comprobante.Receptor!=null)
                    {
                        comprobante.Receptor.UsoCFDI = linea[59];
                    }
                    if (!string.IsNullOrEmpty(linea[60]) && comprobante.Receptor != null)
                    {
                        comprobante.Receptor.ResidenciaFiscal = linea[60];
                        comprobante.Receptor.ResidenciaFiscalSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(linea[61]) && comprobante.Receptor != null)
                    {
                        comprobante.Receptor.NumRegIdTrib = linea[61];
                    }
                    if (!string.IsNullOrEmpty(linea[62]))
                    {
                        // The relation type creates CfdiRelacionados; procesaRelacionados later
                        // fills its UUID list.
                        comprobante.CfdiRelacionados = new ComprobanteCfdiRelacionados();
                        comprobante.CfdiRelacionados.TipoRelacion = linea[62];
                    }
                   
                }
            }
            catch (Exception)
            {
                throw new Exception("El encabezado no contiene el formato correcto");
            }
        }

        private void procesaRelacionados(List<string> list)
        {
            // Collects the UUID from field 1 of each cfdirel record, skips empty ones, and stores
            // the rest as the related documents. An existing CfdiRelacionados from a header keeps
            // its TipoRelacion; otherwise a new one is created without a relation type. Any error,
            // such as a record with no field 1, becomes the fixed related-documents message.
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> relacionados = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            try
            {
                foreach (string line in list)
                {
                    string[] cadena = line.Replace("\r", "").Split('~');
                    if (!string.IsNullOrEmpty(cadena[1]))
                    {
                        ComprobanteCfdiRelacionadosCfdiRelacionado relacionado = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        relacionado.UUID = cadena[1];
                        relacionados.Add(relacionado);
                    }
                }
                if (relacionados.Count > 0 && comprobante.CfdiRelacionados == null)
                {
                    comprobante.CfdiRelacionados = new ComprobanteCfdiRelacionados();
                }
                if (relacionados.Count > 0 && comprobante.CfdiRelacionados != null)
                {
                    comprobante.CfdiRelacionados.CfdiRelacionado = relacionados.ToArray();
                    relacionados = null;
                }
            }
            catch (Exception)
            {
                throw new Exception("El en documentos relacionados");
            }
            
        }
    }
}
