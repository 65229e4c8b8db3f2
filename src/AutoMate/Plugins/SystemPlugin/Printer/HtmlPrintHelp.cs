using System.Threading;
using System.Windows.Forms;

namespace AutoMate.Plugins.SystemPlugin.Printer
{
    /// <summary>Prints a web page on the default printer through a WinForms WebBrowser.</summary>
    public class HtmlPrintHelp
    {
        /// <summary>Loads the page on its own STA thread and prints it once it has loaded.</summary>
        public void Print(string url)
        {
            var thread = new Thread(() =>
            {
                using (var browser = new WebBrowser { ScriptErrorsSuppressed = true })
                {
                    browser.DocumentCompleted += (sender, e) =>
                    {
                        if (browser.ReadyState != WebBrowserReadyState.Complete)
                            return;
                        browser.Print();
                        Application.ExitThread();
                    };
                    browser.Navigate(url);
                    Application.Run();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
