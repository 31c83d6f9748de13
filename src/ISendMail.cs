/// <summary>
/// Hands one message with one attached file to the platform's mail program.
/// </summary>
public interface ISendMail
{
    void Send(string subject, string body, string attachmentFilePath);
}
