/*
 * Bundles the background, foreground, arc and center-text colors, the start and sweep angles, the
 * circle ratio and optional center text settings that together describe one SkiaSharp donut
 * drawing; nothing is computed here.
 */
using SkiaSharp;

namespace DrateMex.Models
{
    public class DonutViewParameterModel
    {
        public SKColor DonutBackgroundColor { get; set; }
        public SKColor DonutForgroundColor { get; set; }
        public int RatioOfCircles { get; set; }
        public bool CenterTextRequire { get; set; }
        public float CenterTextSize { get; set; }
        public float StartAngle { get; set; }
        public float SweepAngle { get; set; }
        public SKColor ArcColor { get; set; }
        public string CenterText { get; set; }
        public SKColor CenterTextColor { get; set; }
    }
}
