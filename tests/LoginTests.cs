using De.Zenmenia.Socket;

public class LoginTests
{
    [Fact]
    public void Smoke()
    {
        Assert.True(StandIn.Port > 0);
        string id = new LaPoSocketClient().getSessionID();
        Assert.StartsWith("S", id);
    }
}
