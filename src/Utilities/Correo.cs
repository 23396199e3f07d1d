/*
 * Builds one HTML email and sends it over SMTP. The constructor fixes the sender from
 * Constants.Email with the display name TimbradoWS. Callers then add recipients, copies, blind
 * copies, a subject, a body and in-memory attachments in any order, all collected on the single
 * MailMessage field. Finally they call SendMail, which reads host, port and credentials from
 * Constants. The single-address add methods trim the address and skip null or empty ones. Every
 * Add method replaces any failure with a new Exception built from Mensajes.ErrorInesperado, which
 * drops the original error.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace GalnoBex.Utilities
{
    public class Correo
    {
        /// <summary>
        /// This message is shared by every Add method and by SendMail. Nothing clears it, so
        /// calling SendMail twice sends the same accumulated message again.
        /// </summary>
        private MailMessage message;

        public Correo()
        {
            message = new MailMessage();
            message.From = new MailAddress(Constants.Email, "TimbradoWS", Encoding.UTF8);
            message.IsBodyHtml = true;            
        }

        public void AddTo(List<string> Mails)
        {
            try
            {
                // A malformed or null entry stops the loop partway, and the addresses before it
                // stay added to To.
                foreach (string mail in Mails)
                {
                    message.To.Add(new MailAddress(mail.Trim()));
                }
            }
            catch (Exception)
            {
                // Unlike the single-address overloads, this overload uses only element 1 of
                // ErrorInesperado.
                throw new Exception(Mensajes.ErrorInesperado[1]);
            }
        }

        public void AddTo(string Mail)
        {
            try
            {
                if (!string.IsNullOrEmpty(Mail)) { message.To.Add(new MailAddress(Mail.Trim())); }
            }
            catch (Exception)
            {
                throw new Exception(Mensajes.ErrorInesperado[0] + Mensajes.ErrorInesperado[1]);
            }
        }

        public void AddCC(string Mail)
        {
            try
            {
                if (!string.IsNullOrEmpty(Mail)) { message.CC.Add(new MailAddress(Mail.Trim())); }
            }
            catch (Exception)
            {
                throw new Exception(Mensajes.ErrorInesperado[0] + Mensajes.ErrorInesperado[1]);
            }
        }

        public void AddCC(string[] Mails)
        {
            try
            {
                // These addresses are not trimmed, and null or empty entries are not skipped, so
                // such an entry throws and ends the loop.
                foreach (string mail in Mails) { message.CC.Add(new MailAddress(mail)); }
            }
            catch (Exception)
            {
                throw new Exception(Mensajes.ErrorInesperado[0] + Mensajes.ErrorInesperado[1]);
            }
        }

        public void AddCCO(string Mail)
        {
            try
            {
                if (!string.IsNullOrEmpty(Mail)) { message.Bcc.Add(new MailAddress(Mail.Trim())); }
            }
            catch (Exception)
            {
                throw new Exception(Mensajes.ErrorInesperado[0] + Mensajes.ErrorInesperado[1]);
            }
        }

        public void AddSubject(string Subject)
        {
            try
            {
                message.Subject = Subject;
            }
            catch (Exception)
            {
                throw new Exception(Mensajes.ErrorInesperado[0] + Mensajes.ErrorInesperado[1]);
            }
        }

        public void AddBody(string Body)
        {
            try
            {
                message.Body = Body;
            }
            catch (Exception)
            {
                throw new Exception(Mensajes.ErrorInesperado[0] + Mensajes.ErrorInesperado[1]);
            }
        }

        public void AddDocument(byte[] file, string Name)
        {
            try
            {
                // If file is null, the MemoryStream constructor throws and the error is replaced
                // below. Otherwise Name becomes the attachment's name.
                Attachment data = new Attachment(new MemoryStream(file), Name);
                message.Attachments.Add(data);
            }
            catch (Exception)
            {
                Console.WriteLine("Error al cargar el documento");
                throw new Exception(Mensajes.ErrorInesperado[0] + Mensajes.ErrorInesperado[1]);
            }
        }

        public void SendMail()
        {
            using (SmtpClient Mail = new SmtpClient())
            {
                NetworkCredential NetworkCred = new NetworkCredential
                {
                    UserName = Constants.EmailUser,
                    Password = Constants.EmailPassword
                };

                // This sets a process-wide static value, so it also applies to other connections
                // in the process that rely on ServicePointManager, not just to this client.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                Mail.Credentials = NetworkCred;
                Mail.Host = Constants.SMTPName;
                Mail.Port = Constants.SMTPPort;
                // With EnableSsl, SmtpClient upgrades the connection with STARTTLS. Send blocks
                // until the server answers, and its exceptions reach the caller unwrapped because
                // this method has no catch.
                Mail.EnableSsl = true;
                Mail.Send(message);
            }
        }
    }
}
