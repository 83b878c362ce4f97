/*
 * Chooses between a solid colour and a picture for a background.
 */
namespace NorbeRa.Configuration
{
    public enum BackgroundType
    {
        SolidColour,
        Picture
    }
}
