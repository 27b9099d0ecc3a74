// Test helper: starts the backend replacement on a free loopback port, points the app at it (IXVORIX_SERVER), starts the
// app as the start program does (MainActivity.Launch) with its own properties file, and drives it with the text phone.
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using IXVORIX.Backend;
using IXVORIX.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.TextPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVORIX.Tests
{
    /// <summary>
    /// One app and one backend per session. The server is stopped and the properties folder deleted
    /// on Dispose, so a session must always be disposed.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public BackendServer Server { get; }
        public TextPhone Phone { get; private set; }
        /// <summary>
        /// What the phone printed last: the start-up output after Launch, then each command's
        /// output.
        /// </summary>
        public string Screen { get; private set; }
        readonly string folder;

        // the runner blocks pool threads; the app's click guards reset from a pool task a second later
        static AppSession()
        {
            // Threads above the pool minimum are added slowly. With runner-blocked threads, the
            // click-guard reset could wait longer than the tests' 1.5 s pauses.
            ThreadPool.SetMinThreads(16, 16);
        }

        /// <summary>Starts the server (setup may change its state first) and the app; the start-up daily popup is answered.</summary>
        public AppSession(Action<State> setup = null, bool answerDailyPopup = true)
        {
            // off the main loop's thread: the server's own awaits must not queue on it
            Server = Task.Run(() => BackendServer.Start(0)).Result;
            // Runs before the app starts, so the first screens already see the changed state.
            setup?.Invoke(Server.State);
            // Process-wide, and read when the app starts. This is why the assembly disables
            // parallel tests.
            Environment.SetEnvironmentVariable("IXVORIX_SERVER", Server.BaseAddress.ToString().TrimEnd('/'));
            // A new folder per session, so saved properties (sort choices, last order) never pass
            // from one test to another.
            folder = Path.Combine(Path.GetTempPath(), "ixvorix-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Application.PropertiesFile = Path.Combine(folder, "properties.json");
            Launch();
            // The daily popup may not be open; "answer" is only sent when a request is waiting.
            if (answerDailyPopup && Phone.OpenRequests.Count > 0)
            {
                Do("answer OK");
            }
        }

        /// <summary>Starts the app again on the same properties file, as a new start of the program.</summary>
        public void Launch()
        {
            var output = new StringWriter();
            Phone = MainActivity.Launch(output);
            // Screen holds the start-up output until the first command runs.
            Screen = output.ToString();
        }

        public string Do(string command)
        {
            Screen = Phone.Run(command);
            return Screen;
        }

        /// <summary>Runs the commands one after another; returns what the last printed.</summary>
        public string Do(params string[] commands)
        {
            foreach (var c in commands)
            {
                Do(c);
            }
            return Screen;
        }

        /// <summary>Shows the screen again until it holds the text: for work the app runs on its own timers (bounded).</summary>
        public string WaitFor(string text, int milliseconds = 15000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Do runs before the clock check, so the screen is refreshed at least once. On timeout
            // the last screen is returned without failing; the caller's assertion decides.
            while (!Do("show").Contains(text) && clock.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(200);
            }
            return Screen;
        }

        public void Login(string user = "demo", string password = "demo1234")
        {
            Do("tab 會員", "tap sl_Login");
            Do("type et_UserName " + user, "type et_UserPassword " + password, "tap Btn_Login");
            // A named label with the user's name is the sign that login succeeded.
            Assert.Contains("Label lb_member_name \"" + user + "\"", Screen);
        }

        /// <summary>Runs a test on a thread of its own, which becomes the app's main thread (as in the start program),
        /// away from the test runner's synchronization context.</summary>
        public static void Run(Action<AppSession> test, Action<State> setup = null, bool answerDailyPopup = true)
        {
            Exception failure = null;
            // Exceptions cannot cross threads. They are caught here and rethrown on the runner's
            // thread after Join.
            var thread = new Thread(() =>
            {
                try
                {
                    // Disposing inside the thread stops the server even when the test throws.
                    using var session = new AppSession(setup, answerDailyPopup);
                    test(session);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                // Rethrows with the original stack trace instead of a new one from here.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        public void Dispose()
        {
            // Stopped off the app's thread, for the same reason it was started off it.
            Task.Run(() => Server.Stop()).Wait();
            try
            {
                // A leftover temp folder is not a test failure.
                Directory.Delete(folder, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
