/*
 * Holds static settings shared across the process: a recipient address list, the sender address,
 * and the SMTP user, password, host and port that Correo reads when it builds and sends mail.
 */
using System.Collections.Generic;

namespace GalnoBex.Utilities
{
    public class Constants
    {
        public static List<string> listacorreos = new List<string>() { "usuario1@cliente.example", "usuario2@cliente.example",
                "usuario3@cliente.example","usuario4@cliente.example",
                "usuario5@cliente.example",
                "usuario6@cliente.example",
                "usuario7@cliente.example",
                "soporte@facturacion.example"
        };

        //datos de correo
        public static string Email = "emisioncfdi@facturacion.example";
        public static string EmailUser = "YOUR_SMTP_USER";
        public static string EmailPassword = "YOUR_SMTP_PASSWORD";
        /// <summary>
        /// The host and port are read from application settings once, when the class is first used,
        /// so later changes to those settings are not picked up.
        /// </summary>
        public static string SMTPName = Properties.Settings.Default.smtpServidor;
        public static int SMTPPort = Properties.Settings.Default.smtpPuerto;


        public const string Namespace = "https://timbrador.facturacion.example";
        public const string Name = "TimbradoWS";
        public const string App = "TimbradoWS";
    }
}
