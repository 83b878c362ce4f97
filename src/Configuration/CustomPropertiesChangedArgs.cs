using System;

namespace NorbeRa.Configuration
{
    /// <summary>
    /// Custom arguments for the event fired when configuration properties change
    /// </summary>
    public class CustomPropertiesChangedArgs : EventArgs
    {
    }
}
