// The chat server's answer.
public class responseObject
{
    public string response;
}
