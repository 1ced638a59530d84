using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

// The bot runner as its users start it: `Player bot -resultfile F -onlylobby -saveinterval N`
// against the auth stand-in and the lobby, on free loopback ports.
public class BotTests
{
    [Fact]
    public void LobbyOnlyBotSignsInRenamesItselfPicksAClassAndWritesItsFrames()
    {
        using (Programs programs = new Programs())
        {
            Programs.Run lobby = programs.StartAuthAndLobby(out Programs.Run auth);

            string result = Path.Combine(programs.Root, "bot.xml");
            Programs.Run bot = programs.StartPlayer("bot", "-resultfile", result, "-onlylobby", "-saveinterval", "6");
            string loginId = Regex.Match(bot.WaitFor("Auth ~ Login id = \\d+"), "Login id = (\\d+)").Groups[1].Value;
            bot.WaitFor("RenamePersonAnswer: 0");
            // The lobby info asked again 5 s later holds the new name and a class other than the
            // first (Machinegunner = 1).
            bot.WaitFor("LobbyInfo: Bot#" + loginId + ", [2-6]$");

            // Frames are sampled every 10 s; with -saveinterval 6 the first save is at about 12 s.
            XElement frame = null;
            Stopwatch watch = Stopwatch.StartNew();
            while (frame == null && watch.Elapsed < Programs.Timeout)
            {
                Thread.Sleep(500);
                try
                {
                    frame = File.Exists(result) ? XDocument.Load(result).Root.Elements("frame").FirstOrDefault() : null;
                }
                catch (System.Xml.XmlException)
                {
                }
            }
            Assert.True(frame != null, "no frame in " + result + ":\n" + bot.Text);
            Assert.True((int)frame.Attribute("FPS") > 0);
            Assert.True((int)frame.Attribute("authRespTime") > 0);
            Assert.True((int)frame.Attribute("lobbyConnectTime") > 0);
            Assert.True((int)frame.Attribute("liRespTime") > 0);
            Assert.True((long)frame.Attribute("msgSent") > 0 && (long)frame.Attribute("msgRecived") > 0);
        }
    }
}
