/*
 * Prints the text of each event raised by an oNtv object and the first event a cEvent object
 * reports for a URL. Main builds the event provider from _IoNtvEvents_Event's ComEventInterface
 * attribute, attaches a printing handler, and calls NtvMethod once per TEXT argument. It then
 * disposes the provider before starting cEvent, fetching args[0] and waiting for one event.
 */
namespace NTVEVENTLib.Example
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Example URL TEXT...: raises NtvEvent once for each TEXT, then reads cEvent's event for URL.
    /// </summary>
    public static class Program
    {
        public static unsafe int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example URL TEXT...");
                return 1;
            }
            oNtv ntv = new oNtv();
            ntv.Init();
            // The .NET runtime creates this provider for a COM object's events; Mono does not.
            ComEventInterfaceAttribute attribute = typeof(_IoNtvEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>();
            _IoNtvEvents_Event provider = (_IoNtvEvents_Event) Activator.CreateInstance(attribute.EventProvider, ntv);
            provider.NtvEvent += (ref byte text) =>
            {
                // Pinning the ref byte gives its address, and new string(sbyte*) reads from there
                // up to the first zero byte.
                fixed (byte* start = &text)
                {
                    Console.WriteLine("NtvEvent: " + new string((sbyte*) start));
                }
            };
            for (int i = 1; i < args.Length; i++)
            {
                // The appended "\0" gives the handler its terminator, so "hi" becomes the three
                // bytes h, i, 0.
                byte[] buffer = Encoding.ASCII.GetBytes(args[i] + "\0");
                ntv.NtvMethod(ref buffer[0]);
            }
            ((IDisposable) provider).Dispose();
            cEvent events = new cEvent();
            events.Init();
            events.GetURL(args[0]);
            int status = 0;
            byte[] url = new byte[Encoding.UTF8.GetByteCount(args[0]) + 1];
            events.WaitForOneEvent(ref status, ref url[0]);
            Console.WriteLine("cEvent: status " + status + ", " + Encoding.UTF8.GetString(url).TrimEnd('\0'));
            return 0;
        }
    }
}
