/*
 * Wraps a BASS stream with a chain of parametric EQ effects, one per band. SetBands removes any
 * effects it attached earlier, then attaches one per band and stores the handles in the same order
 * as the bands. SetBandGain relies on that order to update one band by index. CreateDefaultEQ
 * passes five preset bands through SetBands.
 */
using System.Collections.Generic;
using GalsaRix;
using static GalsaRix.Bass;

namespace AIAudioPlayer.Classes
{
    class BassEQ
    {
        int _stream;
        List<BASS_DX8_PARAMEQ> _bands;
        public List<BASS_DX8_PARAMEQ> Bands
        {
            get { return _bands; }
        }
        List<int> _bandHandle = new();

        public BassEQ(int parentStream)
        {
            _stream = parentStream;
        }

        public void SetBands(List<BASS_DX8_PARAMEQ> bands)
        {
            // Removing the earlier effects first keeps repeated calls from stacking extra EQ
            // stages on the stream.
            foreach (int oldHandle in _bandHandle)
                Bass.BASS_ChannelRemoveFX(_stream, oldHandle);
            _bandHandle.Clear();
            _bands = bands;

            int bandI = 0;
            foreach (BASS_DX8_PARAMEQ band in bands)
            {
                int fxHandle = Bass.BASS_ChannelSetFX(_stream, (BASSFXType)BASS_DEVICE_FX.BASS_DX8_PARAMEQ, 0);
                Bass.BASS_FXSetParameters(fxHandle, band);
                _bandHandle.Add(fxHandle);
                bandI++;
            }
        }

        public void SetBandGain(int bandI, float newGain)
        {
            // BASS_DX8_PARAMEQ is a struct, so the copy is edited and written back. bandI indexes
            // both lists, so SetBands must have run first.
            BASS_DX8_PARAMEQ band = _bands[bandI];
            band.fGain = newGain;
            _bands[bandI] = band;
            int fxHandle = _bandHandle[bandI];

            Bass.BASS_FXSetParameters(fxHandle, band);

        }

        public void CreateDefaultEQ()
        {

            // Gain is left at zero, so the default bands start flat until SetBandGain changes
            // them.
            BASS_DX8_PARAMEQ _band1 = new()
            {
                fCenter = 80.0f,
                fBandwidth = 14f
            };
            BASS_DX8_PARAMEQ _band2 = new()
            {
                fCenter = 500f,
                fBandwidth = 14f
            };
            BASS_DX8_PARAMEQ _band3 = new()
            {
                fCenter = 1000f,
                fBandwidth = 14f
            };
            BASS_DX8_PARAMEQ _band4 = new()
            {
                fCenter = 3200f,
                fBandwidth = 14f
            };
            BASS_DX8_PARAMEQ _band5 = new()
            {
                fCenter = 7000f,
                fBandwidth = 14f
            };

            SetBands(new()
            {
                _band1,
                _band2,
                _band3,
                _band4,
                _band5
            });

        }


    }
}
