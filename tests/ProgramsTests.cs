/*
 * Starts the real programs through the Programs helper on free loopback ports. It then checks
 * their console output and ports: the lobby registers with the auth program and accepts TCP
 * connections, and a client reports a failed update while no update exists. After MakeUpdate, the
 * client passes the version check, updates its game data and quits on command.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The real programs as a user starts them (README, Start), on free loopback ports.
public class ProgramsTests
{
    [Fact]
    public void LobbyRegistersOnTheAuthStandInAndTakesConnections()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth);
            auth.WaitFor("Lobby authorised");

            int port = programs.Cfg("lobby.xml", "lobby_udp_info");
            Stopwatch watch = Stopwatch.StartNew();
            // The TCP connect is retried every 200 ms. The exception filter stops catching once
            // Programs.Timeout has passed, so the last SocketException escapes and fails the test.
            while (true)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect("127.0.0.1", port);
                        break;
                    }
                }
                catch (SocketException) when (watch.Elapsed < Programs.Timeout)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }

    [Fact]
    public void ClientChecksItsVersionAndUpdatesOnTheWayToGuestLogin()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth);

            // Before the update is made its xml is missing: the client says so and still quits.
            Programs.Run early = programs.StartPlayerAs("early", "client");
            early.WaitFor("Couldn't update game data");
            early.Quit();

            // The update is made only after the early run, which shows that it was missing until
            // now.
            programs.MakeUpdate();
            Programs.Run client = programs.StartPlayer("client");
            auth.WaitFor("Client auth: device \\w+, version [\\d.]+, version check only");
            client.WaitFor("Auth ~ Version ok");
            client.WaitFor("Base bundle: base-\\d+\\.zip");
            client.WaitFor("Game data is updated successfully");
            client.Send("screen");
            // This accepts either an open form or no open form, so it only checks that the client
            // answers the screen command.
            client.WaitFor("^(form |\\(no open form\\))");
            // The guest login that follows: SignInTests.
            client.Send("quit");
            // The client gets 30 seconds to exit, and a failure message carries its output.
            Assert.True(client.Process.WaitForExit(30000), "the client did not quit:\n" + client.Text);
        }
    }
}
