/*
 * Lists the modes used by the gate, scope, waveform, annotation, peak and thickness drawing code.
 */
using System;

namespace nsCyvaBex
{
    public enum ALGateMouseMode { Resize, Threshold, Move, ThresholdMove, StandardXLocation, StandardYLocation }
    public enum ALScopeMouseMode { None, Zoom, Pan, Gates, RegionZoomX }
    /// <summary>
    /// StandardWaveform and ArbitraryZoom share Normal's value, so code cannot tell the three
    /// apart, and switch cases for them would collide.
    /// </summary>
    public enum ALWaveformDisplayMode { Normal, FitPoints, FullWaveform, Rectified, Ghosted, StandardWaveform = Normal, ArbitraryZoom = Normal }
    public enum ALAnnotationMode { All, Selected, None, Always = All }
    public enum ALPeakMode { Absolute, RisingEdgeCrossing, FallingEdgeCrossing, Data}
    public enum ALThicknessDrawingMode { AbsolutePeak, PositivePeak, NegativePeak, RisingEdge, FallingEdge }
    public enum eDisplayMode { Single, All_Same, All_Own }
}
