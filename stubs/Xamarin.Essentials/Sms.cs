// Stand-in for Xamarin.Essentials' Sms: composing a text message, which on this phone puts it in
// sms-outbox.txt in the phone's data folder (one line a message: recipients, a tab, the body)
// and notes it in the phone's log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
            : this(body, new[] { recipient })
        {
        }

        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = recipients?.Where(r => !string.IsNullOrWhiteSpace(r)).Select(r => r.Trim()).ToList() ?? new List<string>();
        }

        public string Body { get; set; }

        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        static readonly object outboxLock = new object();

        public static Task ComposeAsync(SmsMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            var recipients = string.Join(";", message.Recipients ?? new List<string>());
            var body = (message.Body ?? "").Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            lock (outboxLock)
                File.AppendAllText(Path.Combine(Android.Phone.DataDir, "sms-outbox.txt"), recipients + "\t" + body + "\n");
            Android.Phone.Log("sms", recipients + ": " + body);
            return Task.CompletedTask;
        }
    }
}
