// Placeholder: the XNA stand-in applies no effect. SmackPackGame sets the parameters SketchThreshold,
// SketchBrightness, SketchJitter, SketchTexture, EdgeWidth, EdgeIntensity, ScreenResolution and
// NormalDepthTexture, and picks one of the techniques EdgeDetect, EdgeDetectMonoSketch,
// EdgeDetectColorSketch, MonoSketch and ColorSketch.
