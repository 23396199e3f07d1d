/*
 * Defines the five SOAP operations the service exposes. Each takes a user name and password first
 * and returns its own response type from GalnoBex.Models. The contract namespace and name come
 * from Constants, so changing those values changes what clients must send.
 */
using GalnoBex.Models;
using GalnoBex.Utilities;
using System.ServiceModel;

namespace GalnoBex
{
    /// <summary>
    /// The SOAP contract the ERP calls: certify, cancel and validate invoices.
    /// </summary>
    [ServiceContract(Namespace = Constants.Namespace, Name = Constants.Name)]
    public interface ITimbrador
    {
        [OperationContract]
        Respuesta TimbraDocumento(string Usuario, string Password, string TXT);

        [OperationContract]
        RespuestaNombre TimbraDocumentoNombre(string Usuario, string Password, string TXT, string Nombre);

        [OperationContract]
        RespuestaCancelacion CancelaDocumento(string Usuario, string Password, string uuid, string Rfc);

        [OperationContract]
        RespuestaCancelacionNombre CancelaDocumentoNombre(string Usuario, string Password, string uuid, string Rfc, string Nombre);

        [OperationContract]
        RespuestaValidacion ValidaComprobante(string Usuario, string Password, string xml, string nombre);
    }
}
