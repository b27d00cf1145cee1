using System;
using System.Linq;
using System.Text;
using TestComData.EventArguments;
using TestComData.Resources;

namespace TestComData
{
    /// <summary>
    /// Goal of this class is 
    /// 1. to help user make application detection easy
    /// 2. write/read customs model
    /// </summary>
    public class CardManager
    {
        #region BlockNumberDefinition
        /// <summary>
        /// نام فروشگاه
        /// </summary>
        private static readonly int StoreNameBlockNumber = 1;
        /// <summary>
        /// نوع برنامه کارت
        /// </summary>
        private static readonly int ApplicationTypeBlockNumber = 2;
        /// <summary>
        /// Block 3 is skipped because every fourth block (3, 7, 11, ...) holds the sector keys and
        /// cannot carry data.
        /// </summary>
        private static readonly int CustomerCodeBlockNumber = 4;
        /// <summary>
        /// زمان آخرین تغییرات تعداد دفترچه ها
        /// </summary>
        private static readonly int LastAddRecordTimeBlockNumber = 5;
        /// <summary>
        /// تعداد دفترچه های موجود روی کارت
        /// </summary>
        private static readonly int NumberOfRecordsBlockNumber = 6;
        /// <summary>
        /// شماره یکتا که همه کارت ها به آن شماره یکسان بوده و در بلاک 9 نگهداری میشود
        /// </summary>
        private static readonly int EltarelBlockNumber = 9;
        /// <summary>
        /// شماره کد پرسنلی یا کد عملکرد برای استفاده از صدا در کارت - بلاک 8
        /// </summary>
        private static readonly int EmployeeCodeBlockNumber = 8;
        #endregion

        /// <summary>
        /// Object of DualiWrapper class
        /// </summary>
        private DualiWrapperV2 duali;
        /// <summary>
        /// Thread for continuously checking for availability of card
        /// </summary>
        private System.Threading.Thread checkerThread;
        /// <summary>
        /// Sleep interval for checking thread
        /// </summary>
        private int sleepInterval;
        /// <summary>
        /// Shows whether card key will be changed or not
        /// </summary>
        private bool _changeKey;
        /// <summary>
        /// Indicates whether card is detected on reader or not
        /// </summary>
        private Status status;
        /// <summary>
        /// Guards the detection loop so that one detect-and-read pass runs at a time; callers can
        /// take the same lock to keep their own card access from interleaving with the loop.
        /// </summary>
        public object forLock;
        /// <summary>
        /// enums to indicate whether card is detected or not
        /// </summary>
        private enum Status : int
        {
            //Indicates there is no card on reader
            NOCARD = 0,
            //Indicates card is detected on reader
            CARDDETECTED = 1
        }

        /// <summary>
        /// Constructor using a string card key
        /// </summary>
        /// <param name="masterKey">card key</param>
        /// <param name="portNumber">comport number</param>
        /// <param name="threadCheckerEnable">thread checker for continouslying check availability of card</param>
        /// <param name="sleepTime">sleep between every read</param>
        public CardManager(string masterKey,
            bool changeKey,
            int portNumber = 100,
            int baudRate = 0,
            Boolean threadCheckerEnable = false,
            int sleepTime = 200)
        {
            forLock = new object();
            _changeKey = changeKey;

            duali = new DualiWrapperV2(masterKey);

            // Port numbers below 100 select a COM connection with the given baud rate; 100 and
            // above select USB, and the default of 100 means USB.
            if (portNumber < 100)
                duali.ConfigureComConnection(portNumber, baudRate);
            else
                duali.ConfigureUsbConnection(portNumber);
            duali.Connect();

            // The polling thread is started only when the connection succeeded, so no CardRemoved
            // or EltarelCard events are raised on a reader that failed to connect.
            if (threadCheckerEnable && duali.IsConnected())
                InitializeCheckerThread(sleepTime);
        }

        /// <summary>
        /// Constructor using a byte array card key
        /// </summary>
        /// <param name="masterKeyBytes">card key</param>
        /// <param name="portNumber">comport number</param>
        /// <param name="threadCheckerEnable">thread checker for continouslying check availability of card</param>
        /// <param name="sleepTime">sleep between every read</param>
        public CardManager(Byte[] masterKeyBytes,
            int portNumber = 100,
            int baudRate = 0,
            Boolean threadCheckerEnable = false,
            int sleepTime = 200)
        {
            forLock = new object();

            duali = new DualiWrapperV2(masterKeyBytes);

            if (portNumber < 100)
                duali.ConfigureComConnection(portNumber, baudRate);
            else
                duali.ConfigureUsbConnection(portNumber);
            duali.Connect();

            if (threadCheckerEnable && duali.IsConnected())
                InitializeCheckerThread(sleepTime);
        }

        /// <summary>
        /// Add single barcode in new record to card
        /// </summary>
        /// <param name="data"></param>
        /// <param name="errMsg"></param>
        /// <param name="withWarmup"></param>
        /// <returns></returns>
        public Boolean AddBarcode(String data, out String errMsg, Boolean withWarmup = true)
        {
            // Warm-up runs once here, so both calls below pass false and do not repeat it; the
            // withWarmup argument itself is not consulted.
            if (!duali.WarmUpProcess(out errMsg))
                return false;

            var num = ReadNumberOfRecords(out var ok, out errMsg, false);
            if (ok)
            {
                // The barcode is written before the count is raised. If the count write fails, the
                // barcode stays on the card but the stored count does not include it.
                if (!WriteBarcodeUsingSequenceNumber(num, data, out errMsg, false))
                    return false;
                if (!WriteNumberOfRecords(num + 1, out errMsg, false))
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if card is detected or not
        /// </summary>
        /// <returns></returns>
        public Boolean CardDetected()
        {
            return duali.WarmUpProcess(out var errmsg);
        }

        /// <summary>
        /// Contnuously Check for detecting card and generate event
        /// </summary>
        public void CheckLoop()
        {
            while (true)
            {
                lock (forLock)
                {
                    // Events fire only on a change of state. While a card stays on the reader it
                    // is read only once, and removal is reported only after a detection.
                    if (CardDetected())
                    {
                        if (status == Status.NOCARD)
                        {
                            status = Status.CARDDETECTED;

                            var cardDataModel = ReadEltarelModelFromCard(out var ok, out var errorMessage);
                            if (!ok)
                                OnEltarelCard(new EltarelCardEventArgs
                                {
                                    cardDataModel = new EltarelCardDataModel
                                    {
                                        ErrorMessage = errorMessage

                                    }

                                });
                            else
                                OnEltarelCard(new EltarelCardEventArgs
                                {
                                    cardDataModel = cardDataModel
                                });
                        }
                    }
                    else
                    {
                        if (status == Status.CARDDETECTED)
                        {
                            status = Status.NOCARD;
                            OnCardRemoved(EventArgs.Empty);
                        }
                    }
                }
                // Sleeps outside the lock so that other callers can take forLock between polls.
                System.Threading.Thread.Sleep(sleepInterval);
            }
        }

        /// <summary>
        /// change card key
        /// </summary>
        public void ChangeCardKey(string oldkey, string newKey, out bool ok, out string errMsg)
        {
            ok = true;
            errMsg = "";
            if (CardDetected())
            {
                ok = duali.WarmUpProcess(out errMsg);
                if (ok)
                {
                    // A block number other than zero changes only the key of EltarelBlockNumber's
                    // sector, not all sectors.
                    ok = ResetAllAKeys(oldkey, newKey, EltarelBlockNumber, out errMsg);
                }
            }
            else
            {
                ok = false;
                errMsg = Messages.No_Card_Detected;
            }
        }

        /// <summary>
        /// Clear card for storeName, applicationType and customerCode
        /// </summary>
        /// <returns></returns>
        public Boolean
            ClearCard(String storeName,
            Enums.DualiApplication applicationType,
            out String errMsg,
            String customerCode = "")
        {
            CardDataModel cardDataModel = new CardDataModel();
            cardDataModel.StoreName = storeName;
            cardDataModel.ApplicationType = applicationType;
            cardDataModel.CustomerCode = customerCode;

            if (WriteModelToCard(cardDataModel, out errMsg))
                return true;
            return false;
        }

        /// <summary>
        /// Convert hex string to byte array
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private byte[] GetByteArrayFromString(string str)
        {
            // Two hex characters make one byte, for example "A1B2" gives { 0xA1, 0xB2 }. An odd
            // length makes Substring(i, 2) throw on the last character.
            var arrLength = (int)Math.Ceiling(((double)str.Length) / 2);
            var result = new byte[arrLength];

            var s = "";
            for (int i = 0; i < str.Length; i += 2)
            {
                s = str.Substring(i, 2);
                result[i / 2] = Convert.ToByte(s, 16);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the card cannot be read; otherwise returns true when more than
        /// threshold has passed since the stored last add record time.
        /// </summary>
        public bool? HasThresholdExpired(DateTime referenceTime, TimeSpan threshold, out string errMsg)
        {
            var lastAddRecordTime = ReadLastAddRecordTime(out var ok, out errMsg, true);
            if (!ok)
                return null;
            else
            {
                return HasThresholdExpiredWithoutReadingCard(referenceTime, lastAddRecordTime, threshold);
            }
        }

        public bool HasThresholdExpiredWithoutReadingCard(DateTime referenceTime, DateTime lastAddRecordTime, TimeSpan threshold)
        {
            // An exact match to the threshold does not count as expired, and a stored time later
            // than referenceTime gives a negative difference and false.
            var diff = (referenceTime - lastAddRecordTime);
            if (diff > threshold)
                return true;
            return false;
        }

        /// <summary>
        /// initialize and start checker thread
        /// </summary>
        /// <param name="sleepTime"></param>
        private void InitializeCheckerThread(Int32 sleepTime)
        {
            status = Status.NOCARD;
            sleepInterval = sleepTime;
            // Runs as a background thread, so the endless CheckLoop does not keep the process
            // alive on exit.
            checkerThread = new System.Threading.Thread(() => CheckLoop())
            {
                IsBackground = true,
                Name = "Duali Checker Thread"
            };
            checkerThread.Start();
        }

        public Boolean IsConnected()
        {
            return duali.IsConnected();
        }

        #region Events
        /// <summary>
        /// A card with the model type is detected on reader 
        /// </summary>
        public event EventHandler<CardEventArgs> Card;
        public event EventHandler<EltarelCardEventArgs> EltarelCard;

        /// <summary>
        /// Card is removed from reader
        /// </summary>
        public event EventHandler CardRemoved;

        /// <summary>
        /// A card with the model type is detected on reader
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCard(CardEventArgs e)
        {
            EventHandler<CardEventArgs> handler = Card;
            handler?.Invoke(this, e);
        }

        protected virtual void OnEltarelCard(EltarelCardEventArgs e)
        {
            EventHandler<EltarelCardEventArgs> handler = EltarelCard;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Card is removed from reader
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCardRemoved(EventArgs e)
        {
            EventHandler handler = CardRemoved;
            handler?.Invoke(this, e);
        }

        #endregion

        #region Dependents
        /// <summary>
        /// Read application type
        /// </summary>
        /// <returns></returns>
        public Enums.DualiApplication ReadApplicationType(out bool ok,
            out string errMsg,
            bool withWarmup = true)
        {
            var returnValue = Enums.DualiApplication.UNKNOWN;
            {
                ok = true;
                // The block holds a number: 101 means polling and 102 means paperless. Any other
                // value gives UNKNOWN with ok still true, so only a failed read sets ok to false.
                if (duali.Read(ApplicationTypeBlockNumber, "", out int hex, out errMsg, withWarmup))
                {
                    switch (hex)
                    {
                        case 101:
                            {
                                returnValue = Enums.DualiApplication.POLLING;
                                break;
                            }
                        case 102:
                            {
                                returnValue = Enums.DualiApplication.PAPERLESS;
                                break;
                            }
                    }
                    return returnValue;
                }

                ok = false;
                return returnValue;
            }
        }

        /// <summary>
        /// Read eltarel unique Number
        /// </summary>
        /// <returns></returns>
        public int? ReadEltarelUniqueNumber(out bool ok,
            out string errMsg,
            bool withWarmup = true)
        {
            bool detectOk;
            int? returnValue = null;
            ok = false;
            detectOk = duali.Read(EltarelBlockNumber, "", out int hex, out errMsg, withWarmup);

            if (detectOk)
            {
                returnValue = hex;
                ok = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Read information from block specified by the block Number
        /// of 16-byte barcode
        /// </summary>
        /// <param name="blockNumber"></param>
        /// <returns></returns>
        public String ReadBarcodeUsingBlockNumber(Int32 blockNumber,
            out bool ok,
            out String errMsg,
            Boolean withWarmup = true)
        {
            // Barcodes live from block 8 upward and never in a key block. Block 7 is rejected by
            // the first test and block 11 by the second.
            if ((blockNumber < 8) || (blockNumber % 4 == 3))
            {
                ok = false;
                errMsg = Messages.Wrong_Barcode_Block_Number;
                return "";
            }

            String result = "";
            ok = true;
            if (!duali.Read(blockNumber, "", out result, out errMsg, withWarmup, ' '))
            {
                ok = false;
            }
            return result;
        }

        /// <summary>
        /// Read specified barcode from card by using sequence number
        /// </summary>
        /// <param name="sequenceNumber">start from 0</param>
        /// <param name="warmUp"></param>
        /// <returns></returns>
        public String ReadBarcodeUsingSequenceNumber(Int32 sequenceNumber,
            out bool ok,
            out String errMsg,
            Boolean withWarmup = true)
        {
            return ReadBarcodeUsingBlockNumber(BarcodeBlockNumber(sequenceNumber), out ok, out errMsg, withWarmup);
        }

        /// <summary>
        /// Three data blocks per four-block sector from block 8, less block 9, which holds the
        /// unique number. For example, sequence 0 maps to block 8, 1 to 10, 2 to 12, and 4 to 14.
        /// </summary>
        private int BarcodeBlockNumber(Int32 sequenceNumber)
        {
            int startBlock = 8;
            int slot = sequenceNumber < 1 ? sequenceNumber : sequenceNumber + 1;
            return startBlock + 4 * (slot / 3) + (slot % 3);
        }

        /// <summary>
        /// Read block specified by the block Number
        /// </summary>
        /// <param name="blockNumber"></param>
        /// <returns></returns>
        public String ReadBlockAsString(Int32 blockNumber, out bool ok,
            out String errMsg,
            Boolean withWarmup = true)
        {
            String result = "";
            ok = duali.Read(blockNumber, "", out result, out errMsg, withWarmup, ' ');
            return result;
        }

        /// <summary>
        /// Read customerCode
        /// </summary>
        /// <returns></returns>
        public String ReadCustomerCode(out bool ok,
            out String errMsg,
            Boolean withWarmup = true)
        {
            String result = "";
            ok = true;
            if (!duali.Read(CustomerCodeBlockNumber, "", out result, out errMsg, withWarmup, ' '))
            {
                ok = false;
            }
            return result;
        }

        /// <summary>
        /// Read EmployeeCode as Unicode
        /// </summary>
        /// <param name="blockNumber"></param>
        /// <returns></returns>
        public String ReadEmployeeCodeAsUnicode(Int32 blockNumber,
            out bool ok,
            out String errMsg,
            Boolean withWarmpup = true)
        {
            errMsg = "";
            ok = true;
            if (duali.Read(blockNumber, "", out string employeeId, out errMsg, withWarmpup, ' '))
            {
                // Encodes the string as ASCII and then converts it to UTF-16. Characters outside
                // ASCII become '?' on the first step, so the result contains only ASCII
                // characters.
                byte[] asciiBytes = System.Text.Encoding.ASCII.GetBytes(employeeId);
                byte[] unicodeBytes = System.Text.Encoding.Convert(System.Text.Encoding.ASCII, System.Text.Encoding.Unicode, asciiBytes);
                return System.Text.Encoding.Unicode.GetString(unicodeBytes);
            }
            else
            {
                ok = false;
                return null;
            }
        }

        /// <summary>
        /// Read last add recod time
        /// </summary>
        /// <returns></returns>
        public DateTime ReadLastAddRecordTime(out bool ok,
            out String errMsg,
            Boolean withWarmup = true)
        {
            DateTime returnValue;
            String strValue = "";
            ok = true;
            if (duali.Read(LastAddRecordTimeBlockNumber, "", out strValue, out errMsg, withWarmup, ' '))
            {
                // Expects the first 14 characters as yyyyMMddHHmmss, for example "20240131235959".
                // A shorter or non-numeric block value, such as a blank card's, sets ok to false.
                try
                {
                    int year = int.Parse(strValue.Substring(0, 4));
                    int month = int.Parse(strValue.Substring(4, 2));
                    int day = int.Parse(strValue.Substring(6, 2));
                    int hour = int.Parse(strValue.Substring(8, 2));
                    int minute = int.Parse(strValue.Substring(10, 2));
                    int second = int.Parse(strValue.Substring(12, 2));

                    returnValue = new DateTime(year, month, day, hour, minute, second);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentOutOfRangeException)
                {
                    ok = false;
                    errMsg = Messages.Invalid_Data;
                    returnValue = DateTime.MinValue;
                }
            }
            else
            {
                ok = false;
                returnValue = DateTime.MinValue;
            }

            return returnValue;
        }

        /// <summary>
        /// Read eltarel model from card
        /// </summary>
        /// <returns></returns>
        public EltarelCardDataModel ReadEltarelModelFromCard(out bool ok,
            out String errMsg)
        {
            EltarelCardDataModel model = new EltarelCardDataModel();
            ok = true;
            errMsg = "";
            if (!CardDetected())
            {
                ok = false;
                errMsg = Messages.No_Card_Detected;
                return null;
            }

            ok = duali.WarmUpProcess(out errMsg);
            if (!ok)
                return null;
            // Unwrapping the nullable gives 0 on a failed read, but the check below returns null
            // in that case anyway.
            model.EltarelUniqueNumber = ReadEltarelUniqueNumber(out ok, out errMsg, false) ?? default(int);
            if (!ok)
            {
                return null;
            }
            return model;
        }

        /// <summary>
        /// Read model from card
        /// </summary>
        /// <returns></returns>
        public CardDataModel ReadModelFromCard(out bool ok,
            out String errMsg)
        {
            CardDataModel model = new CardDataModel();
            ok = true;
            errMsg = "";
            if (!CardDetected())
            {
                ok = false;
                errMsg = Messages.No_Card_Detected;
                return null;
            }

            ok = duali.WarmUpProcess(out errMsg);
            if (!ok)
                return null;
            Enums.DualiApplication appType = ReadApplicationType(out ok, out errMsg, false);
            if (!ok)
            {
                return null;
            }

            // An unknown or unset card returns an otherwise default model with ok true, so callers
            // must check ApplicationType rather than ok alone.
            if (appType != Enums.DualiApplication.PAPERLESS &&
                appType != Enums.DualiApplication.POLLING)
            {
                model.ApplicationType = Enums.DualiApplication.UNKNOWN;
                return model;
            }
            model.ApplicationType = appType;

            String storeName = ReadStoreName(out ok, out errMsg, false);
            if (ok)
            {
                model.StoreName = storeName;
            }
            else
            {
                return null;
            }

            String customerCode = ReadCustomerCode(out ok, out errMsg, false);
            if (ok)
            {
                model.CustomerCode = customerCode;
            }
            else
            {
                return null;
            }

            DateTime lastAddRecordTime = ReadLastAddRecordTime(out ok, out errMsg, false);
            if (ok)
            {
                model.LastAddRecordTime = lastAddRecordTime;
            }
            else
            {
                return null;
            }

            int numOfRecords = ReadNumberOfRecords(out ok, out errMsg, false);
            if (ok)
            {
                model.NumberOfRecords = numOfRecords;
            }
            else
            {
                return null;
            }

            if (model.ApplicationType == Enums.DualiApplication.PAPERLESS)
            {
                String barcode = "";
                int i = 0;
                // The barcode count comes from the card, so a corrupted count can drive reads into
                // key-block positions; those are skipped by the sequence mapping only up to the
                // card's block range.
                while (i < numOfRecords)
                {
                    barcode = ReadBarcodeUsingSequenceNumber(i, out ok, out errMsg, false);
                    if (ok)
                    {
                        model.Barcodes.Add(barcode);
                        ++i;
                    } else {
                        return null;
                    }
                }
            }

            if (model.ApplicationType == Enums.DualiApplication.POLLING)
            {
                string employeeId = "";
                employeeId = ReadEmployeeCodeAsUnicode(EmployeeCodeBlockNumber, out ok, out errMsg, false);
                if (!ok)
                {
                    return null;
                }
                model.EmployeeId = employeeId;
            }
            return model;
        }

        /// <summary>
        /// Read number of records
        /// </summary>
        /// <returns></returns>
        public Int32 ReadNumberOfRecords(out bool ok,
            out String errMsg,
            Boolean withWarmup = true)
        {
            int returnValue = 0;
            ok = true;
            if (!duali.Read(NumberOfRecordsBlockNumber, "", out returnValue, out errMsg, withWarmup))
            {
                ok = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Read storeName
        /// </summary>
        /// <returns></returns>
        public String ReadStoreName(out bool ok,
            out String errMsg,
            Boolean withWarmup = true)
        {
            String result = "";
            ok = true;
            if (!duali.Read(StoreNameBlockNumber, "", out result, out errMsg, withWarmup, ' '))
            {
                ok = false;
            }
            return result;
        }

        /// <summary>
        /// Reset all of a keys for user(card) data blocks
        /// </summary>
        /// <param name="oldKey"></param>
        /// <param name="newKey"></param>
        /// <returns></returns>
        public bool ResetAllAKeys(String oldKey, String newKey, int blockNo, out string errMsg)
        {
            int i;
            var result = false;
            errMsg = "";
            var newKeyIsClassic = true;
            var oldKeyIsClassic = true;
            byte[] oldKeyBytes = null, newKeyBytes = null;

            // A "0x" prefix marks a key given as hex bytes; without it the string overload of
            // ChangeKey is used.
            if (oldKey.StartsWith("0x"))
            {
                oldKeyIsClassic = false;
                oldKeyBytes = GetByteArrayFromString(oldKey.Substring(2));
            }

            if (newKey.StartsWith("0x"))
            {
                newKeyIsClassic = false;
                newKeyBytes = GetByteArrayFromString(newKey.Substring(2));
            }

            if (!oldKeyIsClassic)
            {
                if (blockNo == 0)
                {
                    // Blocks 3, 7, ..., 63 are the sector trailers of a 64-block layout. A blockNo
                    // of 0 changes every sector; any other value changes only
                    // EltarelBlockNumber's sector.
                    for (i = 3; i < 64; i += 4)
                    {
                        if (newKeyIsClassic)
                        {
                            if (!duali.ChangeKey(i, oldKeyBytes, newKey, out errMsg, true))
                            {
                                errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {i}\r\n{errMsg}";
                                break;
                            }
                            else
                                continue;
                        }

                        if (!duali.ChangeKey(i, oldKeyBytes, newKeyBytes, out errMsg, true))
                        {
                            errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {i}\r\n{errMsg}";
                            break;
                        }
                    }

                    // The loop leaves i at 67 when every trailer succeeds; a break leaves i at
                    // most 63, so this gives false on the first failure. Sectors changed before
                    // the failure keep the new key.
                    result = i > 63;
                }
                else
                {
                    if (newKeyIsClassic)
                    {
                        if (!duali.ChangeKey(EltarelBlockNumber, oldKeyBytes, newKey, out errMsg, true))
                        {
                            errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {EltarelBlockNumber}\r\n{errMsg}";
                            return false;
                        }
                    }
                    else
                    if (!duali.ChangeKey(EltarelBlockNumber, oldKeyBytes, newKeyBytes, out errMsg, true))
                    {
                        errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {EltarelBlockNumber}\r\n{errMsg}";
                        return false;
                    }
                    return true;
                }
            }
            else
            {
                if (blockNo == 0)
                {
                    for (i = 3; i < 64; i += 4)
                    {
                        if (newKeyIsClassic)
                        {
                            if (!duali.ChangeKey(i, oldKey, newKey, out errMsg, true))
                            {
                                errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {i}\r\n{errMsg}";
                                break;
                            }
                            else
                                continue;
                        }

                        if (!duali.ChangeKey(i, oldKey, newKeyBytes, out errMsg, true))
                        {
                            errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {i}\r\n{errMsg}";
                            break;
                        }
                    }
                    result = i > 63;
                }
                else
                {
                    if (newKeyIsClassic)
                    {
                        if (!duali.ChangeKey(EltarelBlockNumber, oldKey, newKey, out errMsg, true))
                        {
                            errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {EltarelBlockNumber}\r\n{errMsg}";
                            return false;
                        }
                    }
                    else
                    if (!duali.ChangeKey(EltarelBlockNumber, oldKey, newKeyBytes, out errMsg, true))
                    {
                        errMsg = $"{Messages.Key_Set_Failed_For_Block_Number} {EltarelBlockNumber}\r\n{errMsg}";
                        return false;
                    }
                    return true;
                }
            }
            return result;
        }

        public Boolean SetMasterKey(String masterKey)
        {
            return duali.SetMasterKey(masterKey);
        }

        public Boolean SetMasterKey(Byte[] masterKey)
        {
            return duali.SetMasterKey(masterKey);
        }
        /// <summary>
        /// write application type
        /// </summary>
        /// <returns></returns>
        public Boolean WriteApplicationType(Enums.DualiApplication applicationType,
            out String errMsg,
            Boolean withWarmup = true)
        {
            return (duali.Write(ApplicationTypeBlockNumber, "",
                (Int32)applicationType, out errMsg, withWarmup));
        }

        /// <summary>
        /// write unique ELTAREL Numberr
        /// </summary>
        /// <returns></returns>
        public Boolean WriteUniqueNumber(int uniqueNumber,
            out String errMsg,
            Boolean withWarmup = true)
        {
            return (duali.Write(EltarelBlockNumber, "",
                 uniqueNumber, out errMsg, withWarmup));
        }

        /// <summary>
        /// Write 16-byte barcode using block number
        /// </summary>
        /// <param name="blockNumber">
        /// number of block to write data in it, should be at least 8 and not a key block</param>
        /// <param name="data"></param>
        /// <param name="warmUp"></param>
        /// <returns></returns>
        public Boolean WriteBarcodeUsingBlockNumber(Int32 blockNumber,
            String data,
            out String errMsg,
            Boolean withWarmup = true)
        {
            if ((blockNumber < 8) || (blockNumber % 4 == 3))
            {
                errMsg = Messages.Wrong_Barcode_Block_Number;
                return false;
            }

            return (duali.Write(blockNumber, "", data, out errMsg, withWarmup, ' '));
        }

        /// <summary>
        /// Write specified barcode to card using sequence number
        /// </summary>
        /// <param name="sequenceNumber">start from 0</param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Boolean WriteBarcodeUsingSequenceNumber(Int32 sequenceNumber,
            String data,
            out String errMsg,
            Boolean withWarmup = true)
        {
            return WriteBarcodeUsingBlockNumber(BarcodeBlockNumber(sequenceNumber), data, out errMsg, withWarmup);
        }

        /// <summary>
        /// write customerCode
        /// </summary>
        /// <returns></returns>
        public Boolean WriteCustomerCode(String customerCode, out String errMsg, Boolean withWarmup = true)
        {
            return (duali.Write(CustomerCodeBlockNumber, "",
                 customerCode, out errMsg, withWarmup, ' '));
        }

        /// <summary>
        /// Write EmployeeId as ascii
        /// </summary>
        /// <param name="blockNumber"></param>
        /// <param name="code"></param>
        /// <param name="withWarmpup"></param>
        /// <returns></returns>
        public Boolean WriteEmployeeIdAsAscii(Int32 blockNumber,
            String code, out String errMsg,
            Boolean withWarmpup = true)
        {
            errMsg = "";
            if (!duali.Write(blockNumber, "",
                code, out errMsg, withWarmpup, ' '))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write LastAddRecordTime
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public Boolean WriteLastAddRecordTime(DateTime dateTime,
            out String errMsg,
            Boolean withWarmup = true)
        {
            string dtString;
            String year = (dateTime.Year).ToString().PadLeft(4, '0');
            String month = (dateTime.Month).ToString().PadLeft(2, '0');
            String day = (dateTime.Day).ToString().PadLeft(2, '0');

            String hour = (dateTime.Hour).ToString().PadLeft(2, '0');
            String minute = (dateTime.Minute).ToString().PadLeft(2, '0');
            String second = (dateTime.Second).ToString().PadLeft(2, '0');

            dtString = year + month + day + hour + minute + second;
            return duali.Write(LastAddRecordTimeBlockNumber, "", dtString, out errMsg, withWarmup, ' ');
        }

        /// <summary>
        /// Write dualiDataModel to card
        /// </summary>
        /// <returns></returns>
        public Boolean WriteModelToCard(CardDataModel model, out String errMsg)
        {
            // Rejects the model before touching the card when the count and the list disagree, so
            // the barcode loop never indexes past the end of the list.
            if (model.NumberOfRecords != model.Barcodes.Count)
            {
                errMsg = $"{Messages.Barcodes_length} {model.Barcodes.Count}\r\n{Messages.Number_Of_Records} {model.NumberOfRecords}";
                return false;
            }

            if (!CardDetected())
            {
                errMsg = Messages.No_Card_Detected;
                return false;
            }

            if (duali.WarmUpProcess(out errMsg) == false)
                return false;

            // Fields are written one by one with no rollback. A failure part way leaves the card
            // with a mix of new and old values.
            if (!WriteStoreName(model.StoreName, out errMsg, false))
                return false;
            if (!WriteApplicationType(model.ApplicationType, out errMsg, false))
                return false;
            if (!WriteCustomerCode(model.CustomerCode, out errMsg, false))
                return false;
            if (!WriteLastAddRecordTime(model.LastAddRecordTime, out errMsg, false))
                return false;

            if (model.ApplicationType == Enums.DualiApplication.PAPERLESS)
            {
                int i = 0;
                while (i < model.NumberOfRecords)
                {
                    if (!WriteBarcodeUsingSequenceNumber(i, model.Barcodes[i], out errMsg, false))
                    {
                        return false;
                    }
                    else
                    {
                        ++i;
                    }
                }
                // For paperless cards the count is written after all barcodes, so a card whose
                // barcode writes fail keeps its old count.
                if (!WriteNumberOfRecords(model.NumberOfRecords, out errMsg, false))
                {
                    return false;
                }
            }

            if (model.ApplicationType == Enums.DualiApplication.POLLING)
            {
                // Polling cards store NumberOfRecords without any barcodes. ClearCard passes 0
                // here, and for a polling card it also writes the default "0" as the employee
                // code.
                if (!WriteNumberOfRecords(model.NumberOfRecords, out errMsg, false))
                {
                    return false;
                }
                if (!WriteEmployeeIdAsAscii(EmployeeCodeBlockNumber, model.EmployeeId, out errMsg, false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// write Number of records
        /// </summary>
        /// <returns></returns>
        public Boolean WriteNumberOfRecords(int numOfRecords, out String errMsg, Boolean withWarmup = true)
        {
            return (duali.Write(NumberOfRecordsBlockNumber, "",
                numOfRecords, out errMsg, withWarmup));
        }

        /// <summary>
        /// write storeName
        /// </summary>
        /// <returns></returns>
        public Boolean WriteStoreName(String storeName, out String errMsg, Boolean withWarmup = true)
        {
            return (duali.Write(StoreNameBlockNumber, "",
                 storeName, out errMsg, withWarmup, ' '));
        }
        #endregion
    }
}
