// Stand-ins for the outside servers (filled in below).
public static class ServersProgram
{
    public static int Main(string[] args) { return 0; }
}
