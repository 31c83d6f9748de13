// Stand-in for the MAPIWrapper mail library and the mail program behind it: SendMail writes the
// message's subject, body and attachment path to standard output.
using System;
using System.Collections.Generic;

namespace MAPIWrapper
{
    public class MailMessage
    {
        internal string m_Subject = "";
        internal string m_Body = "";
        internal readonly List<string> m_Attachments = new();

        public void Subject(string subject) => m_Subject = subject;
        public void Body(string body) => m_Body = body;
        public void AddAttachment(string filePath) => m_Attachments.Add(filePath);
    }

    public class MAPI
    {
        public void SendMail(MailMessage mail)
        {
            Console.WriteLine("Mail subject: " + mail.m_Subject);
            Console.WriteLine("Mail body: " + mail.m_Body);
            foreach (var path in mail.m_Attachments)
                Console.WriteLine("Mail attachment: " + path);
        }
    }
}
