using System;
using System.Runtime.InteropServices;

namespace Infralution.VirtualData.Installer
{
    /// <summary>
    /// COM message filter that retries automation calls which Visual Studio rejects because it is busy
    /// </summary>
    public class OleMessageFilter : IOleMessageFilter
    {
        private const int SERVERCALL_ISHANDLED = 0;
        private const int SERVERCALL_RETRYLATER = 2;
        private const int PENDINGMSG_WAITDEFPROCESS = 2;

        /// <summary>
        /// Register the filter for the calling thread
        /// </summary>
        public static void Register()
        {
            IOleMessageFilter oldFilter;
            CoRegisterMessageFilter(new OleMessageFilter(), out oldFilter);
        }

        /// <summary>
        /// Revoke the filter of the calling thread
        /// </summary>
        public static void Unregister()
        {
            IOleMessageFilter oldFilter;
            CoRegisterMessageFilter(null, out oldFilter);
        }

        int IOleMessageFilter.HandleInComingCall(int callType, IntPtr taskCaller, int tickCount, IntPtr interfaceInfo)
        {
            return SERVERCALL_ISHANDLED;
        }

        int IOleMessageFilter.RetryRejectedCall(IntPtr taskCallee, int tickCount, int rejectType)
        {
            // retry at once when the server is busy, otherwise cancel the call
            if (rejectType == SERVERCALL_RETRYLATER)
                return 99;
            return -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr taskCallee, int tickCount, int pendingType)
        {
            return PENDINGMSG_WAITDEFPROCESS;
        }

        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
    }

    [ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleMessageFilter
    {
        [PreserveSig]
        int HandleInComingCall(int callType, IntPtr taskCaller, int tickCount, IntPtr interfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr taskCallee, int tickCount, int rejectType);

        [PreserveSig]
        int MessagePending(IntPtr taskCallee, int tickCount, int pendingType);
    }
}
