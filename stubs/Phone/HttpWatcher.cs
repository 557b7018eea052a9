// Part of the phone stand-in: counts the HTTP requests in flight, so a command returns when the
// app has had its answers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SelriVio.Phone
{
    /// <summary>
    /// Counts HttpClient requests in flight: Start subscribes once to the HTTP handler's diagnostic
    /// events, adding one per request start and subtracting one per stop.
    /// </summary>
    public static class HttpWatcher
    {
        static int inFlight;
        static bool started;

        public static int InFlight => inFlight;

        public static void Start()
        {
            if (started)
                return;
            started = true;
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                            Interlocked.Increment(ref inFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                            Interlocked.Decrement(ref inFlight);
                    }), (name, a, b) => true);
            }));
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;

            public Observer(Action<T> next)
            {
                this.next = next;
            }

            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
