/*
 * Builds one mail from a subject, body and one attached file path, then sends it through
 * MAPIWrapper.
 */
using UnityEngine;
using MAPIWrapper;

public class WindowsSendMail : ISendMail
{
    public void Send(string subject, string body, string attachmentFilePath)
    {
        var mapi = new MAPI();
        var mail = new MailMessage();

        mail.Subject(subject);
        mail.Body(body);
        mail.AddAttachment(attachmentFilePath);

        // Sent only after all three parts are set.
        mapi.SendMail(mail);
    }
}
