// Stand-in for Acr.UserDialogs (not served by any registry): alerts, confirms and action sheets become pending dialogs
// that the host (the text screen, tests) lists and answers; Loading keeps its title shown until disposed; toasts are
// kept until the host takes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IDisposable Loading(string text = null, Action onCancel = null, string cancelText = null, bool show = true);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new StandInUserDialogs();
    }

    // A dialog waiting for the user: Buttons in the order shown; Answer(button) closes it with that button.
    public class StandInDialog
    {
        readonly Action<string> _complete;

        internal StandInDialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> complete)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            _complete = complete;
        }

        public string Kind { get; }          // "alert", "confirm" or "actions"
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        internal StandInUserDialogs Owner { get; set; }

        public void Answer(string button)
        {
            if (Owner.Remove(this))
                _complete(button);
        }
    }

    public class StandInUserDialogs : IUserDialogs
    {
        readonly object _lock = new object();
        readonly List<StandInDialog> _dialogs = new List<StandInDialog>();
        readonly List<string> _loading = new List<string>();
        readonly List<string> _toasts = new List<string>();

        // Oldest first; the last one is on top.
        public IReadOnlyList<StandInDialog> Dialogs { get { lock (_lock) return _dialogs.ToList(); } }

        public IReadOnlyList<string> LoadingTitles { get { lock (_lock) return _loading.ToList(); } }

        // Toasts shown since the last call.
        public IReadOnlyList<string> TakeToasts()
        {
            lock (_lock)
            {
                var list = _toasts.ToList();
                _toasts.Clear();
                return list;
            }
        }

        StandInDialog Show(StandInDialog dialog)
        {
            dialog.Owner = this;
            lock (_lock)
                _dialogs.Add(dialog);
            return dialog;
        }

        internal bool Remove(StandInDialog dialog)
        {
            lock (_lock)
                return _dialogs.Remove(dialog);
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            var dialog = Show(new StandInDialog("alert", title, message, new[] { okText ?? "Ok" }, _ => { }));
            return new Disposer(() => Remove(dialog));
        }

        /// <summary>
        /// In this stub the cancelTokens of AlertAsync, ConfirmAsync and ActionSheetAsync are
        /// ignored; in the real package, cancelling one dismisses its dialog.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var done = new TaskCompletionSource<bool>();
            Show(new StandInDialog("alert", title, message, new[] { okText ?? "Ok" }, _ => done.TrySetResult(true)));
            return done.Task;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var done = new TaskCompletionSource<bool>();
            var ok = okText ?? "Ok";
            Show(new StandInDialog("confirm", title, message, new[] { ok, cancelText ?? "Cancel" }, b => done.TrySetResult(b == ok)));
            return done.Task;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var done = new TaskCompletionSource<string>();
            var shown = (buttons ?? new string[0]).Concat(new[] { destructive, cancel });
            Show(new StandInDialog("actions", title, null, shown, b => done.TrySetResult(b)));
            return done.Task;
        }

        /// <summary>
        /// onCancel and cancelText are ignored here, so there is no cancel button; the real package
        /// shows one that calls onCancel.
        /// </summary>
        public IDisposable Loading(string text = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            var title = text ?? "Loading";
            if (!show)
                return new Disposer(() => { });
            lock (_lock)
                _loading.Add(title);
            return new Disposer(() =>
            {
                lock (_lock)
                    _loading.Remove(title);
            });
        }

        /// <summary>
        /// dismissTimer is ignored and the toast stays until TakeToasts, unlike the real package,
        /// which hides it when the timer runs out.
        /// </summary>
        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            lock (_lock)
                _toasts.Add(title);
            return new Disposer(() => { });
        }

        class Disposer : IDisposable
        {
            Action _action;
            public Disposer(Action action) { _action = action; }
            public void Dispose()
            {
                Interlocked.Exchange(ref _action, null)?.Invoke();
            }
        }
    }
}
