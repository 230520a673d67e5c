// Logs in to the host named by LAPO_HOST and LAPO_PORT as the current user, checks permissions, draws
// ID numbers, runs a batch program with a record layout, and logs off again.
using De.Zenmenia.Socket;
using De.Zenmenia.Socket.Tools;

string sessionId = new LaPoSocketClient().getSessionID();
CredentialSingelton credentials = CredentialSingelton.GetInstance();
LoginInfo info = credentials.LoginInfo;
Console.WriteLine("Session: " + sessionId);
Console.WriteLine("AS/400 user: " + info.UserName + ", Windows user: " + info.WindowsLoginName);
foreach (Firma firma in info.Firmen)
    Console.WriteLine("Company: " + firma + (firma.StandardFirma ? " (standard)" : ""));

Console.WriteLine("Permission SCANNER: " + credentials.CheckWarrant(sessionId, "SCANNER"));
Console.WriteLine("Permission KASSIER: " + credentials.CheckWarrant(sessionId, "KASSIER"));

AS400IDFactory ids = AS400IDFactory.GetInstance();
Console.WriteLine("IDs: " + string.Join(", ", ids.GetID(AS400IDFactoryKonstanten.KEY_TEST, 3)));
Console.WriteLine("Next ID: " + ids.GetID(AS400IDFactoryKonstanten.KEY_TEST));

using (LaPoConnector auftrag = new("T500", sessionId))
{
    auftrag.Clear("A1");
    auftrag.SetString("POTEXT", "Schrauben M8");
    auftrag.SetDecimal("POBETR", -12.35m);
    auftrag.SetDate("PODATU", new DateTime(2026, 12, 13));
    auftrag.WriteSatz();
    auftrag.ReadLine();
    Console.WriteLine("Read back: " + auftrag.GetString("POTEXT") + ", " + auftrag.GetDecimal("POBETR") + ", "
        + auftrag.GetDate("PODATU").ToString("dd.MM.yyyy") + ", " + auftrag.GetString("POZEIT"));
}

new LaPoSocketClient().sendByeBye();
Console.WriteLine("Logged off.");
