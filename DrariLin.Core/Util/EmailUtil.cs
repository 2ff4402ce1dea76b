/*
 * Builds and sends mail through System.Net.Mail. Send writes a plain-text UTF-8 message from
 * explicit addresses, while SendEmail writes an HTML message whose sender comes from the Email app
 * setting. CreateMessage and ProcessTemplate read a template file, cut out its subject and body
 * blocks, and swap placeholder keys for values, leaving the addresses to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace DrariLin.Core.Util
{
    public class EmailUtil
    {

        /// <summary>
        /// Shorthand for the full overload with no CC or BCC recipients.
        /// </summary>
        public void Send(string from, string to, string subject, string body)
        {
            Send(from, to, subject, body, null, null);
        }


        public void Send(string from, string to, string subject, string body, string[] cc, string[] bcc)
        {
            // The MailMessage constructor parses from as one address and to as one or a
            // comma-separated list, and throws FormatException on malformed input.
            var message = new MailMessage(from, to, subject, body);
            message.BodyEncoding = new UTF8Encoding();

            // A null or empty array skips this step, and each entry must parse as a single
            // address.
            if (cc != null && cc.Length > 0)
            {
                foreach (string add in cc)
                {
                    message.CC.Add(new MailAddress(add));
                }
            }

            if (bcc != null && bcc.Length > 0)
            {
                foreach (string add in bcc)
                {
                    message.Bcc.Add(new MailAddress(add));
                }
            }
            // A parameterless SmtpClient takes its host, port and credentials from the
            // application's mail configuration.
            new SmtpClient().Send(message);
        }

        public static MailMessage CreateMessage(string templatePath, Dictionary<string, string> subjectParams, Dictionary<string, string> bodyParams)
        {
            MailMessage mailmessage = new MailMessage();

            string[] subjectbody = ProcessTemplate(templatePath, subjectParams, bodyParams);

            mailmessage.Subject = subjectbody[0];
            mailmessage.Body = subjectbody[1];
            mailmessage.IsBodyHtml = true;
            mailmessage.BodyEncoding = new UTF8Encoding();
            return mailmessage;
        }

        public static string[] ProcessTemplate(string templatePath, Dictionary<string, string> subjectParams, Dictionary<string, string> bodyParams)
        {
            string templateContent;
            using (StreamReader sr = new StreamReader(templatePath))
            {
                templateContent = sr.ReadToEnd();
            }

            // Singleline lets the dot cross line breaks, and the greedy group runs to the last
            // closing tag. The tags must sit on their own lines ended by \r\n; otherwise nothing
            // matches and Groups[1].Value is the empty string.
            Regex regSub = new Regex(@"\[subject\]\r\n(.*)\r\n\[\/subject\]",
                                     RegexOptions.Compiled | RegexOptions.Singleline);

            Regex regBody = new Regex(@"\[body\]\r\n(.*)\r\n\[/body\]",
                                      RegexOptions.Compiled | RegexOptions.Singleline);

            string subject = regSub.Match(templateContent).Groups[1].Value;
            string body = regBody.Match(templateContent).Groups[1].Value;

            // For example, a subject block of Hi {name} with subjectParams {"{name}": "Ann"}
            // becomes Hi Ann.
            subject = ReplacePlaceholdersWithValues(subjectParams, subject);
            body = ReplacePlaceholdersWithValues(bodyParams, body);

            return new string[] { subject, body };
        }

        private static string ReplacePlaceholdersWithValues(Dictionary<string, string> parameters, string textWithPlaceholders)
        {
            string tempstr = textWithPlaceholders;
            // Keys are replaced as literal text in dictionary enumeration order, so a value that
            // contains a later key is replaced too. A null dictionary throws.
            foreach (var item in parameters)
            {
                tempstr = tempstr.Replace(item.Key, item.Value);
            }
            return tempstr;
        }
        public static void SendEmail(string title, string displayName, string content, string[] to, string[] bcc, string[] cc)
        {
            using (var client = new SmtpClient())
            using (var mailMessage = new MailMessage())
            {
                mailMessage.IsBodyHtml = true;
                // The sender address is read from the Email entry in appSettings, and displayName
                // only sets the name shown.
                mailMessage.From = new MailAddress(System.Configuration.ConfigurationManager.AppSettings["Email"], displayName);

                // to, bcc and cc must be non-null arrays because Any throws ArgumentNullException
                // on null, while an empty array adds nothing.
                if (to.Any())
                {
                    foreach (var email in to)
                    {
                        mailMessage.To.Add(new MailAddress(email));
                    }
                }

                if (bcc.Any())
                {
                    foreach (var email in bcc)
                    {
                        mailMessage.Bcc.Add(new MailAddress(email));
                    }
                }

                if (cc.Any())
                {
                    foreach (var email in cc)
                    {
                        mailMessage.CC.Add(new MailAddress(email));
                    }
                }

                mailMessage.Subject = title;
                mailMessage.Body = content;
                client.Send(mailMessage);
            }
        }
    }
}
