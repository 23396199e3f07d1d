/*
 * Maps a cancellation reply of type respuestaCancelacion into one of two model objects:
 * procesaRespuesta copies the fields as they are, and procesaRespuestaNombre passes the four
 * string values through Utilerias.AESEncrypt. In both methods, CodigoError is turned into a string
 * and CancelacionExitosa is copied unchanged. Any exception while mapping is rethrown as a new
 * Exception whose text is a Spanish prefix plus the inner message, so the original type and stack
 * trace are not kept.
 */
using System;
using GalnoBex.WS;
using GalnoBex.Models;

namespace GalnoBex.Utilities
{
    public class Cancel
    {
        public RespuestaCancelacion procesaRespuesta(respuestaCancelacion res, string zipFile)
        {
            RespuestaCancelacion Respuesta = new Models.RespuestaCancelacion();
            try
            {
                // If res is null, this first dereference throws, and the error surfaces as the
                // wrapped exception below.
                Respuesta.CodigoError = res.CodigoError.ToString();
                Respuesta.CancelacionExitosa = res.CancelacionExitosa;
                Respuesta.MensajeError = res.MensajeError;
                Respuesta.AcuseCancelacion = res.AcuseCancelacion;
                Respuesta.UUID = res.UUID;
            }
            catch (Exception e)
            {
                throw new Exception("Al procesar la respuesta :" + e.Message);
            }
            return Respuesta;
        }
        public RespuestaCancelacionNombre procesaRespuestaNombre(respuestaCancelacion res)
        {
            RespuestaCancelacionNombre Respuesta = new RespuestaCancelacionNombre();
            Utilerias u = new Utilerias();
            try
            {
                // CodigoError is turned into text before it is passed on, so the caller receives
                // it as a string rather than in its original type.
                Respuesta.CodigoError = u.AESEncrypt(res.CodigoError.ToString());
                Respuesta.CancelacionExitosa = res.CancelacionExitosa;
                Respuesta.MensajeError = u.AESEncrypt(res.MensajeError);
                Respuesta.AcuseCancelacion = u.AESEncrypt(res.AcuseCancelacion);
                Respuesta.UUID = u.AESEncrypt(res.UUID);
            }
            catch (Exception e)
            {
                throw new Exception("Al procesar la respuesta cancelacion:" + e.Message);
            }
            return Respuesta;
        }
    }
}
