namespace SourceControlClientLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The events dispinterface of the control; the IID is the one Init looks up.
    /// </summary>
    [ComImport, Guid("22A321CC-8638-4B1D-96E9-AF66733CF9B1"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DSourceControlClientEvents {
    }

    [ComEventInterface(typeof(_DSourceControlClientEvents), typeof(_DSourceControlClientEvents_EventProvider)), ComVisible(false)]
    public interface _DSourceControlClientEvents_Event {
    }

    /// <summary>
    /// The coclass interface of the control.
    /// </summary>
    [ComImport, Guid("B7B398E9-20E4-487E-A617-97BAEF269674"), CoClass(typeof(SourceControlClientClass))]
    public interface SourceControlClient : _DSourceControlClient, _DSourceControlClientEvents_Event {
    }

    internal sealed partial class _DSourceControlClientEvents_EventProvider {

        /// <summary>
        /// Unadvises every sink that Init's connection point holds; called from Dispose.
        /// </summary>
        public void Finalize() {
            if (this.m_ConnectionPoint == null)
                return;
            foreach (_DSourceControlClientEvents_SinkHelper sink in this.m_aEventSinkHelpers)
                this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
            this.m_ConnectionPoint = null;
        }
    }
}
