/*
 * Every Send overload ends in Write, which builds one line from the local time, the owner's name,
 * the level and the text. The tags and extras dictionaries are shared state guarded by sync.
 * Adding to them and writing a line take the same lock, so concurrent lines do not interleave and
 * the dictionaries are never changed while they are being enumerated. Init reads the sos settings
 * and adds the version tag, so lines written before Init carry no version tag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The logger of the client, the servers and the bots. Every line goes to the process's error
/// stream, and to the SOS viewer (Sos) once Init has read the sos settings of the config. Tags and
/// extras, as error reports carry them, are appended to error, fatal and exception lines.
/// </summary>
internal class CommonLogger : ILogger
{
    private readonly object sync = new object();
    private readonly AppConfig config;
    private readonly string source;
    private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
    private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

    public CommonLogger(AppConfig config, GameObject owner)
    {
        this.config = config;
        // The owner's name is taken once, at construction, so renaming the GameObject later does
        // not change it. A null owner leaves out the bracketed part.
        this.source = owner != null ? owner.name : string.Empty;
    }

    public override void Init()
    {
        if (config == null)
        {
            // With no config, Sos is never configured and no version tag is added.
            return;
        }
        Sos.Configure(config.SosEnabled, config.SosIp, config.SosPort);
        if (!string.IsNullOrEmpty(config.Version))
        {
            AddTag("version", config.Version);
        }
    }

    public override void Send(string message)
    {
        Send(message, ErrorLevel.debug);
    }

    public override void Send(string message, ErrorLevel level)
    {
        Write(level, message);
    }

    public override void Send(string title, string message, ErrorLevel level)
    {
        // The title and the message end up on separate lines of the same entry.
        Write(level, title + Environment.NewLine + message);
    }

    public override void AddExtra(string title, string value)
    {
        lock (sync)
        {
            // Setting the same title again replaces the earlier value rather than adding a second
            // one.
            extras[title] = value;
        }
    }

    public override void AddTag(string title, string value)
    {
        lock (sync)
        {
            tags[title] = value;
        }
    }

    private void Write(ErrorLevel level, string message)
    {
        StringBuilder sb = new StringBuilder();
        // Local time, to the millisecond.
        sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        if (!string.IsNullOrEmpty(source))
        {
            sb.Append(" [").Append(source).Append(']');
        }
        sb.Append(' ').Append(level.ToString()).Append(": ").Append(message);

        lock (sync)
        {
            // Debug, warning and other lower-level lines leave the tags and extras out. An error
            // line ends like "... error: text {tags: k=v} {extra: a=b}".
            if (level == ErrorLevel.error || level == ErrorLevel.fatal || level == ErrorLevel.exception)
            {
                AppendPairs(sb, "tags", tags);
                AppendPairs(sb, "extra", extras);
            }
            string line = sb.ToString();
            Console.Error.WriteLine(line);
            // Sos gets only the level and the raw message, without the time, the owner name or the
            // tags.
            Sos.Send(level.ToString(), message);
        }
    }

    private static void AppendPairs(StringBuilder sb, string name, Dictionary<string, string> pairs)
    {
        // An empty dictionary adds nothing, not even its braces.
        if (pairs.Count == 0)
        {
            return;
        }
        sb.Append(" {").Append(name).Append(':');
        foreach (KeyValuePair<string, string> pair in pairs)
        {
            sb.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
        }
        sb.Append('}');
    }
}
