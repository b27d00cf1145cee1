using System;

namespace TestComData.EventArguments
{
    /// <summary>
    /// Raised by CardManager.Card when a card with the model type is detected on the reader
    /// </summary>
    public class CardEventArgs : EventArgs
    {
    }
}
