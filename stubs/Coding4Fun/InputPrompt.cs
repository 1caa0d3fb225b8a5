// Stand-in for Coding4Fun.Phone.Controls' InputPrompt: prints its message and completes with the
// text a test queued, else cancelled.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Coding4Fun.Phone.Controls
{
    public enum PopUpResult { Ok = 0, Cancelled = 1, NoResponse = 2, UserDismissed = 3 }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public T Result { get; set; }
        public Exception Error { get; set; }
    }

    public class InputPrompt
    {
        internal static readonly Queue<string> Answers = new Queue<string>();

        public string Title { get; set; }
        public string Message { get; set; }

        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        public void Show()
        {
            string text = null;
            lock (Answers)
                if (Answers.Count > 0) text = Answers.Dequeue();
            HostLog.Write("prompt: " + Message + " -> " + (text ?? "cancelled"));
            // Unlike Coding4Fun, no popup appears, and these args carry no PopUpResult property. A
            // cancel therefore shows only as a null Result.
            var args = new PopUpEventArgs<string, PopUpResult> { Result = text };
            Dispatcher.Current.Post(() => { if (Completed != null) Completed(this, args); });
        }
    }
}
