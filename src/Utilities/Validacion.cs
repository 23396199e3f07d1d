/*
 * Calls the remote validation service for an XML voucher, retrying failed calls, and turns its raw
 * response into the outward result. ValidaComprobante picks the production or demo endpoint from
 * settings and tries up to three times. procesaRespuesta copies the status flags and sends the
 * blacklist email when the response reports a match. It then AES-encrypts the UUID, the RFCs, the
 * total and any messages through Utilerias before returning them.
 */
using GalnoBex.Models;
using GalnoBex.Utilities;
using GalnoBex.WS;
using System;

namespace GalnoBex.Utilities
{
    public class Validacion
    {
        public RespuestaValidacion procesaRespuesta(respuestaValidacion res, string xml)
        {
            RespuestaValidacion result = new RespuestaValidacion();
            Utilerias util = new Utilerias();
            try
            {
                // When the service did not perform the validation, its error message is passed on;
                // otherwise the error is set to empty.
                if (!res.ValidacionRealizada)
                {
                    result.ValidacionExitosa = res.ValidacionRealizada;
                    result.MensajeError = res.MensajeError;
                    result.EstructuraValida = false;
                }
                else
                {
                    result.MensajeError = "";
                }
                result.StatusSAT = res.StatusSAT;
                // The final EstructuraValida is decided here, overriding any value set above: it
                // is true only when both the structure and the seal are valid. ValidacionExitosa
                // mirrors ValidacionRealizada in every branch.
                if (!res.EstructuraValida || !res.SelloValido)
                {
                    result.MensajeValidacion = res.MensajeValidacion;
                    result.ValidacionExitosa = res.ValidacionRealizada;
                    result.EstructuraValida = false;

                }
                else
                {
                    result.MensajeValidacion = res.MensajeValidacion;
                    result.ValidacionExitosa = res.ValidacionRealizada;
                    result.EstructuraValida = true;
                }
                
                // A blacklist match sends the mail before the rest of the result is built, so a
                // mail failure aborts the whole call through the catch below.
                if (res.EnListasNegras)
                {
                    util.enviaCorreo(res, xml);
                    result.TipoListaNegra = res.TipoListasNegras + " " + res.FechaPublicacionListasNegras;
                }
                else
                {
                    result.TipoListaNegra = "";
                }
                result.ListasNegras = res.EnListasNegras;
                // Null or empty values stay as empty strings instead of being encrypted;
                // AESEncrypt can still return null if encryption fails.
                result.UUID = String.IsNullOrEmpty(res.UUID)? "" : util.AESEncrypt(res.UUID);
                result.RFCEmisor = String.IsNullOrEmpty(res.RFCEmisor)?"":util.AESEncrypt(res.RFCEmisor);
                result.RFCReceptor = String.IsNullOrEmpty(res.RFCReceptor)? "":util.AESEncrypt(res.RFCReceptor);
                // A zero total is encrypted as "0.00"; any other total uses plain ToString in the
                // current culture, with no fixed number of decimals.
                result.Total = res.Total == 0 ? util.AESEncrypt("0.00"):util.AESEncrypt(res.Total.ToString());

                // Messages are encrypted only when non-empty, so an empty message stays empty.
                if (!String.IsNullOrEmpty(result.MensajeValidacion))
                {
                    result.MensajeValidacion = util.AESEncrypt(result.MensajeValidacion);
                }
                if (!String.IsNullOrEmpty(result.MensajeError))
                {
                    result.MensajeError = util.AESEncrypt(result.MensajeError);
                }

            }
            catch (Exception e)
            {
                throw new Exception("Al procesar la respuesta :" + e.Message);
            }
            return result;
        }

        internal respuestaValidacion ValidaComprobante(string usuario, string password, string xml)
        {
            WS.WS ws = new WS.WS();
            respuestaValidacion res = new respuestaValidacion();
            datosExtraValidacion extra = new datosExtraValidacion();
            int intentos = 0;
            // A successful call sets intentos to 3 to leave the loop, and each exception adds one,
            // so the service is called at most three times.
            do
            {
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

                    ws.Timeout = 120000000;
                    res = ws.ValidaComprobante(usuario, password, xml, extra);
                    intentos = 3;
                }
                catch (Exception e)
                {
                    intentos++;
                    // res keeps its previous object, so after three failures the caller gets
                    // ValidacionRealizada false and the last exception's message.
                    res.ValidacionRealizada = false;
                    res.MensajeError = "Error al realizar la validacion por el siguiente motivo " + e.Message;
                }
            }
            while (intentos < 3);

            return res;
        }
    }
}
