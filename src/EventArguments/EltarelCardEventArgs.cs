using System;

namespace TestComData.EventArguments
{
    /// <summary>
    /// Raised by CardManager.EltarelCard with the unique number read from a presented card, or
    /// with the error that stopped the read
    /// </summary>
    public class EltarelCardEventArgs : EventArgs
    {
        public EltarelCardDataModel cardDataModel { get; set; }
    }
}
