/*
 * Something drawn over output that can be switched on or off and has a Guid identity.
 */
using NorbeRa.Configuration;

namespace NorbeRa.Overlays
{
    using System;

    public interface IOverlay : IRenderable
    {
        bool Enabled { get; set; }
        Guid ID { get; }
    }
}
