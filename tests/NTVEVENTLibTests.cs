/*
 * xUnit tests for cEvent's status and URL reporting and for oNtv's NtvEvent subscriptions.
 * EventsOf builds the provider each oNtv test subscribes through. The oNtv tests check that
 * NtvMethod hands the caller's own buffer to each handler by reference. They also check that each
 * += adds one call, each matching -= removes one, and Dispose detaches every handler.
 */
namespace NTVEVENTLib.Tests
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using Xunit;

    /// <summary>
    /// Runs both classes against stubs/ole32.c.
    /// </summary>
    public class NTVEVENTLibTests
    {
        /// <summary>
        /// Creates the provider that _IoNtvEvents_Event's ComEventInterface attribute names, as the
        /// .NET runtime does for a COM object's events and Mono does not.
        /// </summary>
        private static _IoNtvEvents_Event EventsOf(oNtv ntv)
        {
            ComEventInterfaceAttribute attribute = typeof(_IoNtvEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>();
            return (_IoNtvEvents_Event) Activator.CreateInstance(attribute.EventProvider, ntv);
        }

        [Fact]
        public void CEventReportsTheUrlAsItsEvent()
        {
            cEvent events = new cEvent();
            events.Init();
            int status = -1;
            byte[] buffer = new byte[64];
            buffer[0] = (byte) 'x';
            // Before any GetURL, the wait reports status 0 and writes a zero over the 'x' placed
            // there to show the buffer was written.
            events.WaitForOneEvent(ref status, ref buffer[0]);
            Assert.Equal(0, status);
            Assert.Equal(0, buffer[0]);
            events.GetURL("http://localhost/events");
            events.WaitForNextEvent(ref status);
            Assert.Equal(23, status);
            // Resetting status proves the next WaitForOneEvent writes 23 again rather than leaving
            // the old value.
            status = 0;
            events.WaitForOneEvent(ref status, ref buffer[0]);
            Assert.Equal(23, status);
            // 24 bytes are read: the 23 URL characters plus the terminating zero.
            Assert.Equal("http://localhost/events\0", Encoding.ASCII.GetString(buffer, 0, 24));
        }

        [Fact]
        public void NtvMethodRaisesNtvEventWithTheCallersBuffer()
        {
            oNtv ntv = new oNtv();
            ntv.Init();
            _IoNtvEvents_Event provider = EventsOf(ntv);
            byte received = 0;
            provider.NtvEvent += (ref byte text) =>
            {
                received = text;
                // Writing through the ref changes the caller's own array, turning "hello" into
                // "Jello".
                text = (byte) 'J';
            };
            byte[] buffer = Encoding.ASCII.GetBytes("hello\0");
            ntv.NtvMethod(ref buffer[0]);
            Assert.Equal((byte) 'h', received);
            Assert.Equal("Jello\0", Encoding.ASCII.GetString(buffer));
            ((IDisposable) provider).Dispose();
        }

        [Fact]
        public void AddAndRemoveKeepOneSinkPerAdd()
        {
            oNtv ntv = new oNtv();
            _IoNtvEvents_Event provider = EventsOf(ntv);
            int countA = 0;
            int countB = 0;
            // Keeping the handlers in variables lets -= later name the same delegate instances
            // that += added.
            _IoNtvEvents_NtvEventEventHandler a = (ref byte text) => countA++;
            _IoNtvEvents_NtvEventEventHandler b = (ref byte text) => countB++;
            byte[] buffer = new byte[1];
            Func<int[]> call = () =>
            {
                countA = countB = 0;
                ntv.NtvMethod(ref buffer[0]);
                return new[] { countA, countB };
            };
            provider.NtvEvent += a;
            provider.NtvEvent += b;
            provider.NtvEvent += a;
            // a was added twice, so one call runs it twice and b once.
            Assert.Equal(new[] { 2, 1 }, call());
            // Removing a takes away just one of its two subscriptions.
            provider.NtvEvent -= a;
            Assert.Equal(new[] { 1, 1 }, call());
            // A new lambda matches no attached handler, so removing it changes nothing.
            provider.NtvEvent -= (ref byte text) => { };
            Assert.Equal(new[] { 1, 1 }, call());
            provider.NtvEvent -= a;
            provider.NtvEvent -= b;
            Assert.Equal(new[] { 0, 0 }, call());
            // Adding b after every handler was removed attaches it again, so it runs once.
            provider.NtvEvent += b;
            Assert.Equal(new[] { 0, 1 }, call());
            ((IDisposable) provider).Dispose();
        }

        [Fact]
        public void DisposeUnadvisesEveryHandler()
        {
            oNtv ntv = new oNtv();
            _IoNtvEvents_Event provider = EventsOf(ntv);
            int calls = 0;
            provider.NtvEvent += (ref byte text) => calls++;
            provider.NtvEvent += (ref byte text) => calls++;
            ((IDisposable) provider).Dispose();
            byte[] buffer = new byte[1];
            // Both handlers were attached before Dispose, so any call reaching them would raise
            // the count.
            ntv.NtvMethod(ref buffer[0]);
            Assert.Equal(0, calls);
        }
    }
}
