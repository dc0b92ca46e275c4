namespace Lornetec.Docx.Layout.Model;

/// <summary>One entry in the picture-bullet table.</summary>
internal sealed record NumberingPictureBullet(
    ImageRef Image,
    double WidthPoints,
    double HeightPoints);
