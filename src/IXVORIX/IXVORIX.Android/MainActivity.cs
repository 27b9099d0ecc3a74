// The start program: stands in for the Android head's MainActivity. As the activity does, it initialises the (stand-in)
// platform, registers the head's DependencyService implementations, creates the app and hands it to the phone, here the
// text phone, which reads commands from standard input until `quit` or the end of input.
using System;
using System.IO;
using System.Text;
using IXVORIX.DependencyInterfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.TextPhone;

namespace IXVORIX.Droid
{
    public class MainActivity
    {
        /// <summary>Starts the app on a text phone printing to <paramref name="output"/>. The calling thread becomes the
        /// main thread: send the phone's commands (TextPhone.Run) from it.</summary>
        public static TextPhone Launch(TextWriter output)
        {
            // This runs first, so the calling thread is the main thread before anything else is
            // set up.
            MainLoop.Init();
            // The registrations happen before the App is constructed, so anything resolved through
            // DependencyService at startup finds an implementation.
            DependencyService.Register<IUniqueAppID, UniqueAppID>();
            DependencyService.Register<IStoreReview, StoreReview>();
            DependencyService.Register<IBrightnessService, BrightnessService>();
            var phone = new TextPhone(output);
            phone.Start(new App());
            return phone;
        }

        public static void Main(string[] args)
        {
            // UTF-8 output lets the Chinese strings of the locale book print intact.
            Console.OutputEncoding = Encoding.UTF8;
            var phone = Launch(Console.Out);
            // Blocks until `quit` or the end of input.
            phone.Loop(Console.In);
        }
    }
}
