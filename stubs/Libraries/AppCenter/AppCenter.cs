// Stand-in for Microsoft.AppCenter.Analytics and .Crashes (not served by any registry): the
// telemetry that the app sends is kept in memory instead of being uploaded.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, string>>> Events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events) Events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public static class Crashes
    {
        public static readonly List<Exception> Errors = new List<Exception>();

        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        /// <summary>The app often passes an exception's InnerException, which may be null.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (Errors) Errors.Add(exception);
        }
    }
}
