// Stand-in for the NativeToolkit plugin's e-mail call: the message and the paths of its attachments are
// written as a text file into <persistentDataPath>/outbox/ and logged.
using System.IO;
using System.Text;
using UnityEngine;

public static class NativeToolkit
{
    /// <summary>Sends a message with up to four attached files; an empty file name means no attachment.</summary>
    public static void SendEmailWithSaveFiles(string to, string subject, string body, string file1, string file2, string file3, string file4)
    {
        string outbox = Path.Combine(Application.persistentDataPath, "outbox");
        Directory.CreateDirectory(outbox);
        string path = Path.Combine(outbox, "mail" + (Directory.GetFiles(outbox).Length + 1) + ".txt");

        StringBuilder message = new StringBuilder();
        message.Append("To: ").Append(to).Append('\n');
        message.Append("Subject: ").Append(subject).Append('\n');
        foreach (string file in new string[] { file1, file2, file3, file4 })
        {
            if (!string.IsNullOrEmpty(file))
            {
                message.Append("Attachment: ").Append(file).Append('\n');
            }
        }
        message.Append('\n').Append(body).Append('\n');
        File.WriteAllText(path, message.ToString());

        Debug.Log("E-mail to " + to + " written to " + path);
    }
}
