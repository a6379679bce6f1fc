/*
 * Exposes a COM connection point as the .NET event NtvEvent. Each added handler gets its own sink
 * helper, which is advised on the connection point and kept in a list with its cookie. Removing a
 * handler unadvises the first helper holding an equal delegate and releases the connection point
 * once the list is empty. The connection point is looked up on the first add and again after each
 * full release. Every path locks on the instance, and Dispose runs the finalizer body directly,
 * then suppresses finalization.
 */
namespace NTVEVENTLib
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    internal sealed class _IoNtvEvents_EventProvider : _IoNtvEvents_Event, IDisposable
    {
        private IConnectionPoint m_ConnectionPoint;
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private void Init()
        {
            Guid riid = typeof(_IoNtvEvents).GUID;
            // The list is recreated here, so a lookup after a full release starts with no helpers.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public event _IoNtvEvents_NtvEventEventHandler NtvEvent
        {
            add
            {
                Monitor.Enter(this);
                try
                {
                    // This is null before the first add and again after the last handler is
                    // removed, so Init runs in both cases.
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    _IoNtvEvents_SinkHelper helper = new _IoNtvEvents_SinkHelper();
                    // Advise fills the cookie that remove later passes to Unadvise; if Advise
                    // throws, the helper is never stored.
                    this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                    helper.m_NtvEventDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++)
                        {
                            _IoNtvEvents_SinkHelper helper = (_IoNtvEvents_SinkHelper) this.m_aEventSinkHelpers[i];
                            // Only the first helper whose delegate is equal is removed per call,
                            // so a handler added twice needs two removes.
                            if ((helper.m_NtvEventDelegate != null) && helper.m_NtvEventDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // count was read before RemoveAt, so 1 means the list is now
                                // empty; with two helpers, count is 2 and the connection point
                                // stays.
                                if (count == 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if scc does not implement
        /// IConnectionPointContainer.
        /// </summary>
        public _IoNtvEvents_EventProvider(object scc)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer) scc;
        }

        /// <summary>
        /// Unadvises every sink still held and releases the connection point; it runs on the
        /// finalizer thread, so an exception here is dropped.
        /// </summary>
        ~_IoNtvEvents_EventProvider()
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    // The list is non-null whenever the connection point is, because Init sets
                    // both and the last remove clears both.
                    foreach (_IoNtvEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Dispose()
        {
            // Calling Object.Finalize through reflection dispatches virtually to this class's
            // finalizer, and SuppressFinalize then keeps the collector from running it a second
            // time.
            typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            GC.SuppressFinalize(this);
        }
    }
}
