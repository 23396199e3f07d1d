/*
 * Exposes a WCF service whose operations stamp a text document, cancel by UUID or validate an XML
 * by forwarding each request to a remote stamping web service and reshaping its reply. Each call
 * builds its own helpers (Proceso, Utilerias, Cancel, Validacion, the WS proxy), so the only state
 * shared between calls is the static logger and the application settings. The "Nombre" variants
 * and ValidaComprobante first save the raw SOAP request under a generated name, decode their
 * inputs, and finish by posting a notification whose non-empty reply is written next to the saved
 * request. Each failing stage returns early with an error code instead of throwing.
 */
using GalnoBex.Models;
using GalnoBex.WS;
using log4net;
using System;
using System.Windows.Forms;
using GalnoBex.Utilities;
using System.ServiceModel;
using System.Threading;
using System.IO;

namespace GalnoBex
{
    /// <summary>
    /// WCF uses these values as the service name and XML namespace published in the service
    /// description.
    /// </summary>
    [ServiceBehavior(Namespace = "https://timbrador.example", Name = "TimbradoWS")]
    public class Timbrador : ITimbrador
    {

        /// <summary>
        /// Static, so one logger serves every service instance and concurrent call.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(Timbrador));


        /// <summary>
        /// Runs in stages, each with its own early return: save and decode the inputs, parse the
        /// text into XML, call TimbraXML, then notify. Errors in the first two stages use code 100
        /// and errors in the remote stage use 99, and here both code and message pass through
        /// AESEncrypt, unlike the other operations, which return them as plain text.
        /// </summary>
        public RespuestaNombre TimbraDocumentoNombre(string Usuario, string Password, string TXT, string Nombre)
        {
            RespuestaNombre res = new RespuestaNombre();
            byte[] pdf = null;
            respuestaTimbrado wsRes = new respuestaTimbrado();
            datosExtra extra = new datosExtra();
            TimbradoModel doc = new TimbradoModel();
            WS.WS ws = new WS.WS();
            string rutaLog = "";
            string nombre = "";
            Proceso proc = new Proceso();
            Utilerias uts = new Utilerias();
            try
            {

                rutaLog = Path.Combine(Properties.Settings.Default.rutaZip, "log.txt");

                logger.Debug("Guardar documento");
                nombre = uts.GetNameRequest();
                // OperationContext.Current is only set inside a WCF operation, so this method
                // can't be called directly outside the service host without failing here. The
                // generated nombre is reused below as the prefix for the _texto, _envelopeResponse
                // and _res files, which keeps all files of one request together.
                string XMLRequest = OperationContext.Current.RequestContext.RequestMessage.ToString();
                uts.SaveRequest(nombre, XMLRequest);
                // Set before any check can fail, so every early error response still echoes the
                // caller's Nombre.
                res.Nombre = Nombre;
                if (string.IsNullOrEmpty(TXT))
                {
                    throw new Exception("El parametro TXT no tiene un valor valido.");
                }

                // The emptiness check runs on the encoded value. Usuario and Password are also
                // decoded here, whereas TimbraDocumento passes its credentials through unchanged.
                TXT = uts.Decode(TXT);
                logger.Debug("documento : " + TXT);
                uts.SaveRequest(nombre + "_texto", TXT);
                Usuario = uts.Decode(Usuario);
                Password = uts.Decode(Password);
            }
            catch (System.Exception ex)
            {
                res.Exitoso = false;
                res.CodigoError = uts.AESEncrypt("100");
                res.MensajeError = uts.AESEncrypt("Error al procesar documento: " + ex.Message);
                logger.Error(ex.Message);
                proc.EscribirDoc(rutaLog, ex.Message);
                return res;
            }
            #region Parsear

            try
            {
                // The parsed model supplies the XML sent for stamping plus the extra data and
                // addenda used below.
                doc = proc.parseComprobante(TXT);
            }
            catch (System.Exception ex)
            {
                res.Exitoso = false;
                res.CodigoError = uts.AESEncrypt("100");
                res.MensajeError = uts.AESEncrypt("Error al procesar documento: " + ex.Message);
                logger.Error(ex.Message);
                proc.EscribirDoc(rutaLog, ex.Message);

                return res;
            }
            #endregion

            #region Comunicacion WS

            wsRes = new respuestaTimbrado();
            // The parsed extra data and addenda travel with the XML to the remote service, with
            // Sello set to true.
            extra = new datosExtra
            {
                DatosAdicionales = doc.datosAdicionales
                , Addenda = doc.addenda
                , Sello = true
            };

            if (Properties.Settings.Default.Ambiente == "P")
            {
                ws.Url = Properties.Settings.Default.urlTimbrador + "/WSProduccion/WS?WSDL";
            }
            else
            {
                ws.Url = Properties.Settings.Default.urlTimbrador + "/WSDemo/WS?WSDL";
            }
            try
            {

                // Set on the freshly created proxy, so it applies to this call only.
                ws.Timeout = 120000000;
                wsRes = ws.TimbraXML(Usuario, Password, doc.xml, extra);
                if (wsRes.Exitoso)
                {
                    // On success the addenda is appended to the stamped XML returned by the
                    // service before the PDF is requested and the response is built.
                    if (!string.IsNullOrEmpty(extra.Addenda))
                    {
                        wsRes.XMLTimbrado = proc.agregaAddenda(wsRes.XMLTimbrado, extra.Addenda);
                    }
                    // The PDF is fetched only on success. Otherwise pdf stays null when passed
                    // to procesaRespuestaNombre.
                    pdf = proc.ObtenPdfConReintentos(Usuario, Password, wsRes.UUID);
                }
                // This runs for unsuccessful replies as well, so the remote service's own error
                // reaches the caller. Because it returns a new object, Nombre has to be assigned
                // again on the next line.
                res = proc.procesaRespuestaNombre(wsRes, pdf);
                res.Nombre = Nombre;
            }
            catch (System.Exception ex)
            {
                // Code 99 separates failures during the remote call or response building from the
                // input failures reported as 100.
                res.CodigoError = uts.AESEncrypt("99");
                res.MensajeError = uts.AESEncrypt("Error al procesar : " + ex.Message);
                logger.Error(ex.Message);
                proc.EscribirDoc(rutaLog, ex.Message);
                return res;
            }

            #endregion

            //Send NOtificación
            string estatusErp = proc.SendPost(res, rutaLog, doc, Path.Combine(Properties.Settings.Default.rutaZip, nombre + "_envelopeResponse.txt"));
            // The notification runs after both successful and unsuccessful stamping replies. Its
            // status is saved as nombre_res.txt only when it is not empty, and the caller's
            // response does not depend on it.
            if (!string.IsNullOrEmpty(estatusErp)) { System.IO.File.WriteAllText(Path.Combine(Properties.Settings.Default.rutaZip, nombre + "_res.txt"), estatusErp); }
            return res;

        }

        /// <summary>
        /// Takes its arguments as received, without decoding. It does not save the request, makes a
        /// single attempt and sends no notification. The inner catch reports remote failures as 99,
        /// and the outer catch reports anything else, such as a failing settings read, as 100.
        /// </summary>
        public RespuestaCancelacion CancelaDocumento(string Usuario, string Password, string uuid, string Rfc)
        {


            RespuestaCancelacion res = new RespuestaCancelacion();
            string zip = "";
            WS.WS ws = new WS.WS();
            respuestaCancelacion wsRes = new WS.respuestaCancelacion();
            Cancel cl = new Cancel();
            try
            {
                if (Properties.Settings.Default.Ambiente == "P")
                {
                    ws.Url = Properties.Settings.Default.urlTimbrador + "/WSProduccion/WS?WSDL";
                }
                else
                {
                    ws.Url = Properties.Settings.Default.urlTimbrador + "/WSDemo/WS?WSDL";
                }
                try
                {
                    ws.Timeout = 120000000;
                    // An empty certificado object is passed with every cancellation.
                    wsRes = ws.CancelaCFDI(Usuario, Password, Rfc, uuid, new WS.certificado());

                    // A cancellation has no zip, so zip is always the empty string.
                    res = cl.procesaRespuesta(wsRes, zip);
                }
                catch (System.Exception ex)
                {
                    res.CodigoError = "99";
                    res.MensajeError = "Error al procesar : " + ex.Message;
                    return res;
                }


            }
            catch (System.Exception ex)
            {
                res.CancelacionExitosa = false;
                res.CodigoError = "100";
                res.MensajeError = "Error al procesar documento: " + ex.Message;

                return res;

            }
            return res;
        }

        /// <summary>
        /// Decodes uuid, Usuario, Password and Rfc, retries the cancellation, then notifies. It
        /// uses the same 99 and 100 split as CancelaDocumento.
        /// </summary>
        public RespuestaCancelacionNombre CancelaDocumentoNombre(string Usuario, string Password, string uuid, string Rfc, string Nombre)
        {


            RespuestaCancelacionNombre res = new RespuestaCancelacionNombre();
            string rutaLog = "";
            WS.WS ws = new WS.WS();
            Proceso proc = new Proceso();
            respuestaCancelacion wsRes = new WS.respuestaCancelacion();
            Utilerias uts = new Utilerias();
            Cancel cl = new Cancel();
            try
            {

                rutaLog = Path.Combine(Properties.Settings.Default.rutaZip, "log.txt");
                logger.Debug("Guardar documento");
                // The _Cancelacion suffix keeps cancellation files apart from stamping files
                // generated under the same kind of name.
                string nombre = uts.GetNameRequest() + "_Cancelacion";
                string XMLRequest = OperationContext.Current.RequestContext.RequestMessage.ToString();
                uts.SaveRequest(nombre, XMLRequest);
                uuid = uts.Decode(uuid);
                Usuario = uts.Decode(Usuario);
                Password = uts.Decode(Password);
                Rfc = uts.Decode(Rfc);
                res.Nombre = Nombre;
                if (Properties.Settings.Default.Ambiente == "P")
                {
                    ws.Url = Properties.Settings.Default.urlTimbrador + "/WSProduccion/WS?WSDL";
                }
                else
                {
                    ws.Url = Properties.Settings.Default.urlTimbrador + "/WSDemo/WS?WSDL";
                }
                try
                {
                    ws.Timeout = 120000000;

                    // There are at most three calls. For example, if all three fail, intentos goes
                    // 0→1→2→3 with a 200 ms pause after each failure, and the last failed response
                    // is kept. A success sets intentos to 3 and ends the loop at once. An
                    // exception from CancelaCFDI leaves the loop without retrying and lands in the
                    // inner catch.
                    int intentos = 0;
                    do
                    {
                        wsRes = ws.CancelaCFDI(Usuario, Password, Rfc, uuid, new WS.certificado());
                        if (wsRes.CancelacionExitosa) { intentos = 3; }
                        else { intentos = intentos + 1; Thread.Sleep(200); }
                    } while (intentos <= 2);

                    // Only the response of the final attempt is processed.
                    res = cl.procesaRespuestaNombre(wsRes);
                    res.Nombre = Nombre;
                    // The notification gets the decoded Nombre and uuid, while res.Nombre keeps
                    // the value exactly as the caller sent it.
                    string estatusErp = proc.SendPostCancelacion(res, rutaLog, wsRes, Path.Combine(Properties.Settings.Default.rutaZip, nombre + "_envelopeResponse.txt"), uts.Decode(Nombre), uuid);
                    if (!string.IsNullOrEmpty(estatusErp)) { System.IO.File.WriteAllText(Path.Combine(Properties.Settings.Default.rutaZip, nombre + "_resCancel.txt"), estatusErp); }
                }
                catch (System.Exception ex)
                {
                    res.CodigoError = "99";
                    res.MensajeError = "Error al procesar : " + ex.Message;
                    return res;
                }


            }
            catch (System.Exception ex)
            {
                res.CancelacionExitosa = false;
                res.CodigoError = "100";
                res.MensajeError = "Error al procesar documento: " + ex.Message;

                return res;
            }
            return res;
        }

        /// <summary>
        /// Decodes credentials and XML, saves the request, has Validacion call the remote
        /// validation and build the response, then notifies. The nombre argument is used as
        /// received. It is sent in the notification and set on the response only when nothing
        /// throws, so error responses carry no Nombre.
        /// </summary>
        public RespuestaValidacion ValidaComprobante(string Usuario, string Password, string xml, string nombre)
        {

            string rutaLog = "";
            string nombreRequest = "";
            RespuestaValidacion dataResponse = new RespuestaValidacion();
            respuestaValidacion wsRes = new WS.respuestaValidacion();
            Utilerias utilerias = new Utilerias();
            Validacion validador = new Validacion();
            Proceso proc = new Proceso();
            try
            {
                rutaLog = Path.Combine(Properties.Settings.Default.rutaZip, "log.txt");
                Usuario = utilerias.Decode(Usuario);
                Password = utilerias.Decode(Password);
                nombreRequest = utilerias.GetNameRequest() + "_validacion";
                string XMLRequest = OperationContext.Current.RequestContext.RequestMessage.ToString();
                utilerias.SaveRequest(nombreRequest, XMLRequest);
                xml = utilerias.Decode(xml);
                wsRes = validador.ValidaComprobante(Usuario, Password, xml);
                dataResponse = validador.procesaRespuesta(wsRes, xml);

                //Send NOtificación
                string estatusErp = proc.SendPostValidacion(dataResponse, rutaLog, wsRes, Path.Combine(Properties.Settings.Default.rutaZip, nombreRequest + "_envelopeResponse.txt"), nombre, wsRes.UUID);
                // The validation status is saved only when the notification returned something.
                if (!string.IsNullOrEmpty(estatusErp)) { System.IO.File.WriteAllText(Path.Combine(Properties.Settings.Default.rutaZip, nombreRequest + "_resValidacion.txt"), estatusErp); }



            }
            catch (System.Exception ex)
            {
                dataResponse.ValidacionExitosa = false;
                dataResponse.MensajeError = "Error al Validar el xml: " + ex.Message;
                return dataResponse;
            }
            dataResponse.Nombre = nombre;
            return dataResponse;
        }

        /// <summary>
        /// Returns integer error codes and a zip instead of a PDF. TXT is Base64-decoded, but the
        /// credentials are used as received. Nothing is saved to disk, logged or notified.
        /// </summary>
        public Respuesta TimbraDocumento(string Usuario, string Password, string TXT)
        {
            Respuesta res = new Respuesta();
            string zip = "";
            WS.WS ws = new WS.WS();
            string documento = "";
            Proceso proc = new Proceso();
            Utilerias uts = new Utilerias();
            TimbradoModel doc = new TimbradoModel();
            #region Decode
            try
            {
                if (string.IsNullOrEmpty(TXT))
                {
                    throw new Exception("El parametro TXT no tiene un valor valido.");
                }
                documento = uts.Base64Decode(TXT);


            }

            catch (System.Exception ex)
            {
                res.Exitoso = false;
                res.CodigoError = 100;
                res.MensajeError = "Error al procesar documento: " + ex.Message;
                return res;
            }
            #endregion
            #region Parsear

            try
            {
                doc = proc.parseComprobante(documento);
            }
            catch (System.Exception ex)
            {
                res.Exitoso = false;
                res.CodigoError = 100;
                res.MensajeError = "Error al procesar documento: " + ex.Message;

                return res;
            }
            #endregion

            #region Comunicacion WS
            respuestaTimbrado wsRes = new respuestaTimbrado();
            datosExtra extra = new datosExtra
            {
                DatosAdicionales = doc.datosAdicionales
                , Addenda = doc.addenda
                , Sello = true
            };

            if (Properties.Settings.Default.Ambiente == "P")
            {
                ws.Url = Properties.Settings.Default.urlTimbrador + "/WSProduccion/WS?WSDL";
            }
            else
            {
                ws.Url = Properties.Settings.Default.urlTimbrador + "/WSDemo/WS?WSDL";
            }
            try
            {

                ws.Timeout = 120000000;
                wsRes = ws.TimbraXML(Usuario, Password, doc.xml, extra);
                if (wsRes.Exitoso)
                {
                    if (!string.IsNullOrEmpty(extra.Addenda))
                    {
                        wsRes.XMLTimbrado = proc.agregaAddenda(wsRes.XMLTimbrado, extra.Addenda);
                    }
                    // The zip is requested only on success. Otherwise it stays the empty string it
                    // started as.
                    zip = proc.ObtenZip(Usuario, Password, wsRes.XMLTimbrado, wsRes.UUID);
                }


                // Builds the response for both successful and unsuccessful replies, passing the
                // zip along.
                res = proc.procesaRespuesta(wsRes, zip);

            }
            catch (System.Exception ex)
            {
                res.CodigoError = 99;
                res.MensajeError = "Error al procesar : " + ex.Message;
                return res;
            }

            #endregion


            return res;
        }
    }
}
