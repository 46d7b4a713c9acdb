// The start: does Unity's part for the game's scripts (filled in below).
public static class HostProgram
{
    public static int Main(string[] args) { return 0; }
}
