using System;
using System.Collections.Generic;
using TestComData.Resources;

#region CardDataModel
namespace TestComData
{
    /// <summary>
    /// Represent a card data model holding the unique number read from card
    /// </summary>
    public class EltarelCardDataModel
    {
        /// <summary>
        /// Defaults to zero until a read from the card succeeds; a failed read leaves it at zero
        /// and fills ErrorMessage instead.
        /// </summary>
        public int EltarelUniqueNumber { get; set; }

        public string ErrorMessage { get; set; }

        public EltarelCardDataModel()
        {
            EltarelUniqueNumber = 0;
            ErrorMessage = "";
        }
    }

    /// <summary>
    /// Represent a duali card data model for retrieving all blocks from card
    /// </summary>
    public class CardDataModel
    {
        /// <summary>
        /// paper less or polling
        /// </summary>
        public Enums.DualiApplication ApplicationType { get; set; }

        public List<string> Barcodes { get; set; } //used only in paper less

        public string CustomerCode { get; set; }

        public string EmployeeId { get; set; } //used only in polling

        public string ErrorMessage { get; set; }

        /// <summary>
        /// yyyymmddhhmmss
        /// </summary>
        public DateTime LastAddRecordTime { get; set; }

        public int NumberOfRecords { get; set; }

        public string StoreName { get; set; }

        public CardDataModel()
        {
            StoreName = "";
            ApplicationType = Enums.DualiApplication.UNKNOWN;
            CustomerCode = "";
            LastAddRecordTime = DateTime.MinValue;
            NumberOfRecords = 0;
            // Starts as "0" rather than empty; only a polling card read replaces it, so paperless
            // and unknown cards keep "0".
            EmployeeId = "0";
            Barcodes = new List<string>();
            ErrorMessage = "";
        }
    }
}

#endregion
