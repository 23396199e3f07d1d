/*
 * Builds the HTML bodies, subject lines and numbered result messages used for outgoing email and
 * service replies. Each body builder joins fixed Spanish text with caller values and returns one
 * string. Almost every caller value passes through WebUtility.HtmlEncode before it is joined. The
 * builders keep no state, so they can be called in any order. Result messages are two-element
 * string arrays, with a numeric code at index 0 and its text at index 1, held in static fields
 * that every reader shares; subject and verification texts are plain static strings.
 */
using System.Net;

namespace GalnoBex.Utilities
{
    /// <summary>
    /// Mixes instance and static members: the five builders from MensajeFactura through
    /// MensajePortalReceptor need an instance of Mensajes, while every later builder and all fields
    /// are reached through the type itself.
    /// </summary>
    public class Mensajes
    {
        //Envio de mensajes a traves de cliente ó proveedor.
        public string MensajeFactura(string RazonSocialR, string RazonSocialE, string Liga)
        {
            // Each caller-supplied value goes through WebUtility.HtmlEncode before it is joined
            // into the markup, so a name such as "A&B <SA>" shows as text ("A&amp;B &lt;SA&gt;")
            // instead of being read as tags. A null argument adds nothing: HtmlEncode returns null
            // and string concatenation treats null as empty.
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(RazonSocialR) + " </b><br>" + "Estimado Cliente:<br>" + "Le informamos que la empresa Comercial Demo le ha emitido un Comprobante Fiscal Digital.<br>" + "<br>" + "Puede descargar su Comprobante como archivo adjunto ó ingresando a:.<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" + "<br>" + "<br>" + "<br>" + "Gracias por su atencion.<br>" + "<b> Comercial Demo. </b>";
        }

        /// <summary>
        /// Same layout as MensajeFactura, but the sentence reports a cancellation and puts the
        /// encoded UUID right after "Folio Fiscal: ", followed by a period; for example, UUID
        /// "ABC-1" yields "...Folio Fiscal: ABC-1.&lt;br&gt;".
        /// </summary>
        public string MensajeFacturaCancelada(string RazonSocialR, string RazonSocialE, string Liga, string UUID)
        {
            // The link sits in a bare <a> with no href, so Liga shows as text, and it becomes
            // clickable only if the mail client turns addresses into links by itself.
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(RazonSocialR) + " </b><br>" + "Estimado Cliente:<br>" + "Le informamos que la empresa Comercial Demo ha cancelado el Comprobante Fiscal Digital con Folio Fiscal: " + WebUtility.HtmlEncode(UUID) + ".<br>" + "<br>" + "Puede descargar su Comprobante como archivo adjunto ó ingresando a:.<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" + "<br>" + "<br>" + "<br>" + "Gracias por su atencion.<br>" + "<b> Comercial Demo. </b>";
        }

        /// <summary>
        /// Differs from MensajeFactura only in the sentence before the link, which offers the
        /// download through the link alone and does not mention an attachment.
        /// </summary>
        public string MensajeFactura2(string RazonSocialR, string RazonSocialE, string Liga)
        {
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(RazonSocialR) + " </b><br>" + "Estimado Cliente:<br>" + "Le informamos que la empresa Comercial Demo le ha emitido un Comprobante Fiscal Digital.<br>" + "<br>" + "Para descargar su Comprobante ingrese a:.<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" + "<br>" + "<br>" + "<br>" + "Gracias por su atencion.<br>" + "<b> Comercial Demo. </b>";
        }

        /// <summary>
        /// Access notice for the employee portal: the encoded name in bold, then the link, then
        /// NumeroEmpleado shown as the user name and Password as the password, so the credentials
        /// travel inside the body.
        /// </summary>
        public string MensajePortalEmpleado(string NombreEmpleado, string NumeroEmpleado, string Password, string Liga)
        {
            // "Contraseña:" has no trailing space, so a password "a<b" is written as
            // "Contraseña:a&lt;b" in the markup and reads "Contraseña:a<b" on screen.
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(NombreEmpleado) + " </b><br>" + "Estimado Colega:<br>" + "Le informamos que se registro en el portal de empleados de Comercial Demo.<br>" + "<br>" + "Los datos de accesos son:<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" + "<br>" + "Usuario: " + WebUtility.HtmlEncode(NumeroEmpleado) + "<br>" + "Contraseña:" + WebUtility.HtmlEncode(Password) + "<br>" + "<br>" + "Gracias por su atencion.<br>" + "<b> Comercial Demo. </b>";
        }

        //Envio de mensajes a través del portal de consulta
        public string MensajePortalReceptor(string RazonSocial, string NumeroEmpleado, string Usuario, string Password, string Liga)
        {
            // Same shape as MensajePortalEmpleado, but the user name comes from Usuario, and the
            // closing bold element holds only spaces, so the body ends without a signature line.
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(RazonSocial) + " </b><br>" + "Estimado Cliente:<br>" + "Le informamos que se registro en el portal de consulta de Refacciones Demo.<br>" + "<br>" + "Los datos de accesos son:<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" + "<br>" + "Usuario: " + WebUtility.HtmlEncode(Usuario) + "<br>" + "Contraseña:" + WebUtility.HtmlEncode(Password) + "<br>" + "<br>" + "Gracias por su atencion.<br>" + "<b> " + " " + "</b>";
        }

        /// <summary>
        /// Static password notice: the encoded Password comes before the encoded Usuario, each
        /// followed by a period, then the link, and the body closes with an anchor whose href is
        /// the relative text TimbradoWS.
        /// </summary>
        public static string MensajeRecuperarPassword(string Nombre, string Usuario, string Password, string Liga)
        {
            // rel="noopener noreferrer" on the _blank anchor keeps the opened page from reaching
            // this window through window.opener and from receiving a Referer header.
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(Nombre) + " </b><br>" + "Estimado Usuario:<br>" + "Le informamos que su nueva contraseña para el TimbradoWS es : " + WebUtility.HtmlEncode(Password) + ".<br>" + "Usuario:" + WebUtility.HtmlEncode(Usuario) + ".<br>" + "<br>" + "Puede ingresar a la siguiente dirección:.<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" + "<br>" + "<br>" + "<br>" + "Gracias por su atención.<br>" + "<a href=\"TimbradoWS\" target=\"_blank\" rel=\"noopener noreferrer\">TimbradoWS</a>. </b>";
        }
        /// <summary>
        /// Same body as MensajeRecuperarPassword, except that the greeting addresses a client, the
        /// values end with a space instead of a period, and the encoded razon is added after two
        /// more line breaks; a null razon leaves that tail empty.
        /// </summary>
        public static string MensajeReenviaPassword(string Nombre, string Usuario, string Password, string razon, string Liga)
        {
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(Nombre) + " </b><br>" + "Estimado Cliente:<br>" + "Le informamos que su nueva contraseña para el TimbradoWS es : " + WebUtility.HtmlEncode(Password) + " <br>" + "Usuario:" + WebUtility.HtmlEncode(Usuario) + " <br>" + "<br>" + "Puede ingresar a la siguiente dirección:.<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" + "<br>" + "<br>" + "<br>" + "Gracias por su atención.<br>" + "<a href=\"TimbradoWS\" target=\"_blank\" rel=\"noopener noreferrer\">TimbradoWS</a>. </b>" + " <br>" + "<br>" + WebUtility.HtmlEncode(razon) + "";
        }

        /// <summary>
        /// Payroll resend notice with no recipient name: the bold header is empty, and the encoded
        /// archivo file name is quoted in the first sentence.
        /// </summary>
        public static string MensajeReenviaNomina(string Cadena, string archivo)
        {
            // Cadena is the only argument joined without HtmlEncode, so any markup it holds, such
            // as breaks or links built by the caller, reaches the body as markup; any user text
            // inside it must already be encoded by the caller.
            return @"<font face=""Arial""><b> " + " </b><br>" + "Estimado usuario:<br>" + "Le informamos que su archivo " + WebUtility.HtmlEncode(archivo) + " ha sido reenviado desde el TimbradoWS.<br>" + Cadena + "<br>" + "<a> </a>" + "<br>" + "<br>" + "<br>" + "Gracias por su atención.<br>" + "<b> " + "TimbradoWS. </b>" + " <br>" + "<br>";
        }

        /// <summary>
        /// Receipt resend notice that takes only the recipient name; the empty &lt;a&gt; and the
        /// fixed TimbradoWS anchor are its only link content, so no per-message address appears.
        /// </summary>
        public static string MensajeReenviaFactura(string Nombre)
        {
            return @"<font face=""Arial""><b> " + WebUtility.HtmlEncode(Nombre) + " </b><br>" + "Estimado Cliente:<br>" + "Le informamos que su recibo ha sido reenviado desde el TimbradoWS.<br>" + "<br>" + "<br>" + "<a> </a>" + "<br>" + "<br>" + "<br>" + "Gracias por su atención.<br>" + "<b>Url " + " <b><a href=\"TimbradoWS\" target=\"_blank\" rel=\"noopener noreferrer\">TimbradoWS</a>. </b>" + " <br>" + "<br>";
        }

        /// <summary>
        /// Builds a 600-pixel approval email as nested tables. The outer bordered table has a first
        /// row with a centered logo and a second row holding a borderless inner table. The inner
        /// table has a greeting row, the encoded msj row and a document row; for example, serie "A"
        /// and folio "15" give "El documento con Serie:A Folio:15".
        /// </summary>
        public static string GetApproveSupplierMessage(string msj, string serie, string folio)
        {
            // The markup grows step by step with +=; each step creates a new string, but the
            // number of appends is fixed, so the cost does not grow with the input.
            string html;
            html = "";
            // Attribute values use single quotes, so they sit inside C# double-quoted literals
            // without escaping.
            html += "<table width='600'border='1' align=''>";
            html += "<tr>";
            html += "<td width='600'>";
            // The logo is referenced by an absolute address, so the mail client fetches it when
            // the message is shown; it is not attached to the email.
            html += "<center> <img src='https://www.imagenes.example/logos/logo-aprobacion.png' width=350 height=90/></center>";
            html += "</td>";
            html += "</tr>";
            html += "<tr>";
            html += "<td width='600' colspan='0'>";
            html += "<table width='600' border='0' align='center'>";
            html += "<tr>";
            html += "<td class='emailbody'><b>Estimado Usuario </b></td>";
            html += "</tr>";
            html += "<tr>";
            // msj is encoded, so it must be plain text; tags passed here appear literally instead
            // of formatting the row.
            html += "<td class='emailbody'><b>" + WebUtility.HtmlEncode(msj) + " </b></td>";
            html += "</tr>";
            html += "<tr>";
            // Serie and folio are encoded separately and placed right after their labels with no
            // space, so null or empty values leave "Serie:" and "Folio:" standing alone.
            html += "<td class='emailbody'><b>" + " El documento con Serie:" + WebUtility.HtmlEncode(serie) + " Folio:" + WebUtility.HtmlEncode(folio) + " </b></td>";
            html += "<br>";
            html += "<br>";
            // The anchor's href is "#", so the environment name is shown without carrying a
            // destination address.
            html += "<b>Ambiente " + " <b><a href=\"#\" target=\"_blank\" rel=\"noopener noreferrer\">TimbradoWS</a>. ";
            html += "</td>";
            html += "</tr>";
            html += "<tr>";
            html += "<td></td>";
            html += "</tr>";
            html += "</table>";
            html += "</td>";
            html += "</tr>";
            // Closes the outer table opened first, so the returned string is a self-contained
            // table fragment with no html or body element around it.
            html += "</table>";

            return html;

        }

        /// <summary>
        /// Supplier rejection email in the same nested-table frame as GetApproveSupplierMessage,
        /// built as one concatenated expression. Only the encoded nombre varies; the reason text is
        /// fixed and asks the supplier to fill in missing data and register again.
        /// </summary>
        public static string GetRechazoProveedor(string nombre)
        {
            return "<table width='600'border='1' align=''>" +
                "<tr>" +
                "<td width='600'>" +
                "<center> <img src='http://testing.portal.example/PortalDemo/Imagenes/logo-rechazo.jpg' width=300 height=90/></center>" +
                "</td>" +
                "</tr>" +
                "<tr>" +
                "<td width='600' colspan='0'>" +
                "<table width='600' border='0' align='center'>" +
                "<tr>" +
                "<td class='emailbody'><b>" + "Estimado Proveedor " + WebUtility.HtmlEncode(nombre) + " </b></td>" + "</tr>" +
                "<tr>" +
                "<td class='emailbody'><b>" + "Se ha revisado su información la cual faltan datos, favor de corregir su información y volver a realizar el registro." + "</b></td>" +
                "</tr>" +
                "<tr>" +
                "<td class='emailbody'><br><br>" +
                "</td>" +
                "</tr>" +

                "<tr>" +
                "<td></td>" +
                "</tr>" +
                "</table>" +
                "</td>" +
                "</tr>" +
                "</table>";


        }

        /// <summary>
        /// Cancellation approval body with no bold header: the encoded Usuario follows "Estimado"
        /// directly and is followed by a colon, then come the encoded UuId and the encoded Liga;
        /// for example, Usuario "ventas" gives "Estimado ventas:&lt;br&gt;".
        /// </summary>
        public static string CuerpoAceptaSolicitud(string UuId, string Usuario, string Liga)
        {

            return "<font face=\"Arial\">Estimado " + WebUtility.HtmlEncode(Usuario) +
                ":<br>Le informamos ha sido aprobada la solicitud de cancelación del Comprobante Fiscal Digital con Folio Fiscal: " + WebUtility.HtmlEncode(UuId) + "." +
                "<br>" + "<br>Puedes consultar más detalle en el sitio:.<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" +

                "<br>" + "<br>" + "<br>" + "Gracias por su atencion.";
        }

        /// <summary>
        /// Mirror of CuerpoAceptaSolicitud with the same parameters and layout; only the sentence
        /// changes, stating that the cancellation request does not proceed, so wording shared by
        /// both must be edited in both.
        /// </summary>
        public static string CuerpoRechazaSolicitud(string UuId, string Usuario, string Liga)
        {
            return "<font face=\"Arial\">Estimado " + WebUtility.HtmlEncode(Usuario) +
                ":<br>Le informamos que no procede la solicitud de cancelación del Comprobante Fiscal Digital con Folio Fiscal: " + WebUtility.HtmlEncode(UuId) + "." +
                "<br>" + "<br>Puedes consultar más detalle en el sitio:.<br>" + "<a>" + WebUtility.HtmlEncode(Liga) + "</a>" +

                "<br>" + "<br>" + "<br>" + "Gracias por su atencion.";
        }

        #region KeysTimbrado

        /// <summary>
        /// Codes are kept as text, so "99" and "099" differ under string comparison. The fields are
        /// static and not readonly, and each array is a single shared instance, so writing to an
        /// element changes it for every later reader; treat these entries as constants.
        /// </summary>
        public static string[] ErrorInesperado = new string[] { "99", "Error Inesperado." };
        public static string[] ErrorInesperadoCancelacion = new string[] { "98", "Ocurrio un problema al cancelar el documento." };
        /// <summary>
        /// Code 10 here and code 300 in DatosAcceso both report wrong access data with different
        /// texts, so the field a caller picks decides which code the client receives.
        /// </summary>
        public static string[] DatosAccesoIncorrectos = new string[] { "10", "Datos de acceso incorrectos." };
        /// <summary>
        /// Codes 101 to 106 cover user, account and password checks and a database query failure;
        /// 105's text says a new password cannot equal the current one.
        /// </summary>
        public static string[] UsuarioBloqueado = new string[] { "101", "El usuario esta bloqueado." };
        public static string[] ClienteBloqueado = new string[] { "102", "La cuenta esta bloqueada." };
        public static string[] UsuarioVacio = new string[] { "103", "El usuario no es valido." };
        public static string[] PasswordVacio = new string[] { "104", "El password no es valido." };
        public static string[] PasswordIgual = new string[] { "105", "El password no puede ser el mismo." };
        public static string[] ErrorenDB = new string[] { "106", "Ocurrio un error al consultar la base de datos." };
        /// <summary>
        /// Codes 11 to 30 run without gaps through stamp balance, XML structure, UUID format and
        /// lookup, and field validation of invoices and payroll; 23 concerns a missing certificate
        /// and 24 a failure building the digital seal.
        /// </summary>
        public static string[] NoTimbresDisponibles = new string[] { "11", "No cuentas con Timbres Disponibles." };
        public static string[] XMLIncorrecto = new string[] { "12", "XML no cumple con la estructura Correcta." };
        /// <summary>
        /// 13 reports a malformed UUID and 14 one that was not found; 205 in UUIDNoExiste gives a
        /// different code for a missing UUID in the cancellation range.
        /// </summary>
        public static string[] UUIDIncorrecto = new string[] { "13", "El Folio Fiscal (UUID) no es correcto." };
        public static string[] UUIDNoCorresponde = new string[] { "14", "El Folio Fiscal (UUID) no fue encontrado." };
        public static string[] ErrorValidacionComprobante = new string[] { "15", "Error al Validar Los Datos Del Comprobante." };
        public static string[] ErrorValidacionEmisor = new string[] { "16", "Error al Validar Los Datos Del Emisor." };
        public static string[] ErrorValidacionReceptor = new string[] { "17", "Error al Validar Los Datos Del Receptor." };
        public static string[] ErrorValidacionConceptos = new string[] { "18", "Error al validar  los conceptos." };
        public static string[] ErrorValidacionConcepto = new string[] { "19", "Error al Validar Los Datos Del Concepto." };
        public static string[] ErrorValidacionImpuesto = new string[] { "20", "Error al Validar Los Datos Del Impuesto." };
        public static string[] RFCNoPermitido = new string[] { "21", "El RFC no se ha registrado en la cuenta." };
        public static string[] RFCDesactivado = new string[] { "22", "El RFC se encuentra desactivado." };
        public static string[] ErrorCertificados = new string[] { "23", "Se Requiere de un Certificado para la generación de documentos." };
        public static string[] SelloDigitalMalFormado = new string[] { "24", "Ocurrió un error al generar el sello digital." };
        public static string[] ErrorValidacionNomina = new string[] { "25", "Ocurrió un error al Validar los datos del Recibo de Nómina." };
        public static string[] ErrorValidacionEmpleado = new string[] { "26", "Ocurrió un error al Validar los datos del cliente." };
        public static string[] ErrorValidacionPercepcion = new string[] { "27", "Ocurrió un error al Validar los datos de la Percepción." };
        public static string[] ErrorValidacionDeduccion = new string[] { "28", "Ocurrió un error al Validar los datos de la Deducción." };
        public static string[] ErrorValidacionIncapacidad = new string[] { "29", "Ocurrió un error al Validar los datos de la Incapacidad." };
        public static string[] ErrorValidacionHorasExtra = new string[] { "30", "Ocurrió un error al Validar los datos de la Hora extra." };

        //Nueva Retención
        public static string[] ErrorValidacionDatosRetencion = new string[] { "31", "Ocurrió un error al Validar los datos del Comprobante." };
        /// <summary>
        /// Codes 31 to 42 belong to withholding documents: 31 to 34 cover the document, issuer,
        /// receiver and withheld tax, 35 the complements as a whole, and 36 to 42 one complement
        /// each.
        /// </summary>
        public static string[] ErrorValidacionEmisorRetencion = new string[] { "32", "Ocurrió un error al Validar los datos del Emisor." };
        public static string[] ErrorValidacionReceptorRetencion = new string[] { "33", "Ocurrió un error al Validar los datos del Receptor." };
        public static string[] ErrorValidacionimpuestoRetencion = new string[] { "34", "Ocurrió un error al Validar los datos de la retención." };
        public static string[] ErrorComplementoRetenciones = new string[] { "35", "Ocurrió un error al Validar los Complementos." };
        public static string[] ErrorComplementoEnajenaciondeAcciones = new string[] { "36", "Ocurrió un error al validar el Complemento de Enajenación de Acciones." };
        public static string[] ErrorComplementoDividendos = new string[] { "37", "Ocurrió un error al validar el Complemento de Dividendos." };
        public static string[] ErrorComplementoPagosAExtranjeros = new string[] { "38", "Ocurrió un error al validar el Complemento de Pagos A Extranjeros." };
        public static string[] ErrorComplementoPremios = new string[] { "39", "Ocurrió un error al validar el Complemento de Premios." };
        public static string[] ErrorComplementoFideicomisoNoEmpresarial = new string[] { "40", "Ocurrió un error al validar el Complemento de Fideicomiso no Empresarial." };
        public static string[] ErrorComplementoInteresesHipotecarios = new string[] { "41", "Ocurrió un error al validar el Complemento de Intereses Hipotecarios." };
        public static string[] ErrorComplementoSectorFinanciero = new string[] { "42", "Ocurrió un error al validar el Complemento de Sector Financiero." };

        /// <summary>
        /// 43 ends the unbroken run that starts at 11; it reports a failure processing the private
        /// key, which is distinct from 704, a wrong private key password.
        /// </summary>
        public static string[] KeyNoCreado = new string[] { "43", "Ocurrio un error al procesar la llave Privada." };

        /// <summary>
        /// 201 is a success result, not an error, so callers cannot read every entry here as a
        /// failure; 202 reports a UUID that was already cancelled.
        /// </summary>
        public static string[] UUIDCancelado = new string[] { "201", "UUID Cancelado exitosamente." };

        public static string[] UUIDPrevioCancelado = new string[] { "202", "UUID Previamente Cancelado." };
        /// <summary>
        /// 203 carries the text for an issuer RFC that differs from the requester's; no comparison
        /// happens here, since the field supplies only the code and text.
        /// </summary>
        public static string[] NoCorrespondeRFC = new string[] { "203", "No corresponde el RFC del Emisor y de quien solicita la cancelación." };
        public static string[] UUIDNoExiste = new string[] { "205", "UUID No existe." };

        /// <summary>
        /// Codes 300 to 308 cover credentials, XML form, seal and certificate checks and a previous
        /// stamp; 307, which reports a stamp already present, pairs with 603 (no stamp yet) and 707
        /// (a TimbreFiscalDigital node already present).
        /// </summary>
        public static string [] DatosAcceso = new string[] { "300", "Usuario y contraseña inválidos." };
        public static string[] XMLMalFormado = new string[] { "301", "XML mal formado." };
        public static string[] SelloInvalido = new string[] { "302", "Sello mal formado o inválido." };
        public static string[] SelloNoCorresponde = new string[] { "303", "Sello no corresponde a emisor." };
        public static string[] CertificadoRevocado = new string[] { "304", "Certificado Revocado o caduco." };
        public static string[] FechaVigencia = new string[] { "305", "La fecha de emisión no esta dentro de la vigencia del CSD del Emisor." };
        public static string[] CertificadoNoCSD = new string[] { "306", "El certificado no es de tipo CSD." };
        public static string[] CFDITimbrePrevio = new string[] { "307", "El CFDI contiene un timbre previo." };
        public static string[] CertificadoSAT = new string[] { "308", "Certificado no expedido por el SAT." };

        /// <summary>
        /// 401 to 403 cover the generation time window, the issuer's registration and the earliest
        /// accepted issue day, which is written into 403's text, so changing that rule means
        /// editing this string too.
        /// </summary>
        public static string[] FechaFueraRango = new string[] { "401", "Fecha y hora de generación fuera de rango." };
        public static string[] RFCNoEsta = new string[] { "402", "RFC del emisor no se encuentra en el régimen de contribuyentes." };
        public static string[] FechaEmision = new string[] { "403", "La fecha de emisión no es posterior al 01 de enero de 2012." };

        public static string[] Autenticacion = new string[] { "501", "Autenticación no válida." };
        public static string[] CFDISinTimbrePrevio = new string[] { "603", "El CFDI no contiene un timbre previo." };
        /// <summary>
        /// Codes 702 to 712 skip 709 and 710, and field names do not always match the text, since
        /// NoRegistroFecha reports an unregistered issuer RFC; look entries up by code value before
        /// reusing them.
        /// </summary>
        public static string[] NoRegistroFecha = new string[] { "702", "No ha registrado el RFC emisor bajo la cuenta de Finkok." };
        public static string[] Suspendida = new string[] { "703", "Cuenta suspendida."};
        public static string[] LlavePrivada = new string[] { "704", "Error con la contraseña de la llave Privada."};
        public static string[] XMLInvalido = new string[] { "705", "XML estructura inválida."};
        public static string[] SocioInvalido = new string[] { "706", "Socio Inválido."};
        public static string[] TimbreExistente = new string[] { "707", "XML ya contiene un nodo TimbreFiscalDigital."};
        public static string[] ConectarSAT =new string[] {"708", "No se pudo conectar al SAT."};
        public static string[] ErrorCertificado =new string[] { "711", "Error con el certificado al cancelar."};
        public static string[] CertificadoNoCoincide = new string[] { "712", "El numero de 'noCertificado' es diferente al del numero de certificado del atributo 'certificado'."};
        /// <summary>
        /// 5487 is the only four-digit code; code lengths in this region range from two to four
        /// characters.
        /// </summary>
        public static string[] MetodoPagoNOExiste = new string[] { "5487", "El metodo de pago no se encuentra en el catalogo de Hacienda." };

        /// <summary>
        /// 800 reports a token generation failure, and 50 reports a ticket that was already
        /// registered, meaning a repeated submission.
        /// </summary>
        public static string[] ErrorTokenTelmevik = new string[] { "800", "Ocurrio un error al generar el Token."};
        public static string[] TicketRegistrado = new string[] { "50", "El ticket ya fue registrado previamente."};

        /// <summary>
        /// 251/252 and 351/352 carry the same two texts under different codes, and 252, 350, 351
        /// and 352 start with spaces (two for 352) that are returned as written; compare entries by
        /// code, not by text.
        /// </summary>
        public static string[] ErrorAccesoDB = new string[] { "251", "Error de acceso a la base de datos de timbrado."};
        public static string[] ErrorProcesoTimbrado = new string[] { "252", " Error en el proceso de timbrado."};

        public static string[] CertificadoExpiro = new string[] { "350", " Certificado SAT expiró."};
        public static string[] ErrorAccesoDB2 = new string[] { "351", " Error de acceso a la base de datos de timbrado."};
        public static string[] ErrorProcesoTimbrado2 = new string[] { "352", "  Error en el proceso de timbrado."};

        /// <summary>
        /// 804 covers missing permission for an RFC, 506 a seal already stamped and 405 a reused
        /// folio; 405 lies outside the 401 to 403 run above.
        /// </summary>
        public static string[] AccesoDenegado = new string[] { "804", "El usuario no tiene permiso para timbrar con el RFC especificado."};
        public static string[] SelloYaTimbrado = new string[] { "506", "El sello del comprobante ya fue timbrado."};
        public static string[] FolioDuplicado = new string[] { "405", "Folio utilizado anteriormente."};

        

        #endregion

        #region AsuntosConfirmacion

        /// <summary>
        /// Subject lines for confirmation mails; they are plain strings, not HTML-encoded, and like
        /// the codes above they are static fields that are not readonly.
        /// </summary>
        public static string RecuperarPassword = "Portal Proveedores recuperar contraseña.";
        public static string ReenvioNomina = "Portal Nómina envio de nómina.";
        public static string ReenvioRecibo = "Portal Consulta envio de recibo.";
        public static string ReenvioBeltatec = "Factura Comercial Demo.";
        public static string PasswordActualizada = "Contraseña actualizada.";
        public static string PasswordEnviada = "Contraseña se ha enviado a su correo electronico";

        #endregion

        #region Mensajes_Verificacion

        /// <summary>
        /// Texts for an action started with nothing selected; NingunCorreoSeleccionado keeps its
        /// double space as written.
        /// </summary>
        public static string NingunCorreoSeleccionado = "Ningun  correo seleccionado.";
        public static string NingunElementoSeleccionado = "Ningun elemento seleccionado.";

        //Aceptar o Rechazar solicitud de cancelación
        public static string AsuntoAceptaSolicitud = "Solicitud Aprobada";
        /// <summary>
        /// Subjects for approved and rejected cancellation requests; no member here ties a subject
        /// to CuerpoAceptaSolicitud or CuerpoRechazaSolicitud, so the caller chooses the matching
        /// pair.
        /// </summary>
        public static string AsuntoRechazaSolicitud = "Solicitud No Aprobada";
        #endregion
    }
}
