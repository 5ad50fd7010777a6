/*
 * Wraps FFTW's one-dimensional real-to-complex and complex-to-real transforms for managed callers.
 * Init allocates two pinned buffers of N+2 doubles and builds a plan over their addresses; the
 * caller then fills inArray, calls DoFFT, and reads outArray directly or through GetMagnitude and
 * GetPhase, which read interleaved real and imaginary pairs. A static lock serializes every
 * planner call made here across instances, and GlobalInit builds and discards one throwaway plan
 * once per process. Dispose destroys the plan before unpinning the buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace GalsaRix
{
    /// <summary>
    /// FFTw Managed class wrapper.
    /// </summary>
    public class FFTwClass : IDisposable
    {
        /// <summary>
        /// Class Initialization
        /// </summary>
        private static bool Initialized = false;
        /// <summary>
        /// Shared by all instances: guards the Initialized flag and every plan creation and
        /// destruction in this class.
        /// </summary>
        private static object threadlock = new object();
        public static void GlobalInit()
        {
            lock (threadlock)
            {
                // Later calls return here, and the flag is set only after the trial plan has been
                // destroyed.
                if (Initialized) return;
                int n = 1024;
                double[] In = new double[n * 2];
                double[] Out = new double[n * 2];
                // A 1024-point estimate plan whose only purpose is to run the planner once; it is
                // never executed.
                IntPtr plan = fftw_plan_dft_r2c_1d(n, In, Out, flag_FFTW_ESTIMATE, n, n + 2);
                fftw_destroy_plan(plan);
                Initialized = true;
            }
        }
        /// <summary>
        /// Flags
        /// </summary>
        public const int flag_FFTW_ESTIMATE = 0x40;
        /// <summary>
        /// Zero is also Init's default InitFlag, so Init measures unless the estimate flag is
        /// passed.
        /// </summary>
        public const int flag_FFTW_MEASURE = 0x0;
        /// <summary>
        /// Arrays
        /// </summary>
        public double[] inArray;
        /// <summary>
        /// In real-to-complex mode this holds N/2+1 complex bins, with the real part at 2k and the
        /// imaginary part at 2k+1; for N=8 that is 5 pairs in 10 doubles.
        /// </summary>
        public double[] outArray;
        /// <summary>
        /// Pinning keeps the array addresses fixed, since the plan keeps raw pointers to them; both
        /// handles are freed in Dispose.
        /// </summary>
        private GCHandle gcHandle1;
        private GCHandle gcHandle2;
        /// <summary>
        /// Variables
        /// </summary>
        private IntPtr wPlan;
        public enum ModeEnum { RealToComplex, ComplexToReal }
        private ModeEnum wMode;
        public ModeEnum Mode { get { return wMode; } }
        private int elementsN;
        /// <summary>
        /// Return the number of FFT elements
        /// </summary>
        public int N { get { return elementsN; } }

        #region imports
        /// <summary>
        /// This section imports the appropriate FFTw DLL functions
        /// </summary>

        [DllImport("libfftw3-3.dll", EntryPoint = "fftw_plan_dft_r2c_1d", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr fftw_plan_dft_r2c_1d(int n,
                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] double[] inArray,
                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] double[] Complex_outArray,
                                                          uint flags,
                                                          int inSize,
                                                          int outSize);

        [DllImport("libfftw3-3.dll", EntryPoint = "fftw_plan_dft_c2r_1d", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr fftw_plan_dft_c2r_1d(int n,
                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] double[] Complex_inArray,
                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] double[] outArray,
                                                          uint flags,
                                                          int inSize,
                                                          int outSize);

        /// <summary>
        /// These IntPtr overloads, used by Init, bind the same entry points with only the four
        /// native arguments.
        /// </summary>
        [DllImport("libfftw3-3.dll", EntryPoint = "fftw_plan_dft_r2c_1d", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr fftw_plan_dft_r2c_1d(int n,
                                                          IntPtr inArray,
                                                          IntPtr outArray,
                                                          uint flags);

        [DllImport("libfftw3-3.dll", EntryPoint = "fftw_plan_dft_c2r_1d", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr fftw_plan_dft_c2r_1d(int n,
                                                          IntPtr inArray,
                                                          IntPtr outArray,
                                                          uint flags);

        [DllImport("libfftw3-3.dll", EntryPoint = "fftw_destroy_plan", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void fftw_destroy_plan(IntPtr plan);

        [DllImport("libfftw3-3.dll", EntryPoint = "fftw_execute", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void fftw_execute(IntPtr plan);

        #endregion
        /// <summary>
        /// This function returns the magnitude array, normalized by division by N
        /// </summary>
        public T[] GetMagnitude<T>() where T : struct
        {
            int N = elementsN;
            // The result has N/2+1 entries, but the loop fills only 1 to N/2-1, so bin 0 and bin
            // N/2 stay zero; for N=8, indices 1 to 3 are set and 0 and 4 are left at 0.
            T[] outp = new T[N / 2 + 1];

            for (int i = 1; i <= (N >> 1) - 1; i++)
            {
                // FFTW output is unnormalized, so each part is scaled by 1/N before the magnitude
                // is taken.
                double f1 = outArray[(2 * i)] / N;
                double f2 = outArray[(2 * i) + 1] / N;
                // Convert.ChangeType throws if a double cannot be converted to T.
                outp[i] = (T)Convert.ChangeType(Math.Sqrt(f1 * f1 + f2 * f2), typeof(T));
            }

            return outp;
        }

        public T[] GetPhase<T>() where T : struct
        {
            int N = elementsN;
            T[] outp = new T[N / 2 + 1];

            for (int i = 1; i <= (N >> 1) - 1; i++)
            {
                // No scaling is needed here, because the angle does not depend on magnitude.
                double f1 = outArray[(2 * i)];
                double f2 = outArray[(2 * i) + 1];
                // Atan2(imaginary, real) gives the phase in radians within [-π, π].
                outp[i] = (T)Convert.ChangeType(Math.Atan2(f2, f1), typeof(T));
            }

            return outp;
        }
        /// <summary>
        /// Class initialisation for one N element buffer
        /// </summary>

        public void Init(ModeEnum Mode, int N, uint InitFlag = 0)
        {
            elementsN = N;
            wMode = Mode;
            // Both buffers get N+2 doubles whatever the mode, so the interleaved complex side fits
            // either way round.
            inArray = new double[N + 2];
            outArray = new double[N + 2];

            // need to pin initial memory locations to stop GC moving them around
            this.gcHandle1 = GCHandle.Alloc(inArray, GCHandleType.Pinned);
            this.gcHandle2 = GCHandle.Alloc(outArray, GCHandleType.Pinned);
            IntPtr inArrayptr = gcHandle1.AddrOfPinnedObject();
            IntPtr outArrayptr = gcHandle2.AddrOfPinnedObject();
            // Planning is done under the shared lock, the same one GlobalInit and Dispose take.
            lock (threadlock)
            {
                // In complex-to-real mode the roles swap: inArray holds the interleaved bins and
                // the first N doubles of outArray receive the real samples.
                if (Mode == ModeEnum.RealToComplex)
                    wPlan = fftw_plan_dft_r2c_1d(N, inArrayptr, outArrayptr, InitFlag);
                else
                    wPlan = fftw_plan_dft_c2r_1d(N, inArrayptr, outArrayptr, InitFlag);
            }
        }

        public void DoFFT()
        {
            // Runs the plan in place on the pinned buffers, so results appear in outArray; it
            // requires Init to have run first.
            fftw_execute(wPlan);
        }

        public void ClearInArray()
        {
            // Clears the full N+2 length, including the padding beyond N.
            for (int i = 0; i < inArray.Length; i++) inArray[i] = 0;
        }

        public void ClearOutArray()
        {
            for (int i = 0; i < outArray.Length; i++) outArray[i] = 0;
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                // The plan is destroyed before the handles are freed, because it still refers to
                // the pinned memory. Destroying is a planner call, so it takes the planner lock.
                lock (threadlock) fftw_destroy_plan(wPlan);
                this.gcHandle1.Free();
                this.gcHandle2.Free();
                // After this, the Clear and Get methods throw NullReferenceException.
                inArray = null;
                outArray = null;
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
