/*
 * Declares the managed COM interop types for a source-control client component. The first is a
 * creatable class whose extern members the runtime forwards to the COM object by dispatch ID. The
 * second is the IDispatch interface listing the same operations, and the rest are helpers for the
 * component's outgoing event interface. String parameters and results are marshalled as BSTRs. The
 * event provider keeps the connection point container handed to its constructor, and Init must run
 * before the connection point or sink helper list fields are used, since both stay null until
 * then.
 */
namespace SourceControlClientLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM reaches the sink helper
    /// only through the _DSourceControlClientEvents interface it implements.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public sealed class _DSourceControlClientEvents_SinkHelper : _DSourceControlClientEvents {

        /// <summary>
        /// Public so that code creating the helper can store and read a value here; the constructor
        /// starts it at 0.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code in this assembly can create sink helpers.
        /// </summary>
        internal _DSourceControlClientEvents_SinkHelper() {
            this.m_dwCookie = 0;
        }
    }

    /// <summary>
    ///Supporting class for the event _DSourceControlClientEvents_Event
    ///</summary>
    internal sealed partial class _DSourceControlClientEvents_EventProvider : _DSourceControlClientEvents_Event, System.IDisposable {

        /// <summary>
        ///Queries for and stores the connection point.
        ///</summary>
        private void Init() {
            // FindConnectionPoint hands back the connection point through an out parameter, so it
            // is received into this local and then copied into the field.
            System.Runtime.InteropServices.UCOMIConnectionPoint tmp = null;
            // The sixteen bytes form the interface identifier that is looked up; the Guid(byte[])
            // constructor throws unless the array holds exactly 16 bytes.
            System.Guid g = new System.Guid(new byte[] {204, 33, 163, 34, 56, 134, 29, 75, 150, 233, 175, 102, 115, 60, 249, 177});
            // Uses the container stored by the constructor, so the provider must have been built
            // with a real container before Init is called.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out tmp);
            this.m_ConnectionPoint = tmp;
            // A new empty list is made on every call, so calling Init again drops any sink helpers
            // held in the old list.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Only stores the container and does not call Init, so the connection point and helper
        /// list are still null right after construction.
        /// </summary>
        public _DSourceControlClientEvents_EventProvider(System.Object connectionPointContainer) {
            // The cast fails with InvalidCastException at construction if the object does not
            // implement UCOMIConnectionPointContainer; a null argument passes the cast and is
            // stored as null.
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.UCOMIConnectionPointContainer)(connectionPointContainer));
        }
        /// <summary>
        /// Runs the Finalize cleanup directly and then calls SuppressFinalize, so the garbage
        /// collector does not run that cleanup a second time when it later collects the object.
        /// </summary>
        public void Dispose() {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The source object's container, set once in the constructor and queried by Init.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds sink helper objects; it is created by Init and is null before that.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// The connection point found by Init for the event interface identifier; it is null until
        /// Init has run.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;
    }

    /// <summary>
    /// ComImport with this Guid makes new SourceControlClientClass() activate the COM class with
    /// that CLSID. ComSourceInterfaces names _DSourceControlClientEvents as its event interface,
    /// and the type library flags mark it as creatable and as a control.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComSourceInterfacesAttribute(typeof(_DSourceControlClientEvents))]
    [GuidAttribute("8B34B516-539D-4808-8084-4876FDB59AE0")]
    [TypeLibTypeAttribute(((short)(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)))]
    [ComImport()]
    public class SourceControlClientClass : _DSourceControlClient, SourceControlClient, _DSourceControlClientEvents_Event {

        /// <summary>
        /// Every member here is extern with InternalCall and MethodCodeType.Runtime, so the runtime
        /// supplies the body and forwards the call to the COM object. PreserveSig passes return
        /// values through unchanged. Each DispId must match the one on the same member of
        /// _DSourceControlClient.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
        public virtual extern byte FolderBrowse();

        /// <summary>
        /// The four strings are passed as BSTRs and the returned string is unmarshalled from a
        /// BSTR. The two short parameters travel as 16-bit integers.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string Download([MarshalAs(UnmanagedType.BStr)] string strPath, [MarshalAs(UnmanagedType.BStr)] string strURL, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct, short IReadOnlyStatus);

        /// <summary>
        /// Same signature as Download but with dispatch ID 4; the COM object picks the operation by
        /// that ID, not by parameter shape.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string Upload([MarshalAs(UnmanagedType.BStr)] string strPath, [MarshalAs(UnmanagedType.BStr)] string strURL, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct, short IReadOnlyStatus);

        /// <summary>
        /// The three members with dispatch IDs 5 to 7 share a name prefix, but no shared state
        /// links them in the shown code, so any required call order is set by the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string RecursiveFileSearchInit([MarshalAs(UnmanagedType.BStr)] string strFolderName);

        /// <summary>
        /// Takes no arguments, so whatever it returns depends on state kept inside the COM object
        /// between calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string RecursiveFileSearchNextFile();

        /// <summary>
        /// Returns a single byte rather than a string, like FolderBrowse and Difference.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(7)]
        public virtual extern byte RecursiveFileSearchClose();

        /// <summary>
        /// The uint flags argument is passed as an unsigned 32-bit value, so values above
        /// int.MaxValue go through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string FileBrowse([MarshalAs(UnmanagedType.BStr)] string strCurrentFile, [MarshalAs(UnmanagedType.BStr)] string strFilter, [MarshalAs(UnmanagedType.BStr)] string strDefaultExtension, uint ulFlags);

        /// <summary>
        /// Six BSTR arguments go in, and the result is one byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(9)]
        public virtual extern byte Difference([MarshalAs(UnmanagedType.BStr)] string strURL1, [MarshalAs(UnmanagedType.BStr)] string strFileName1, [MarshalAs(UnmanagedType.BStr)] string strURL2, [MarshalAs(UnmanagedType.BStr)] string strFileName2, [MarshalAs(UnmanagedType.BStr)] string strDiffTool, [MarshalAs(UnmanagedType.BStr)] string strToolParameters);

        /// <summary>
        /// Returns an int directly, with no MarshalAs on the return, unlike the string-returning
        /// members.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(10)]
        public virtual extern int VerifyUserCredentials([MarshalAs(UnmanagedType.BStr)] string URL, [MarshalAs(UnmanagedType.BStr)] string UserName, [MarshalAs(UnmanagedType.BStr)] string Password);

        /// <summary>
        /// Dispatch IDs jump from 10 to 12 here, and 11 is not used. New members must not reuse an
        /// existing ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFileIDs([MarshalAs(UnmanagedType.BStr)] string strURL, [MarshalAs(UnmanagedType.BStr)] string strProject, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct);

        /// <summary>
        /// The user id is passed as a 32-bit int between two BSTR arguments, in the order the COM
        /// object expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetWorkingFolder([MarshalAs(UnmanagedType.BStr)] string strURL, int lUserId, [MarshalAs(UnmanagedType.BStr)] string strProjectName);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(14)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFileList([MarshalAs(UnmanagedType.BStr)] string strURL, int lUserId, [MarshalAs(UnmanagedType.BStr)] string strProject, [MarshalAs(UnmanagedType.BStr)] string strFolder, [MarshalAs(UnmanagedType.BStr)] string strAction);

        /// <summary>
        /// Takes seven arguments, two of them shorts. Order matters because dispatch arguments are
        /// matched by position.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(15)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string Build([MarshalAs(UnmanagedType.BStr)] string strCommand, [MarshalAs(UnmanagedType.BStr)] string strPath, short sForceDownload, [MarshalAs(UnmanagedType.BStr)] string strDLURL, [MarshalAs(UnmanagedType.BStr)] string strULURL, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct);

        /// <summary>
        /// Deploy and QuickDeploy have identical parameter lists and differ only in dispatch ID, 16
        /// against 17.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(16)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string Deploy([MarshalAs(UnmanagedType.BStr)] string strSCUrl, [MarshalAs(UnmanagedType.BStr)] string strDeployUrl, [MarshalAs(UnmanagedType.BStr)] string strSCBLDCRC, [MarshalAs(UnmanagedType.BStr)] string strStatusFile);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(17)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string QuickDeploy([MarshalAs(UnmanagedType.BStr)] string strSCUrl, [MarshalAs(UnmanagedType.BStr)] string strDeployUrl, [MarshalAs(UnmanagedType.BStr)] string strSCBLDCRC, [MarshalAs(UnmanagedType.BStr)] string strStatusFile);
    }

    /// <summary>
    /// InterfaceIsIDispatch makes calls go through IDispatch by dispatch ID, so the DispId values,
    /// not member order, decide which COM method runs.
    /// </summary>
    [ComImport()]
    [GuidAttribute("B7B398E9-20E4-487E-A617-97BAEF269674")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable)]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DSourceControlClient {

        /// <summary>
        /// The member list and dispatch IDs mirror SourceControlClientClass one for one; changing
        /// one side without the other sends calls to the wrong COM method.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
        byte FolderBrowse();

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Download([MarshalAs(UnmanagedType.BStr)] string strPath, [MarshalAs(UnmanagedType.BStr)] string strURL, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct, short IReadOnlyStatus);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Upload([MarshalAs(UnmanagedType.BStr)] string strPath, [MarshalAs(UnmanagedType.BStr)] string strURL, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct, short IReadOnlyStatus);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string RecursiveFileSearchInit([MarshalAs(UnmanagedType.BStr)] string strFolderName);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string RecursiveFileSearchNextFile();

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(7)]
        byte RecursiveFileSearchClose();

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string FileBrowse([MarshalAs(UnmanagedType.BStr)] string strCurrentFile, [MarshalAs(UnmanagedType.BStr)] string strFilter, [MarshalAs(UnmanagedType.BStr)] string strDefaultExtension, uint ulFlags);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(9)]
        byte Difference([MarshalAs(UnmanagedType.BStr)] string strURL1, [MarshalAs(UnmanagedType.BStr)] string strFileName1, [MarshalAs(UnmanagedType.BStr)] string strURL2, [MarshalAs(UnmanagedType.BStr)] string strFileName2, [MarshalAs(UnmanagedType.BStr)] string strDiffTool, [MarshalAs(UnmanagedType.BStr)] string strToolParameters);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(10)]
        int VerifyUserCredentials([MarshalAs(UnmanagedType.BStr)] string URL, [MarshalAs(UnmanagedType.BStr)] string UserName, [MarshalAs(UnmanagedType.BStr)] string Password);

        /// <summary>
        /// Dispatch ID 12 follows 10, matching the gap in the class.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileIDs([MarshalAs(UnmanagedType.BStr)] string strURL, [MarshalAs(UnmanagedType.BStr)] string strProject, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetWorkingFolder([MarshalAs(UnmanagedType.BStr)] string strURL, int lUserId, [MarshalAs(UnmanagedType.BStr)] string strProjectName);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(14)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileList([MarshalAs(UnmanagedType.BStr)] string strURL, int lUserId, [MarshalAs(UnmanagedType.BStr)] string strProject, [MarshalAs(UnmanagedType.BStr)] string strFolder, [MarshalAs(UnmanagedType.BStr)] string strAction);

        /// <summary>
        /// Build has the longest signature, and its seven arguments keep the same order and types
        /// as the class declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(15)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Build([MarshalAs(UnmanagedType.BStr)] string strCommand, [MarshalAs(UnmanagedType.BStr)] string strPath, short sForceDownload, [MarshalAs(UnmanagedType.BStr)] string strDLURL, [MarshalAs(UnmanagedType.BStr)] string strULURL, short sFileNo, [MarshalAs(UnmanagedType.BStr)] string strStruct);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(16)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Deploy([MarshalAs(UnmanagedType.BStr)] string strSCUrl, [MarshalAs(UnmanagedType.BStr)] string strDeployUrl, [MarshalAs(UnmanagedType.BStr)] string strSCBLDCRC, [MarshalAs(UnmanagedType.BStr)] string strStatusFile);

        /// <summary>
        /// QuickDeploy is the highest dispatch ID declared here, 17.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(17)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string QuickDeploy([MarshalAs(UnmanagedType.BStr)] string strSCUrl, [MarshalAs(UnmanagedType.BStr)] string strDeployUrl, [MarshalAs(UnmanagedType.BStr)] string strSCBLDCRC, [MarshalAs(UnmanagedType.BStr)] string strStatusFile);
    }
}
