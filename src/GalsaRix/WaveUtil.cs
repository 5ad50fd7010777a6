/*
 * Provides audio helpers on top of the BASS library: biquad band-pass and low-pass filters over
 * float sample arrays, playback of float PCM through push streams, channel-layout conversion, and
 * loading a file's samples. GetAudioFileSamples decodes a file into floats, reshapes its channels
 * with the two Convert methods, and calls ResampleClass when the file's rate differs from the
 * requested one. The instance filter, playback and MSToSamples methods all read the public
 * SampleRate field, so it must be set before they are called. The static methods take their rate
 * as an argument instead.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Threading.Channels;

namespace GalsaRix
{
  public class WaveUtil
  {
    /// <summary>
    /// Flag values passed to BASS calls. BassSampleFloat requests 32-bit float samples, so byte
    /// lengths elsewhere count four bytes per sample.
    /// </summary>
    private const int BassSampleFloat = 256;
    private const int BassStreamDecode = 0x200000;
    private const int StreamProcPush = -1;
    private const int BassPosByte = 0;

    /// <summary>
    /// Sample rate in Hz that turns cutoff frequencies and milliseconds into per-sample terms for
    /// the instance methods.
    /// </summary>
    public double SampleRate;

    public void BandPassFilterMONO(float[] buffer, ref float[] outBuffer, int TotalSamples, double Freq, double Q, bool Invert)
    {
      double z1 = 0, z2 = 0;
      double y1 = 0, y2 = 0;

      // w0 is the centre frequency in radians per sample, and alpha sets the bandwidth from Q. For
      // example, Freq 1000 at 44100 Hz gives w0 ≈ 0.1425.
      double w0 = 2 * Math.PI * Freq / SampleRate;
      double cosw0 = Math.Cos(w0);
      double sinw0 = Math.Sin(w0);
      double alpha = Math.Sin(w0) / (2 * Q);

      double b0 = alpha;
      double b1 = 0;
      double b2 = -alpha;
      double a0 = 1 + alpha;
      double a1 = -2 * Math.Cos(w0);
      double a2 = 1 - alpha;

      // Dividing by a0 normalises the coefficients, so the per-sample recurrence below needs no
      // division.
      b0 /= a0;
      b1 /= a0;
      b2 /= a0;
      a1 /= a0;
      a2 /= a0;

      int start = 0;
      int end = TotalSamples - 1;
      int step = 1;

      // Invert runs the same recurrence from the last sample to the first, with its history
      // starting at zero at that end. Each output still lands at the same index as its input.
      if (Invert)
      {
        start = end;
        end = 0;
        step *= -1;
      }

      for (int n = start; (step >= 0) ? n <= end : n >= end; n += step)
      {
        double tmp = 0.0;

        // z1 and z2 hold the two previous inputs and y1 and y2 the two previous outputs. All four
        // shift after each sample.
        tmp = b0 * buffer[n] + b1 * z1 + b2 * z2 - a1 * y1 - a2 * y2;
        z2 = z1;
        z1 = buffer[n];
        y2 = y1;
        y1 = tmp;
        outBuffer[n] = (float)(tmp);
      }
    }

    public void LowPassFilterMONO(float[] buffer, ref float[] outBuffer, int TotalSamples, double Freq, double Q, bool Invert)
    {
      double z1 = 0, z2 = 0;
      double y1 = 0, y2 = 0;

      double w0 = 2 * Math.PI * Freq / SampleRate;
      double cosw0 = Math.Cos(w0);
      double sinw0 = Math.Sin(w0);
      double alpha = Math.Sin(w0) / (2 * Q);

      double b0 = (1 - cosw0) / 2;
      double b1 = 1 - cosw0;
      double b2 = (1 - cosw0) / 2;
      double a0 = 1 + alpha;
      double a1 = -2 * cosw0;
      double a2 = 1 - alpha;

      b0 /= a0;
      b1 /= a0;
      b2 /= a0;
      a1 /= a0;
      a2 /= a0;

      int start = 0;
      int end = TotalSamples - 1;
      int step = 1;
      if (Invert)
      {
        start = end;
        end = 0;
        step *= -1;
      }

      for (int n = start; (step >= 0) ? n <= end : n >= end; n += step)
      {
        double tmp = 0.0;

        tmp = b0 * buffer[n] + b1 * z1 + b2 * z2 - a1 * y1 - a2 * y2;
        z2 = z1;
        z1 = buffer[n];
        y2 = y1;
        y1 = tmp;
        outBuffer[n] = (float)(tmp);
      }
    }

    /// <summary>
    /// Filters interleaved L,R frames with two separate recurrences. The L and LC input histories
    /// feed left and right respectively, while z1R/z2R and z1RC/z2RC hold each side's past outputs.
    /// Both outputs are scaled by 0.25.
    /// </summary>
    public void LowPassFilterSTEREO(float[] buffer, ref float[] outBuffer, int TotalSamples, double Freq, double Q, bool Invert)
    {
      double z1L = 0, z2L = 0;
      double z1R = 0, z2R = 0;
      double z1LC = 0, z2LC = 0;
      double z1RC = 0, z2RC = 0;

      double w0 = 2 * Math.PI * Freq / SampleRate;
      double cosw0 = Math.Cos(w0);
      double sinw0 = Math.Sin(w0);
      double alpha = Math.Sin(w0) / (2 * Q);

      double b0 = (1 - cosw0) / 2;
      double b1 = 1 - cosw0;
      double b2 = (1 - cosw0) / 2;
      double a0 = 1 + alpha;
      double a1 = -2 * cosw0;
      double a2 = 1 - alpha;

      b0 /= a0;
      b1 /= a0;
      b2 /= a0;
      a1 /= a0;
      a2 /= a0;
      
      z1LC = z1L;
      z2LC = z2L;
      z1RC = z1R;
      z2RC = z2R;

      int start = 0;
      // The loop visits the left index of each frame. TotalSamples counts floats, so a count of 8
      // gives n = 0, 2, 4, 6.
      int end = TotalSamples - 2;
      int step = 2;
      if (Invert)
      {
        start = end;
        end = 0;
        step *= -1;
      }

      for (int n = start; (step >= 0) ? n <= end : n >= end; n += step)
      {
        double tmpL = 0.0;
        double tmpR = 0.0;
        tmpL = b0 * buffer[n] + b1 * z1L + b2 * z2L - a1 * z1R - a2 * z2R;
        z2L = z1L;
        z1L = buffer[n];
        z2R = z1R;
        z1R = tmpL;
        outBuffer[n] = (float)(tmpL * 0.25);

        tmpR = b0 * buffer[n + 1] + b1 * z1LC + b2 * z2LC - a1 * z1RC - a2 * z2RC;
        z2LC = z1LC;
        z1LC = buffer[n + 1];
        z2RC = z1RC;
        z1RC = tmpR;
        outBuffer[n + 1] = (float)(tmpR * 0.25);
      }
    }

    /// <summary>
    /// Frees whatever stream streamHandle named and creates a push stream at SampleRate. It queues
    /// the data repeatN times back to back, starts playback, and returns the new handle through
    /// ref.
    /// </summary>
    public void PlayPCMFloatData(ref int streamHandle, int channels, float[] data, int repeatN = 1)
    {
      // Byte length of the data, rounded down by the mask to a multiple of 8. For example, 5
      // floats are 20 bytes, of which 16 are pushed.
      int len = (int)(data.Length * sizeof(float) & 0xFFFFFF8);
      Bass.StreamFree(streamHandle);
      streamHandle = Bass.StreamCreate((int)SampleRate, channels, BassSampleFloat, StreamProcPush, 0);
      int dataError = Bass.ErrorGetCode();
      // A repeatN below 1 pushes nothing, though playback still starts.
      for (int i = 1; i <= repeatN; i++)
      {
        Bass.StreamPutData(streamHandle, data, len);
        dataError = Bass.ErrorGetCode();
      }
      Bass.ChannelPlay(streamHandle, 0);
      dataError = Bass.ErrorGetCode();
    }

    /// <summary>
    /// Works like PlayPCMFloatData, but the rate comes from a parameter, so no instance is needed.
    /// </summary>
    public static void PlayPCMFloatDataGlobal(ref int streamHandle, int SampleRate, int channels, float[] data, int repeatN = 1)
    {
      int len = (int)(data.Length * sizeof(float) & 0xFFFFFF8);
      Bass.StreamFree(streamHandle);
      streamHandle = Bass.StreamCreate((int)SampleRate, channels, BassSampleFloat, StreamProcPush, 0);
      int dataError = Bass.ErrorGetCode();
      for (int i = 1; i <= repeatN; i++)
      {
        Bass.StreamPutData(streamHandle, data, len);
        dataError = Bass.ErrorGetCode();
      }
      Bass.ChannelPlay(streamHandle, 0);
      dataError = Bass.ErrorGetCode();
    }

    /// <summary>
    /// At 44100 Hz, 10 ms gives 441 samples. The result can be fractional, as at 22050 Hz, where 1
    /// ms gives 22.05.
    /// </summary>
    public double MSToSamples(double ms)
    {
      return (SampleRate / 1000 * ms);
    }

    public static double GetPanningFromSamples(float LSample, float RSample)
    {
      // Two silent samples, or two that cancel out, count as centre, 0.5. Otherwise L 0.2 with
      // R 0.6 gives 0.75.
      if (LSample + RSample == 0)
      {
        return 0.5;
      }
      else
      {
        return (RSample / (LSample + RSample));
      }
    }

    public static float[] ConvertSamplesToMono(float[] inSamples)
    {
      // Averages each interleaved L,R pair. An odd trailing float is dropped, so 5 inputs give 2
      // outputs.
      float[] outSamples = new float[inSamples.Length / 2];
      for (int i = 0; i <= inSamples.Length - 2; i += 2)
        outSamples[i / 2] = (inSamples[i] + inSamples[i + 1]) / 2;
      return outSamples;
    }

    public static float[] ConvertSamplesToStereo(float[] inSamples)
    {
      // Copies each mono sample into both slots of a frame, doubling the length.
      float[] outSamples = new float[inSamples.Length * 2];
      for (int i = 0; i <= inSamples.Length - 1; i++)
      {
        outSamples[i * 2] = inSamples[i];
        outSamples[i * 2 + 1] = inSamples[i];
      }
      return outSamples;
    }

    /// <summary>
    /// Decodes the file from StartSec to EndSec into interleaved floats, where an EndSec of 0 or
    /// past the end means read to the end. It then converts to wChannels and resamples to
    /// wSampleRate, and returns null when BASS cannot open the file.
    /// </summary>
    public static float[] GetAudioFileSamples(string filePath, int wSampleRate, int wChannels, float StartSec, float EndSec)
    {
      int stream = Bass.StreamCreateFile(false, filePath, 0L, 0L, BassStreamDecode | BassSampleFloat);
      if (stream != 0)
      {
        long len = Bass.ChannelGetLength(stream, BassPosByte);
        double start = StartSec;
        double end = Bass.ChannelBytes2Seconds(stream, len);
        if (EndSec != 0 & EndSec < end) end = EndSec;
        long posStart = Bass.ChannelSeconds2Bytes(stream, start);
        long posEnd = Bass.ChannelSeconds2Bytes(stream, end);
        // Allocates one float per 4 bytes of the range, plus one spare element.
        float[] buf = new float[(posEnd - posStart) / 4L + 1L];
        float[] bufOut = null;
        // Seeking is skipped when reading from the start.
        if (posStart != 0) Bass.ChannelSetPosition(stream, posStart, BassPosByte);
        Bass.ChannelGetData(stream, buf, buf.Count<float>() * 4);
        Bass.BASS_CHANNELINFO cInfo = new Bass.BASS_CHANNELINFO();
        Bass.ChannelGetInfo(stream, ref cInfo);
        // The channel info is read before the stream is freed, because the handle is no longer
        // valid afterwards.
        Bass.StreamFree(stream);
        if (cInfo.chans == 2)
        {
          if (wChannels == 1)
          {
            bufOut = ConvertSamplesToMono(buf);
          }
          else
          {
            bufOut = buf;
          }
        }
        else if (cInfo.chans == 1)
        {
          if (wChannels == 2)
          {
            bufOut = ConvertSamplesToStereo(buf);
          }
          else
          {
            bufOut = buf;
          }
        }
        else
        {
          // With more than two channels, the first two of each frame are taken as left and right.
          bufOut = new float[buf.Length / cInfo.chans * 2];
          for (int i = 0; i < bufOut.Length; i++)
            bufOut[i] = buf[i / 2 * cInfo.chans + i % 2];
          if (wChannels == 1) bufOut = ConvertSamplesToMono(bufOut);
        }

        // factor is input frames per output frame. Going from 48000 Hz to 44100 Hz gives about
        // 1.088, so the output holds roughly the input length divided by 1.088, plus one.
        if (cInfo.freq != wSampleRate)
        {
          double factor = (float)cInfo.freq / wSampleRate;
          float[] Resampled = new float[(int)Math.Round(((double)bufOut.Length / factor) + 1)];
          if (wChannels == 1)
          {
            ResampleClass.Resample(bufOut, 0, Resampled, 0, factor, Resampled.Length - 1);
          }
          else  // wChannels == 2
          {
            // Here Resampled.Length counts floats, and ResampleStereo writes two of them per step.
            ResampleClass.ResampleStereo(bufOut, 0, Resampled, 0, factor, Resampled.Length - 1);
          }
          return Resampled;
        }
        else
          return bufOut;
      }
      else
      {
        int ec = Bass.ErrorGetCode();
        return null;
      }
    }


    public class ResampleClass
    {
      /// <summary>
      /// Moves a fractional read position j through the input by Factor per output sample and
      /// interpolates from the four samples around floor(j). Neighbours outside the buffer count as
      /// zero. Writes Length samples starting at OutputBuffer[I2].
      /// </summary>
      public static void Resample(float[] InputBuffer, int I1, float[] OutputBuffer, int I2, double Factor, int Length)
      {
        double j;
        int n;
        int i;
        float y0;
        float y1;
        float y2;
        float y3;
        double temp;

        j = I1;
        n = InputBuffer.GetUpperBound(0);

        for (i = I2; i <= (I2 + Length - 1); i++)
        {
          y0 = 0;
          y1 = 0;
          y2 = 0;
          y3 = 0;
          if (Math.Floor(j) + 1 <= n)
          {
            y2 = InputBuffer[(int)Math.Floor(j) + 1];
            if (Math.Floor(j) + 2 <= n)
            {
              y3 = InputBuffer[(int)Math.Floor(j) + 2];
            }
          }
          if (Math.Floor(j) - 1 >= 0) y0 = InputBuffer[(int)Math.Floor(j) - 1];

          temp = Optimal4xInterpolation(j - Math.Floor(j), y0, InputBuffer[(int)Math.Floor(j)], y2, y3);
          OutputBuffer[i] = (float)temp;

          j = j + Factor;
        }
      }

      /// <summary>
      /// Frame-based variant for interleaved stereo. j counts frames, frame k's samples sit at 2k
      /// and 2k+1, and each step writes one L,R pair and advances i by 2.
      /// </summary>
      public static void ResampleStereo(float[] InputBuffer, int I1, float[] OutputBuffer, int I2, double Factor, int Length)
      {

        //Array InputBuffer      |  Sample audio data
        //Integer I1             |  Sample start position
        //Array OutputBuffer     |  Resampled Output
        //Integer I2             |  Output start position
        //Integer Length         |  Number of Samples to resample

        double j = I1;
        int i = I2;
        int n = I2 + Length - 2;
        int b = InputBuffer.Length;

        while (i < n)
        {
          int intI = (int)Math.Floor(j);
          float y0L = 0;
          float y1L = 0;
          float y2L = 0;
          float y0R = 0;
          float y1R = 0;
          float y2R = 0;
          if ((intI + 1) * 2 + 1 < b)
          {
            y1L = InputBuffer[(intI + 1) * 2];
            y1R = InputBuffer[(intI + 1) * 2 + 1];
            if ((intI + 2) * 2 + 1 < b)
            {
              y2L = InputBuffer[(intI + 2) * 2];
              y2R = InputBuffer[(intI + 2) * 2 + 1];
            }
          }
          // The previous frame is used only when it lies at or after I1.
          if (intI - 1 >= I1)
          {
            y0L = InputBuffer[(intI - 1) * 2];
            y0R = InputBuffer[(intI - 1) * 2 + 1];
          }
            double tL = Optimal4xInterpolation(j - intI, y0L, InputBuffer[(intI) * 2], y1L, y2L);
            double tR = Optimal4xInterpolation(j - intI, y0R, InputBuffer[(intI) * 2 + 1], y1R, y2R);
          OutputBuffer[i] = (float)tL;
          OutputBuffer[i + 1] = (float)tR;
          j = j + Factor;
          i = i + 2;
        }
      }

      /// <summary>
      /// Interpolates between y1 and y2 at the fractional part of Value, using y0 and y3 as the
      /// outer neighbours. It forms sums and differences of the symmetric pairs, weighs them with
      /// fixed coefficients, and evaluates a polynomial in u, the offset from the midpoint, by
      /// Horner's rule. For example, Value 0.5 gives u = 0, so the result is z20.
      /// </summary>
      private static double Optimal4xInterpolation(double Value, double y0, double y1, double y2, double y3)
      {
        double OdtrsINCLUSIVE = Value - Math.Floor(Value);
        double u;
        u = OdtrsINCLUSIVE - 1d / 2d;
        double z00, z01, z10, z11, z20;
        z00 = y2 + y1;
        z01 = y2 - y1;
        z10 = y3 + y0;
        z11 = y3 - y0;
        z20 = z00 * 0.46567255120778489d + z10 * 0.034327297084296726d;
        double z31, z40, z41;
        z31 = z01 * 0.53743830753560162d + z11 * 0.15429462557307457d;
        z40 = z00 * -0.25194210134021744d + z10 * 0.25194744935939062d;
        z41 = z01 * -0.46896069955075126d + z11 * 0.15578800670302476d;
        double z50;
        z50 = z00 * 0.0098698833435986399d + z10 * -0.0098934001712650593d;
        double Result;
        Result = z41 + u * z50;
        Result = z40 + u * Result;
        Result = z31 + u * Result;
        Result = z20 + u * Result;
        return Result;
      }
    }

  }
}
