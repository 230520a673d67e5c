// Logs in to the host named by LAPO_HOST and LAPO_PORT as the current user, checks permissions, draws
// ID numbers, and logs off again.
using De.Zenmenia.Socket;
using De.Zenmenia.Socket.Tools;

string sessionId = new LaPoSocketClient().getSessionID();
LoginInfo info = CredentialSingelton.GetInstance().LoginInfo;
Console.WriteLine("Session: " + sessionId);
Console.WriteLine("AS/400 user: " + info.UserName + ", Windows user: " + info.WindowsLoginName);
foreach (Firma firma in info.Firmen)
    Console.WriteLine("Company: " + firma + (firma.StandardFirma ? " (standard)" : ""));

CredentialSingelton credentials = CredentialSingelton.GetInstance();
Console.WriteLine("Permission SCANNER: " + credentials.CheckWarrant(sessionId, "SCANNER"));
Console.WriteLine("Permission KASSIER: " + credentials.CheckWarrant(sessionId, "KASSIER"));

AS400IDFactory ids = AS400IDFactory.GetInstance();
Console.WriteLine("IDs: " + string.Join(", ", ids.GetID(AS400IDFactoryKonstanten.KEY_TEST, 3)));
Console.WriteLine("Next ID: " + ids.GetID(AS400IDFactoryKonstanten.KEY_TEST));

new LaPoSocketClient().sendByeBye();
Console.WriteLine("Logged off.");
