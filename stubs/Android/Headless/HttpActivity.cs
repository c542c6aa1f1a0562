// Part of the Android platform stand-in (not served by any registry): counts HttpClient requests in flight, through
// the "HttpHandlerDiagnosticListener" events every HttpClient/WebClient request raises, so the text screen can wait
// for the app's network calls before it prints.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Headless
{
    public static class HttpActivity
    {
        static int _inFlight;
        static IDisposable _subscription;

        public static int InFlight => Volatile.Read(ref _inFlight);

        public static void Start()
        {
            if (_subscription != null)
                return;
            _subscription = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(OnEvent), name => true);
            }));
        }

        static void OnEvent(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref _inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref _inFlight);
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> _onNext;
            public Observer(Action<T> onNext) { _onNext = onNext; }
            public void OnNext(T value) => _onNext(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
