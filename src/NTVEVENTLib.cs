/*
 * Declares the managed COM bindings for two creatable coclasses, oNtvClass and cEventClass,
 * together with their dual interfaces, a dispatch-only outgoing interface and the managed plumbing
 * that turns its callbacks into a .NET event. Because of the CoClass attributes, writing `new
 * oNtv()` or `new cEvent()` in C# creates the matching class through COM activation. Each extern
 * member has no managed body, so the runtime forwards the call to the COM object. NtvEvent
 * callbacks from the object's connection point arrive at _IoNtvEvents_SinkHelper, which passes
 * them to whatever delegate it holds.
 */
namespace NTVEVENTLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    ///oNtvClass
    ///</summary>
    [ComImport()]
    [Guid("C67B1EF6-A148-4789-81D6-66091D38FB50")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("NTVEVENTLib._IoNtvEvents\0\0")]
    public class oNtvClass : IoNtv, oNtv, _IoNtvEvents_Event
    {
        
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void NtvMethod(ref byte @string);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Init();
        
        /// <summary>
        /// The runtime routes adding and removing handlers through the provider named on
        /// _IoNtvEvents_Event.
        /// </summary>
        public virtual extern event _IoNtvEvents_NtvEventEventHandler NtvEvent;
    }
    
    /// <summary>
    ///oNtv
    ///</summary>
    [ComImport()]
    [Guid("1C6793D0-D8D7-459C-B3F7-705AF7BA8DC9")]
    [CoClass(typeof(oNtvClass))]
    public interface oNtv : IoNtv, _IoNtvEvents_Event
    {
    }
    
    /// <summary>
    ///cEvent
    ///</summary>
    [ComImport()]
    [Guid("BE97425D-2747-43E7-A42C-42609384C874")]
    [CoClass(typeof(cEventClass))]
    public interface cEvent : IcEvent
    {
    }
    
    /// <summary>
    ///IcEvent
    ///</summary>
    [ComImport()]
    [Guid("BE97425D-2747-43E7-A42C-42609384C874")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IcEvent
    {
        
        /// <summary>
        /// IcEvent has the same GUID as cEvent, so either one reaches the same COM interface.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Init();
        
        /// <summary>
        /// LPStr marshals the text as a null-terminated ANSI string, and [In] means the callee's
        /// changes are not copied back.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetURL([In()] [MarshalAs(UnmanagedType.LPStr)] string pszURL);
        
        /// <summary>
        /// Status is passed by ref so the COM object can write a result into the caller's variable.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void WaitForNextEvent(ref int Status);
        
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void WaitForOneEvent(ref int Status, ref byte TheBuffer);
    }
    
    /// <summary>
    ///IoNtv
    ///</summary>
    [ComImport()]
    [Guid("1C6793D0-D8D7-459C-B3F7-705AF7BA8DC9")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IoNtv
    {
        
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void NtvMethod(ref byte @string);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Init();
    }
    
    /// <summary>
    /// Calls on this interface go through IDispatch by DispId, so the source must raise its event
    /// with dispatch id 1 for NtvEvent to be reached.
    /// </summary>
    [ComImport()]
    [Guid("86DD906C-6445-43FD-A2E7-0A6F74EC6A01")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IoNtvEvents
    {
        
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void NtvEvent(ref byte @string);
    }
    
    /// <summary>
    ///cEventClass
    ///</summary>
    [ComImport()]
    [Guid("5A81B18C-871F-42F7-944C-F87ABA1B29FB")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    public class cEventClass : IcEvent, cEvent
    {
        
        /// <summary>
        /// These DispIds repeat those on IcEvent, so calls made by id and calls made through the
        /// interface reach the same members.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Init();
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetURL([In()] [MarshalAs(UnmanagedType.LPStr)] string pszURL);
        
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void WaitForNextEvent(ref int Status);
        
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void WaitForOneEvent(ref int Status, ref byte TheBuffer);
    }
    
    /// <summary>
    /// Managed event interface of _IoNtvEvents; its attribute names the provider that the runtime
    /// creates to wire NtvEvent handlers to the connection point.
    /// </summary>
    [ComEventInterface(typeof(_IoNtvEvents), typeof(_IoNtvEvents_EventProvider))]
    [ComVisible(false)]
    public interface _IoNtvEvents_Event
    {
        
        event _IoNtvEvents_NtvEventEventHandler NtvEvent;
    }
    
    /// <summary>
    /// The delegate has the same signature as _IoNtvEvents.NtvEvent, which lets the sink hand its
    /// ref argument straight through.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IoNtvEvents_NtvEventEventHandler(ref byte @string);
    
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IoNtvEvents_SinkHelper : _IoNtvEvents
    {
        
        /// <summary>
        /// The constructor sets this to 0, and nothing in this class reads or changes it afterward.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// A null value means no handler is attached, and the constructor starts it that way.
        /// </summary>
        public _IoNtvEvents_NtvEventEventHandler m_NtvEventDelegate;
        
        /// <summary>
        /// Being internal, the constructor can only be called from code in this assembly.
        /// </summary>
        internal _IoNtvEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_NtvEventDelegate = null;
        }
        
        public void NtvEvent(ref byte @string)
        {
            // An event that arrives while no delegate is set is dropped here rather than raising a
            // NullReferenceException.
            if (this.m_NtvEventDelegate != null)
            {
                // Because the byte goes on by reference, a handler that writes to it changes the
                // sink's own argument.
                this.m_NtvEventDelegate(ref @string);
            }
        }
    }
}
