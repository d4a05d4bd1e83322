// Stand-in for the HBAO ambient-occlusion effect (HBAO, HBAO_Core): a component that keeps its settings and draws nothing.
using UnityEngine;

public class HBAO_Core : MonoBehaviour
{
    public enum Preset { FastestPerformance, FastPerformance, Normal, HighQuality, HighestQuality }

    public struct AOSettings
    {
        public float maxDistance;
        public float intensity;
    }

    public AOSettings aoSettings;
    public Preset preset { get; private set; } = Preset.Normal;

    public void ApplyPreset(Preset preset) => this.preset = preset;
}

public class HBAO : HBAO_Core { }
