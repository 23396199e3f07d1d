/*
 * Helper routines for the service. They convert text and documents to Base64 and AES, build unique
 * request names, save a request to disk, and mail a blacklist alert with the XML attached. The
 * three AES wrappers set up a provider with the configured key, ECB mode and PKCS7 padding. They
 * then pass it to AESCrypto, which streams the bytes through an encryptor or decryptor. The
 * wrappers turn every failure into a null result, while SaveRequest and Decode wrap errors in new
 * exceptions. Settings supply the key, the output folder, the mail template path and the recipient
 * list.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalnoBex.Properties;
using GalnoBex.WS;

namespace GalnoBex.Utilities
{
    public class Utilerias
    {
        #region Publicos
        /// <summary>
        /// Convierte un string de texto a base 64
        /// </summary>
        /// <param name="plainText">Texto a convertir</param>
        /// <returns>base64</returns>
        public string Base64Encode(string plainText)
        {
            // Text is taken as UTF-8, so a non-ASCII character becomes several bytes before
            // encoding; a null argument makes GetBytes throw.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Convierte de base64 a string
        /// </summary>
        /// <param name="base64EncodedData">Texto en base64</param>
        /// <returns>string</returns>
        public string Base64Decode(string base64EncodedData)
        {
            // Throws FormatException when the input is not valid Base64; the decoded bytes are
            // read back as UTF-8.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Generador del id del request
        /// </summary>
        /// <returns> Nombre del request </returns>
        public string GetNameRequest()
        {
            string nameRequest = string.Empty;
            try
            {
                // A Guid is joined to the sortable "s" timestamp, with dashes and colons turned
                // into underscores, giving a name shaped like <guid>_yyyy_MM_ddTHH_mm_ss that
                // contains no colons and can be used as a file name.
                nameRequest = Guid.NewGuid().ToString() + "_" + DateTime.Now.ToString("s").Replace("-", "_").Replace(":", "_");
            }
            catch (Exception e)
            {
                throw new Exception("Error al generar el nombre del Request");
            }
            return nameRequest;
        }

        /// <summary>
        /// Encripta un texto a AES
        /// </summary>
        /// <param name="plainText">texto plano</param>
        /// <returns>Encriptado AES</returns>
        public string AESEncrypt(string plainText)
        {
            try
            {
                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    // The configured key's UTF-8 bytes must be 16, 24 or 32 long; any other length
                    // makes this setter throw, and the catch turns that into null.
                    aes.Key = Encoding.UTF8.GetBytes(Settings.Default.key);
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;
                    // PKCS7 always adds padding, so 5 input bytes give one 16-byte block and 16
                    // input bytes give 32; one block comes out as 24 Base64 characters.
                    return Convert.ToBase64String(AESCrypto(CryptoOperation.ENCRYPT, aes, Encoding.UTF8.GetBytes(plainText)));
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Encripta un documento a AES
        /// </summary>
        /// <param name="doc">bytes del documento</param>
        /// <returns>Encriptado AES</returns>
        public string AESEncrypt(byte[] doc)
        {
            try
            {
                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    aes.Key = Encoding.UTF8.GetBytes(Settings.Default.key);
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;
                    // Works like the text overload, except the document bytes are encrypted as
                    // given, with no UTF-8 step.
                    return Convert.ToBase64String(AESCrypto(CryptoOperation.ENCRYPT, aes, doc));
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Desencripta un string a base64 con encriptación AES
        /// </summary>
        /// <param name="base64Encode">base64 AES</param>
        /// <returns>texto plano</returns>
        public string AESDecrypt(string base64Encode)
        {
            try
            {
                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    aes.Key = Encoding.UTF8.GetBytes(Settings.Default.key);
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;
                    // The input must be Base64 of data encrypted with the same key; Base64 or
                    // padding errors thrown here end as a null result.
                    byte[] dataDecrypt = AESCrypto(CryptoOperation.DECRYPT, aes,
                                                                Convert.FromBase64String(base64Encode));
                    return Encoding.UTF8.GetString(dataDecrypt);
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Proceso Encriptacion, Desencriptacion de informacion con AES
        /// </summary>
        /// <param name="cryptoOperation">ENCRYPT or DECRYPT</param>
        /// <param name="aes">Instancia de AESCryptoServiceProvider</param>
        /// <param name="message">Mensaje para procesar</param>
        /// <returns>Mensaje procesado</returns>
        public byte[] AESCrypto(CryptoOperation cryptoOperation, AesCryptoServiceProvider aes, byte[] message)
        {
            using (MemoryStream mStream = new MemoryStream())
            {
                CryptoStream cryptoStream = null;

                // Any value other than the two enum members returns null without writing to the
                // stream.
                if (cryptoOperation == CryptoOperation.ENCRYPT)
                    cryptoStream = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
                else if (cryptoOperation == CryptoOperation.DECRYPT)
                    cryptoStream = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
                else
                    return null;

                cryptoStream.Write(message, 0, message.Length);
                // FlushFinalBlock writes the last padded block when encrypting, or strips the
                // padding when decrypting; without it the final block would be missing from
                // mStream.
                cryptoStream.FlushFinalBlock();
                return mStream.ToArray();
            }
        }
        #endregion

        #region Internos

        internal String Decode(String texto)
        {
            String Salida = String.Empty;
            try
            {
                // AESDecrypt already turns its failures into null, so undecodable text reaches the
                // caller as null rather than through this catch.
                Salida = AESDecrypt(texto);
            }
            catch (Exception ex)
            {
                throw new Exception("Proceso.Decode Error : " + ex.Message + " StackTrace: " + ex.StackTrace);
            }
            return Salida;
        }

        internal void SaveRequest(String name, String request)
        {
            try
            {
                // Writes <name>.txt into the configured rutaZip folder and replaces any file of
                // the same name; errors are rethrown with the original message and stack trace.
                System.IO.File.WriteAllText(Path.Combine(Properties.Settings.Default.rutaZip, name + ".txt"), request);
            }
            catch (Exception ex)
            {
                throw new Exception("Proceso.SaveRequest Error al guardar el documento : " + ex.Message + " StackTrace: " + ex.StackTrace);
            }
        }


        internal void enviaCorreo(respuestaValidacion res, string xml)
        {
            Correo correo = new Correo();
            string msj = "";
            try
            {
                // The template is read first, then the placeholders RFC_, RFCR_, UUID_ and Total_
                // are replaced with the response's issuer, receiver, UUID and total.
                msj = File.ReadAllText(Properties.Settings.Default.MensajeListasNegras);
                // The Emails setting holds the recipients separated by semicolons.
                correo.AddTo(Properties.Settings.Default.Emails.Split(';').ToList());
                // The XML is attached as UTF-8 bytes, in a file named after the UUID.
                correo.AddDocument(UTF8Encoding.UTF8.GetBytes(xml), res.UUID + ".xml");
                msj = msj.Replace("RFC_", res.RFCEmisor);
                msj = msj.Replace("RFCR_", res.RFCReceptor);
                msj = msj.Replace("UUID_", res.UUID);
                msj = msj.Replace("Total_", res.Total.ToString());
                // The month and year come from the current date, using the current culture's month
                // names.
                correo.AddSubject("Reporte de proveedores del mes de " + DateTime.Now.ToString("MMMM yyyy"));
                correo.AddBody(msj);
                correo.SendMail();
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion
        #region Enums
        /// <summary>
        /// Chooses the direction used by AESCrypto.
        /// </summary>
        public enum CryptoOperation : int
        {
            ENCRYPT = 0,
            DECRYPT = 1
        }
        #endregion
    }
}
