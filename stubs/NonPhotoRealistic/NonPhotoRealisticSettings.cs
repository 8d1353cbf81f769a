// Replacement for the NonPhotoRealistic sample code (outside code that can't be had), written from its
// callers: the postprocess presets a level picks by its "postprocess" number.
namespace NonPhotoRealistic
{
    public class NonPhotoRealisticSettings
    {
        public readonly bool EnableEdgeDetect, EnableSketch, SketchInColor;
        public readonly float SketchThreshold, SketchBrightness, EdgeWidth, EdgeIntensity;

        NonPhotoRealisticSettings(bool enableEdgeDetect, float edgeWidth, float edgeIntensity,
            bool enableSketch, bool sketchInColor, float sketchThreshold, float sketchBrightness)
        {
            EnableEdgeDetect = enableEdgeDetect;
            EdgeWidth = edgeWidth;
            EdgeIntensity = edgeIntensity;
            EnableSketch = enableSketch;
            SketchInColor = sketchInColor;
            SketchThreshold = sketchThreshold;
            SketchBrightness = sketchBrightness;
        }

        // 0 plain, 1 edges only, 2 edges with a mono sketch, 3 edges with a colour sketch,
        // 4 mono sketch alone, 5 colour sketch alone.
        public static NonPhotoRealisticSettings[] PresetSettings =
        {
            new NonPhotoRealisticSettings(false, 0, 0, false, false, 0, 0),
            new NonPhotoRealisticSettings(true, 1, 1, false, false, 0, 0),
            new NonPhotoRealisticSettings(true, 1, 0.5f, true, false, 0.2f, 0.3f),
            new NonPhotoRealisticSettings(true, 1.5f, 1, true, true, 0.1f, 0.4f),
            new NonPhotoRealisticSettings(false, 0, 0, true, false, 0.3f, 0.5f),
            new NonPhotoRealisticSettings(false, 0, 0, true, true, 0.2f, 0.3f),
        };
    }
}
