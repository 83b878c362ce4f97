namespace NorbeRa.Backgrounds
{
    /*
     * Interface representing a background
     */
    public interface IBackground : IRenderable
    {

    }
}
