// Stand-in for Acr.UserDialogs (not served by any registry): the dialogs that the app opens are
// kept in a list that the phone host shows and answers; a confirm waits for yes or no.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig UseYesNo()
        {
            OkText = "Yes";
            CancelText = "No";
            return this;
        }

        public ConfirmConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }
    }

    /// <summary>A dialog on the screen until it is answered; Cancel is null for an alert.</summary>
    public class Dialog
    {
        public string Title, Message, Ok, Cancel;
        public Action<bool> Answer;
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        IDisposable Confirm(ConfirmConfig config);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        readonly List<Dialog> open = new List<Dialog>();

        /// <summary>The loading text while loading shows, else null.</summary>
        public string Loading { get; private set; }

        public Dialog[] Open
        {
            get { lock (open) return open.ToArray(); }
        }

        /// <summary>Shows a dialog; answering it removes it and calls back with the choice.</summary>
        public Dialog Show(string title, string message, string ok, string cancel, Action<bool> answer)
        {
            var dialog = new Dialog { Title = title, Message = message, Ok = ok, Cancel = cancel };
            dialog.Answer = yes =>
            {
                lock (open)
                {
                    if (!open.Remove(dialog)) return;
                }
                answer?.Invoke(yes);
            };
            lock (open) open.Add(dialog);
            return dialog;
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" });
        }

        public IDisposable Alert(AlertConfig config)
        {
            Show(config.Title, config.Message, config.OkText, null, _ => config.OnAction?.Invoke());
            // Returns null in this stub; in Acr.UserDialogs the result is a handle whose Dispose
            // closes the dialog.
            return null;
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var done = new TaskCompletionSource<bool>();
            // The cancellation token is ignored here; in Acr.UserDialogs, cancelling it dismisses
            // the alert.
            Show(title, message, okText ?? "OK", null, _ => done.TrySetResult(true));
            return done.Task;
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            Show(config.Title, config.Message, config.OkText, config.CancelText, yes => config.OnAction?.Invoke(yes));
            // Returns null in this stub, unlike Acr.UserDialogs, which returns a disposable that
            // closes the dialog.
            return null;
        }

        public void ShowLoading(string title = null)
        {
            Loading = title ?? "Loading";
        }

        public void HideLoading()
        {
            Loading = null;
        }
    }
}
