// Stand-in for the game's rating server: answers the client's rating.php POSTs (RatingDataReceiver, GuildRatingDataReceiver) from the ratings the lobby reported.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace AuthServer
{
    internal partial class Server
    {
        private const int RatingListSize = 100;

        private void StartRatingHttp(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            ILogger.Instance.Send("Listening for rating.php on http://127.0.0.1:" + port + "/rating.php");
            var thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        AnswerRating(context);
                    }
                    catch (Exception ex)
                    {
                        ILogger.Instance.Send("rating.php: " + ex.Message, ErrorLevel.warning);
                        context.Response.StatusCode = 500;
                    }
                    finally
                    {
                        context.Response.Close();
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void AnswerRating(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != "/rating.php")
            {
                context.Response.StatusCode = 404;
                return;
            }
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.ASCII))
                body = reader.ReadToEnd();
            Dictionary<string, string> form = ParseForm(body);
            string action = Get(form, "action");
            string json;
            lock (Sync)
            {
                if (action == "GetRating")
                    json = PersonRatingJson(GetInt(form, "loginId"), GetInt(form, "ratingId"), GetInt(form, "fieldId"), Get(form, "name"));
                else if (action == "GetGuildRating")
                    json = GuildRatingJson(GetInt(form, "guildId"), GetInt(form, "ratingId"), GetInt(form, "fieldId"), Get(form, "guildName"), GetInt(form, "guildRank"));
                else
                {
                    context.Response.StatusCode = 400;
                    json = "{}";
                }
            }
            ILogger.Instance.Send("rating.php " + body, ErrorLevel.debug);
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// ratingId is RatingPeriodType (0 today, 1 week, 2 the current tournament).
        /// </summary>
        private string Period(int ratingId)
        {
            switch (ratingId)
            {
                case 0: return Store.DayPeriod(DateTime.Now);
                case 1: return Store.WeekPeriod(DateTime.Now);
                case 2: return Store.TournamentPeriod(store.Data.TournamentId);
                default: return Store.AllTime;
            }
        }

        /// <summary>
        /// fieldId is RatingMeasureType (0 score, 1 efficiency, 2 kills, 3 deaths, 5 week score).
        /// </summary>
        private static Func<PersonEntry, int> PersonMeasure(int fieldId)
        {
            switch (fieldId)
            {
                case 1: return p => p.Efficiency;
                case 2: return p => p.Kills;
                case 3: return p => p.Deaths;
                default: return p => p.Score;
            }
        }

        /// <summary>
        /// "rating": the best persons of the period; "playerList": the asking login's six persons
        /// with their places (0 when unrated).
        /// </summary>
        private string PersonRatingJson(int loginId, int ratingId, int fieldId, string name)
        {
            string period = fieldId == 5 ? Store.WeekPeriod(DateTime.Now) : Period(ratingId);
            Func<PersonEntry, int> measure = PersonMeasure(fieldId);
            List<PersonEntry> all = store.PersonRanking(period, 0, measure);
            var json = new StringBuilder("{\"rating\":[");
            json.Append(string.Join(",", all.Take(RatingListSize).Select(p =>
                "{\"name\":" + Quote(p.Name) + ",\"score\":" + measure(p) + ",\"rank\":" + p.Rank + "}")));
            json.Append("],\"playerList\":[");
            var own = new List<string>();
            for (int personType = 1; personType <= 6; personType++)
            {
                List<PersonEntry> ranking = store.PersonRanking(period, personType, measure);
                int index = ranking.FindIndex(p => p.LoginId == loginId);
                PersonEntry entry = index >= 0 ? ranking[index] : null;
                own.Add("{\"name\":" + Quote(entry != null ? entry.Name : name) + ",\"score\":" + (entry != null ? measure(entry) : 0) +
                        ",\"position\":" + (index + 1) + ",\"personType\":" + personType + ",\"rank\":" + (entry != null ? entry.Rank : -1) + "}");
            }
            json.Append(string.Join(",", own));
            json.Append("]}");
            return json.ToString();
        }

        /// <summary>
        /// "rating": the best guilds of the period; "selfRating": the asking guild with its place.
        /// </summary>
        private string GuildRatingJson(int guildId, int ratingId, int fieldId, string guildName, int guildRank)
        {
            string period = fieldId == 5 ? Store.WeekPeriod(DateTime.Now) : Period(ratingId);
            Func<GuildEntry, int> measure;
            switch (fieldId)
            {
                case 1: measure = g => g.Efficiency; break;
                case 2: measure = g => g.Kills; break;
                case 3: measure = g => g.Deaths; break;
                case 4: measure = g => g.GwEfficiency; break;
                default: measure = g => g.Score; break;
            }
            List<GuildEntry> ranking = store.GuildRanking(period, measure);
            var json = new StringBuilder("{\"rating\":[");
            json.Append(string.Join(",", ranking.Take(RatingListSize).Select(g => GuildJson(g, null))));
            json.Append("]");
            int index = ranking.FindIndex(g => g.GuildId == guildId);
            if (guildId > 0)
            {
                GuildEntry self = index >= 0 ? ranking[index] : new GuildEntry { GuildId = guildId, Name = guildName ?? string.Empty, Rank = guildRank };
                json.Append(",\"selfRating\":" + GuildJson(self, index + 1));
            }
            json.Append("}");
            return json.ToString();
        }

        private static string GuildJson(GuildEntry g, int? position)
        {
            return "{\"name\":" + Quote(g.Name) + ",\"rank\":" + g.Rank + ",\"kill\":" + g.Kills + ",\"death\":" + g.Deaths +
                   ",\"efficiency\":" + g.Efficiency + ",\"score\":" + g.Score + ",\"wins\":" + g.Wins + ",\"looses\":" + g.Looses +
                   ",\"draw\":" + g.Draw + ",\"gw_efficiency\":" + g.GwEfficiency + (position.HasValue ? ",\"position\":" + position.Value : "") + "}";
        }

        private static string Quote(string text)
        {
            var sb = new StringBuilder("\"");
            foreach (char ch in text ?? string.Empty)
            {
                if (ch == '"' || ch == '\\')
                    sb.Append('\\').Append(ch);
                else if (ch < ' ')
                    sb.Append("\\u").Append(((int)ch).ToString("x4", CultureInfo.InvariantCulture));
                else
                    sb.Append(ch);
            }
            return sb.Append('"').ToString();
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        private static string Get(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : string.Empty;
        }

        private static int GetInt(Dictionary<string, string> form, string key)
        {
            int value;
            return int.TryParse(Get(form, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
