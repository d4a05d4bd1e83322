/*
 * Declares the enumerations that select post-processing options, among them injection point,
 * tonemapper, ambient occlusion mode and quality, vignette mode, grading mode, debug overlays and
 * kernel size.
 */
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent
    {
        BeforeTransparent,
        BeforeStack,
        AfterStack
    }

    /// <summary>
    /// None is 0, so an unset field of this type holds None.
    /// </summary>
    public enum Tonemapper
    {
        None,
        Neutral,
        ACES,
        Custom
    }

    public enum AmbientOcclusionMode
    {
        ScalableAmbientObscurance,
        MultiScaleVolumetricObscurance
    }

    public enum ColorBlindnessType
    {
        Deuteranopia,
        Protanopia,
        Tritanopia
    }

    // Texture-driven parameter defaults
    [Serializable]
    public enum TextureParameterDefault
    {
        None,
        Black,
        White,
        Transparent,
        Lut2D
    }

    /// <summary>
    /// Serializable lets the chosen mode be stored with serialized data.
    /// </summary>
    [Serializable]
    public enum VignetteMode
    {
        Classic,
        Masked
    }

    /// <summary>
    /// Values run 0 (Lowest) to 4 (Ultra) in listing order, so numeric comparisons follow that
    /// order.
    /// </summary>
    public enum AmbientOcclusionQuality
    {
        Lowest,
        Low,
        Medium,
        High,
        Ultra
    }

    public enum EyeAdaptation
    {
        Progressive,
        Fixed
    }

    public enum GradingMode
    {
        LowDefinitionRange,
        HighDefinitionRange,
        External
    }

    public enum MonitorType
    {
        LightMeter,
        Histogram,
        Waveform,
        Vectorscope
    }

    /// <summary>
    /// No values are given, so each member's number is its position: None is 0, DepthOfField is 10.
    /// </summary>
    public enum DebugOverlay
    {
        None,
        Depth,
        Normals,
        MotionVectors,
        NANTracker,
        ColorBlindnessSimulation,
        _,
        AmbientOcclusion,
        BloomBuffer,
        BloomThreshold,
        DepthOfField
    }

    public enum ScreenSpaceReflectionResolution
    {
        Downsampled,
        FullSize,
        Supersampled
    }

    public enum KernelSize
    {
        Small,
        Medium,
        Large,
        VeryLarge
    }
}
