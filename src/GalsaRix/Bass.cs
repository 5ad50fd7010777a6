using System;
using System.Runtime.InteropServices;

namespace GalsaRix
{
    /// <summary>
    /// Attributes for Bass.ChannelSetAttribute, with the native library's values.
    /// </summary>
    public enum ChannelAttribute
    {
        Volume = 2
    }

    /// <summary>
    /// The project's P/Invoke wrapper over the native BASS audio library ("bass": bass.dll on
    /// Windows, libbass.so elsewhere). It declares only the calls the player makes. Handles are
    /// DWORDs and are held as int; native BOOL results come back as int, 1 for success.
    /// </summary>
    public static class Bass
    {
        private const string Lib = "bass";

        /// <summary>
        /// Laid out like the native BASS_CHANNELINFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BASS_CHANNELINFO
        {
            public int freq;
            public int chans;
            public int flags;
            public int ctype;
            public int origres;
            public int plugin;
            public int sample;
            public IntPtr filename;
        }

        /// <summary>
        /// Parameters of a DX8 parametric EQ band: centre in Hz, bandwidth in semitones, gain in dB.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BASS_DX8_PARAMEQ
        {
            public float fCenter;
            public float fBandwidth;
            public float fGain;
        }

        /// <summary>
        /// Effect types for BASS_ChannelSetFX.
        /// </summary>
        public enum BASSFXType
        {
            BASS_FX_DX8_PARAMEQ = 7
        }

        public enum BASS_DEVICE_FX
        {
            BASS_DX8_PARAMEQ = 7
        }

        /// <summary>
        /// Opens an output device (-1 is the default one). win and clsid are native pointers, passed
        /// as 0 by the player.
        /// </summary>
        public static int Init(int device, int freq, int flags, int win, int clsid)
        {
            return NativeInit(device, freq, flags, new IntPtr(win), new IntPtr(clsid));
        }

        [DllImport(Lib, EntryPoint = "BASS_Init", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeInit(int device, int freq, int flags, IntPtr win, IntPtr clsid);

        [DllImport(Lib, EntryPoint = "BASS_Free", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Free();

        /// <summary>
        /// Error code of the last call on this thread; 0 means OK.
        /// </summary>
        [DllImport(Lib, EntryPoint = "BASS_ErrorGetCode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ErrorGetCode();

        /// <summary>
        /// Creates a stream; proc -1 makes a push stream fed by StreamPutData.
        /// </summary>
        public static int StreamCreate(int freq, int chans, int flags, int proc, int user)
        {
            return NativeStreamCreate(freq, chans, flags, new IntPtr(proc), new IntPtr(user));
        }

        [DllImport(Lib, EntryPoint = "BASS_StreamCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeStreamCreate(int freq, int chans, int flags, IntPtr proc, IntPtr user);

        /// <summary>
        /// Queues length bytes of data on a push stream. Returns the bytes queued, or -1.
        /// </summary>
        [DllImport(Lib, EntryPoint = "BASS_StreamPutData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StreamPutData(int handle, float[] buffer, int length);

        [DllImport(Lib, EntryPoint = "BASS_StreamFree", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StreamFree(int handle);

        /// <summary>
        /// Opens a file stream (mem false: file is a path). Returns 0 on failure.
        /// </summary>
        [DllImport(Lib, EntryPoint = "BASS_StreamCreateFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StreamCreateFile([MarshalAs(UnmanagedType.Bool)] bool mem, [MarshalAs(UnmanagedType.LPStr)] string file, long offset, long length, int flags);

        [DllImport(Lib, EntryPoint = "BASS_ChannelGetLength", CallingConvention = CallingConvention.Cdecl)]
        public static extern long ChannelGetLength(int handle, int mode);

        [DllImport(Lib, EntryPoint = "BASS_ChannelBytes2Seconds", CallingConvention = CallingConvention.Cdecl)]
        public static extern double ChannelBytes2Seconds(int handle, long pos);

        [DllImport(Lib, EntryPoint = "BASS_ChannelSeconds2Bytes", CallingConvention = CallingConvention.Cdecl)]
        public static extern long ChannelSeconds2Bytes(int handle, double pos);

        [DllImport(Lib, EntryPoint = "BASS_ChannelSetPosition", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelSetPosition(int handle, long pos, int mode);

        /// <summary>
        /// Reads length bytes of decoded data into buffer and returns the bytes read. A length of 0
        /// returns the bytes still buffered for playback.
        /// </summary>
        [DllImport(Lib, EntryPoint = "BASS_ChannelGetData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelGetData(int handle, [Out] float[] buffer, int length);

        [DllImport(Lib, EntryPoint = "BASS_ChannelGetInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelGetInfo(int handle, ref BASS_CHANNELINFO info);

        [DllImport(Lib, EntryPoint = "BASS_ChannelPlay", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelPlay(int handle, int restart);

        [DllImport(Lib, EntryPoint = "BASS_ChannelSetAttribute", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelSetAttribute(int handle, ChannelAttribute attrib, float value);

        /// <summary>
        /// Adds an effect to a channel and returns its handle, or 0.
        /// </summary>
        [DllImport(Lib, EntryPoint = "BASS_ChannelSetFX", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BASS_ChannelSetFX(int handle, BASSFXType type, int priority);

        [DllImport(Lib, EntryPoint = "BASS_ChannelRemoveFX", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BASS_ChannelRemoveFX(int handle, int fx);

        /// <summary>
        /// Sets an EQ effect's parameters; the native call takes a pointer to the struct.
        /// </summary>
        public static int BASS_FXSetParameters(int fx, BASS_DX8_PARAMEQ par)
        {
            return NativeFXSetParameters(fx, ref par);
        }

        [DllImport(Lib, EntryPoint = "BASS_FXSetParameters", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeFXSetParameters(int fx, ref BASS_DX8_PARAMEQ par);
    }
}
