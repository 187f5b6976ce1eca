/// <summary>
/// Rounds the printed QR size to a whole number of modules, so every module gets the same number
/// of pixels and none comes out ragged.
/// </summary>
public static class AdaptiveRasterizationHelper
{
    /// <summary>
    /// How many whole modules of <paramref name="moduleDots"/> pixels fit in
    /// <paramref name="sizePx"/> less the margin on both sides; at least 1.
    /// </summary>
    public static int SolveSquareLayoutMultiplier(int sizePx, int margin, int moduleDots) =>
        Math.Max(1, (sizePx - 2 * margin) / Math.Max(1, moduleDots));

    /// <summary>The side of the square: the multiplier's modules, no more than the size given.</summary>
    public static int SquareLayoutDimension(int sizePx, int multiplier, int moduleDots) =>
        Math.Min(sizePx, multiplier * Math.Max(1, moduleDots));

    /// <summary>
    /// The square layout's width, with the height scaled by the image's aspect ratio.
    /// </summary>
    public static (int TargetWidth, int TargetHeight) AutomaticAspectGeometry(
        int sizePx, int imageWidth, int imageHeight, int margin, int moduleDots, int multiplier)
    {
        var width = SquareLayoutDimension(sizePx, multiplier, moduleDots);
        var height = imageWidth > 0 ? (int)Math.Round((double)width * imageHeight / imageWidth) : width;
        return (width, height);
    }
}
