/*
 * Host example of the app: installs the Xamarin.Forms platform stand-in on this thread, runs the
 * app's own start code, creates App, starts it and runs the main loop until Ctrl+C. Each page the
 * app puts on screen (MainPage or navigation changes) is printed with its type and title.
 */
using System;
using System.IO;
using DrateMex;
using DrateMex.Platform;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace DrateMex.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The platform's own files (Application.Properties) live with the app's data.
            Forms.Init(Path.Combine(AppFolders.Root, "platform"));
            Forms.PageShown += page => Console.WriteLine($"Page: {page.GetType().Name} \"{page.Title}\"");
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Forms.MainLoop.Quit();
            };

            AppStartup.Init();
            Forms.LoadApplication(new App());
            Forms.MainLoop.Run();
        }
    }
}
