using System;

/// <summary>
/// The program's command line. GetSteamLobbyInvite gives the Steam lobby id that follows
/// "+connect_lobby" (how Steam starts the game to join a friend's lobby), 0 when there is none.
/// </summary>
public static class CommandLine
{
    public static ulong GetSteamLobbyInvite()
    {
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "+connect_lobby" && ulong.TryParse(args[i + 1], out ulong id))
            {
                return id;
            }
        }
        return 0;
    }
}
