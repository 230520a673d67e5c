// Logs in to the host named by LAPO_HOST and LAPO_PORT as the current user and logs off again.
using De.Zenmenia.Socket;
using De.Zenmenia.Socket.Tools;

string sessionId = new LaPoSocketClient().getSessionID();
LoginInfo info = CredentialSingelton.GetInstance().LoginInfo;
Console.WriteLine("Session: " + sessionId);
Console.WriteLine("AS/400 user: " + info.UserName + ", Windows user: " + info.WindowsLoginName);
foreach (Firma firma in info.Firmen)
    Console.WriteLine("Company: " + firma + (firma.StandardFirma ? " (standard)" : ""));

new LaPoSocketClient().sendByeBye();
Console.WriteLine("Logged off.");
