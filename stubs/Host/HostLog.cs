// Part of the phone stand-in's host: where the phone's stand-ins print what the user would see
// (pages, messages, tasks, tiles).
using System.IO;
using System.Text;

internal static class HostLog
{
    private static readonly StringBuilder output = new StringBuilder();

    internal static TextWriter Writer;

    internal static string Output { get { lock (output) return output.ToString(); } }

    internal static void Clear() { lock (output) output.Clear(); }

    internal static void Write(string line)
    {
        lock (output)
        {
            output.AppendLine(line);
            if (Writer != null)
            {
                Writer.WriteLine(line);
                Writer.Flush();
            }
        }
    }
}
