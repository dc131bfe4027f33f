// Stand-in for the platform's chat server: one STOMP frame, as ChatHub.cs describes it.
using System.Collections.Generic;
using System.Text;

namespace PlatformServer.Chat
{
    /// <summary>
    /// A STOMP frame: command, headers (first one of a name wins) and body.
    /// </summary>
    public class StompFrame
    {
        public StompFrame(string command, string body, params string[] headers)
        {
            Command = command;
            Body = body;
            for (int i = 0; i + 1 < headers.Length; i += 2)
            {
                Headers.TryAdd(headers[i], headers[i + 1]);
            }
        }

        public string Command { get; }

        public string Body { get; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public string Header(string name)
        {
            return Headers.TryGetValue(name, out string value) ? value : null;
        }

        /// <summary>
        /// Removes each NUL-ended frame from the text received so far; heart-beat newlines are skipped.
        /// </summary>
        public static List<StompFrame> TakeFrames(StringBuilder pending)
        {
            var frames = new List<StompFrame>();
            string text = pending.ToString();
            int start = 0;
            int end;
            // Only LF ends lines here, so a CRLF frame, allowed by STOMP 1.2, keeps its CR in
            // command and headers; content-length is ignored, so a body stops at its first NUL.
            while ((end = text.IndexOf('\0', start)) >= 0)
            {
                string frame = text.Substring(start, end - start).TrimStart('\r', '\n');
                start = end + 1;
                int split = frame.IndexOf("\n\n");
                string[] lines = (split < 0 ? frame : frame.Substring(0, split)).Split('\n');
                var headers = new List<string>();
                for (int i = 1; i < lines.Length; i++)
                {
                    int colon = lines[i].IndexOf(':');
                    if (colon > 0)
                    {
                        headers.Add(lines[i].Substring(0, colon));
                        headers.Add(lines[i].Substring(colon + 1));
                    }
                }
                frames.Add(new StompFrame(lines[0], split < 0 ? "" : frame.Substring(split + 2), headers.ToArray()));
            }
            pending.Remove(0, start);
            return frames;
        }

        public override string ToString()
        {
            var text = new StringBuilder(Command).Append('\n');
            foreach (KeyValuePair<string, string> header in Headers)
            {
                // Values go out without the STOMP 1.2 header escapes.
                text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }
            return text.Append('\n').Append(Body).Append('\0').ToString();
        }
    }
}
