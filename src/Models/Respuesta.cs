/*
 * Declares the WCF data contracts the service returns, one per operation, plus TimbradoModel, a
 * plain holder for three strings. With no Order or Name set, DataContractSerializer writes the
 * DataMembers alphabetically, under the default namespace derived from GalnoBex.Models.
 */
using System.Runtime.Serialization;

namespace GalnoBex.Models
{
    [DataContract]
    public class Respuesta
    {
        [DataMember] public string Archivo { get; set; }
        /// <summary>
        /// CodigoError is an int here but a string in the other response types, so clients must
        /// read it differently per operation.
        /// </summary>
        [DataMember] public int CodigoError { get; set; }
        [DataMember] public bool Exitoso { get; set; }
        [DataMember] public string MensajeError { get; set; }
        [DataMember] public string TFD { get; set; }
        [DataMember] public string UUID { get; set; }
        [DataMember] public string XMLTimbrado { get; set; }
    }

    [DataContract]
    public class RespuestaNombre
    {
        [DataMember] public string Archivo { get; set; }
        [DataMember] public string CodigoError { get; set; }
        [DataMember] public bool Exitoso { get; set; }
        [DataMember] public string MensajeError { get; set; }
        [DataMember] public string TFD { get; set; }
        [DataMember] public string UUID { get; set; }
        [DataMember] public string XMLTimbrado { get; set; }
        /// <summary>
        /// Although listed last, Nombre is serialized between MensajeError and TFD, because members
        /// are written in alphabetical order.
        /// </summary>
        [DataMember] public string Nombre { get; set; }
    }

    [DataContract]
    public class RespuestaCancelacion
    {
        [DataMember] public string AcuseCancelacion { get; set; }
        [DataMember] public bool CancelacionExitosa { get; set; }
        [DataMember] public string CodigoError { get; set; }
        [DataMember] public string MensajeError { get; set; }
        [DataMember] public string UUID { get; set; }
    }

    [DataContract]
    public class RespuestaCancelacionNombre
    {
        [DataMember] public string AcuseCancelacion { get; set; }
        [DataMember] public bool CancelacionExitosa { get; set; }
        [DataMember] public string CodigoError { get; set; }
        [DataMember] public string MensajeError { get; set; }
        [DataMember] public string UUID { get; set; }
        /// <summary>
        /// As in RespuestaNombre, Nombre goes on the wire after MensajeError rather than last.
        /// </summary>
        [DataMember] public string Nombre { get; set; }
    }

    [DataContract]
    public class RespuestaValidacion
    {
        [DataMember] public bool EstructuraValida { get; set; }
        [DataMember] public bool ListasNegras { get; set; }
        [DataMember] public string MensajeError { get; set; }
        [DataMember] public string MensajeValidacion { get; set; }
        [DataMember] public string Nombre { get; set; }
        [DataMember] public string RFCEmisor { get; set; }
        [DataMember] public string RFCReceptor { get; set; }
        [DataMember] public string StatusSAT { get; set; }
        [DataMember] public string TipoListaNegra { get; set; }
        /// <summary>
        /// Total is carried as text rather than a number.
        /// </summary>
        [DataMember] public string Total { get; set; }
        [DataMember] public string UUID { get; set; }
        [DataMember] public bool ValidacionExitosa { get; set; }
    }

    /// <summary>
    /// What Proceso.parseComprobante gives: the CFDI XML, the customer addenda and the additional
    /// data, each sent to the provider apart.
    /// </summary>
    public class TimbradoModel
    {
        public string xml { get; set; }
        public string addenda { get; set; }
        public string datosAdicionales { get; set; }
    }
}
