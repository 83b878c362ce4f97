namespace NorbeRa
{
    /*
     * An interface that an object implements if it can render some text to a
     * graphics context provided by the client
     */
    public interface ITextToBitmap
    {
        /// <summary>
        /// Returns nothing; output goes only into the client's graphics context.
        /// </summary>
        void RenderText(string text);
    }
}
