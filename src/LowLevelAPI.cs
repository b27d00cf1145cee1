/*
 * Declares P/Invoke entry points into DualCardDll.dll for opening and closing a reader port,
 * driving its buzzer, and the card calls for request, anticollision, select, key authentication
 * and block read and write. Each is a static extern that goes straight to the native library. Byte
 * arrays are buffers that the library either reads or fills.
 */
using System.Runtime.InteropServices;

namespace TestComData
{
    /// <summary>
    /// Calls into the reader vendor's library DualCardDll. DE_InitPort returns the port on
    /// success; the DEA_ calls return 0 on success.
    /// </summary>
    public static class LowLevelAPI
    {
        [DllImport("DualCardDll.dll")]
        public static extern int DE_InitPort(int nPort, int nBaud);

        [DllImport("DualCardDll.dll")]
        public static extern void DE_ClosePort(int nPort);

        [DllImport("DualCardDll.dll")]
        public static extern int DE_BuzzerOn(int nPort);

        [DllImport("DualCardDll.dll")]
        public static extern int DE_BuzzerOff(int nPort);

        /// <summary>
        /// The library sets outlen to the number of meaningful bytes in lpRes. The caller must
        /// allocate lpRes large enough, because no capacity is passed.
        /// </summary>
        [DllImport("DualCardDll.dll")]
        public static extern int DEA_Idle_Req(int nPort, out int outlen, byte[] lpRes);

        [DllImport("DualCardDll.dll")]
        public static extern int DEA_Anticoll(int nPort, byte level, out int outlen, byte[] lpRes);

        /// <summary>
        /// uid is an input buffer. The reply comes back through outlen and lpRes.
        /// </summary>
        [DllImport("DualCardDll.dll")]
        public static extern int DEA_Select(int nPort, byte[] uid, out int outlen, byte[] lpRes);

        [DllImport("DualCardDll.dll")]
        public static extern int DEA_Authkey(int nPort, byte mode, byte[] keydata, byte blockno);

        /// <summary>
        /// blockno is a byte, so only blocks 0 to 255 can be addressed.
        /// </summary>
        [DllImport("DualCardDll.dll")]
        public static extern int DEA_Read(int nPort, byte blockno, out int outlen, byte[] lpRes);

        /// <summary>
        /// datalen tells the library how many bytes of data to send, because the array length
        /// itself is not passed.
        /// </summary>
        [DllImport("DualCardDll.dll")]
        public static extern int DEA_Write(int nPort, byte blockno, int datalen, byte[] data);
    }
}
