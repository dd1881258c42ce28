/*
 * Mask of conditions that start waveform and envelope recording. The first four use bits 0 to 3
 * and the rest use bits 4 to 7, so every member is a distinct single bit.
 */
using System;

namespace Melnoro.IKPBasis.Interfaces
{
    [Flags]
    public enum CAN_MaskRecordingWaveformsAndEnvelopes
    {
        None = 0,
        OnRelativeDeviationExceeded = 1 << 0,

        /// <summary> При пересечении порога предупреждения </summary>
        OnCrossingWarningThreshold = 1 << 1,

        OnCrossingEmergencyThreshold = 1 << 2,

        OnStateChangesTS = 1 << 3,
        RelativeDeviationIsExceeded = 16,
        TSStateHasChanged = 32,
        ThresholdCrossingWarning = 64,
        UrgentsThresholdCrossing = 128,
    }
}
