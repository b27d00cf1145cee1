/*
 * Reads and writes 16-byte card blocks, as text or as integers, and changes a sector's key, all
 * through the reader's LowLevelAPI calls. A Configure method chooses the port and Connect opens it
 * and sets the connected flag. Every Read, Write and ChangeKey then checks its arguments and that
 * flag, optionally runs WarmUpProcess (request, anticollision, select), authenticates with key A
 * and finally reads or writes the block. A null key argument falls back to masterKeyBytes, which
 * defaults to six 0xFF bytes; Disconnect and Dispose both release the port through FreeResources.
 */
using System;
using System.Text;

namespace TestComData
{
    public class DualiWrapperV2 : IDisposable
    {
        /// <summary>
        /// Set only by a successful Connect and cleared only by FreeResources; Read, Write and
        /// ChangeKey refuse to touch the card while it is false.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Port number passed as the first argument of every LowLevelAPI call; starts at 100, is
        /// set by the Configure methods and is reset to 0 by FreeResources.
        /// </summary>
        int PORT;
        /// <summary>
        /// Passed with PORT to DE_InitPort in Connect; starts at 0 and only ConfigureComConnection
        /// changes it.
        /// </summary>
        int baudRate;
        /// <summary>
        /// Six-byte key used whenever a key argument is null; the constructor and SetMasterKey only
        /// ever store a six-byte array here.
        /// </summary>
        byte[] masterKeyBytes;

        #region constructor
        /// <summary>
        /// A null or empty string becomes a null array and so selects the six-0xFF default; any
        /// other string converts one byte per character and must be exactly six characters, e.g.
        /// "123456", or the other constructor throws.
        /// </summary>
        public DualiWrapperV2(string key) : this(string.IsNullOrEmpty(key) ? null : Encoding.ASCII.GetBytes(key)) { }

        /// <summary>
        /// Copies a non-null key, so later changes to the caller's array do not reach
        /// masterKeyBytes; any length other than six throws InvalidOperationException with the
        /// actual length in the message.
        /// </summary>
        public DualiWrapperV2(byte[] keyBytes)
        {
            PORT = 100;
            baudRate = 0;
            if (keyBytes != null)
            {
                if (!IsKeyValid(keyBytes))
                    throw new InvalidOperationException($"{Resources.Messages.Key_Length_Limitation}{Resources.Messages.Current_Key_Length} {keyBytes.Length}");

                masterKeyBytes = new byte[keyBytes.Length];
                for (int i = 0; i < keyBytes.Length; i++)
                {
                    masterKeyBytes[i] = keyBytes[i];
                }
            }
            else
            {
                // No key given: use six 0xFF bytes, the same default as SetMasterKey(null) and as
                // ChangeKey with a null old key.
                masterKeyBytes = new byte[6];

                for (int i = 0; i < 6; i++)
                {
                    masterKeyBytes[i] = 0xFF;
                }
            }

        }
        #endregion

        #region private methods
        /// <summary>
        /// The first reply byte is skipped, and the UID is the remaining rRevLen - 1 bytes. A reported
        /// length of 0 makes the array size negative and throws.
        /// </summary>
        private bool AntiCollision(out byte[] uid)
        {
            int rRevLen;
            byte[] rDataBuffer = new byte[0x100];
            if (LowLevelAPI.DEA_Anticoll(PORT, 0, out rRevLen, rDataBuffer) != 0)
            {
                uid = null;
                return false;
            }

            uid = new byte[rRevLen - 1];
            Buffer.BlockCopy(rDataBuffer, 1, uid, 0, rRevLen - 1);
            return true;
        }

        /// <summary>
        /// Mode byte is 0 for key A and 4 for key B, and any other KeyType fails at once. If the
        /// first try fails, it retries once with the ToggleKey alternative, and the second try
        /// alone decides the result. Convert.ToByte throws for numbers outside 0..255; the callers
        /// pass only 1..63.
        /// </summary>
        private bool Authentication(byte[] key, Enums.KeyType keyType, int blockNumber)
        {
            byte mode;
            byte blockNo = Convert.ToByte(blockNumber);

            if (keyType == Enums.KeyType.A)
            {
                mode = 0;
            }
            else
            {
                if (keyType != Enums.KeyType.B)
                {
                    return false;
                }
                mode = 4;
            }

            var response = LowLevelAPI.DEA_Authkey(PORT, mode, key, blockNo) == 0;

            if (!response)
            {
                // The alternate key is made in a copy, so neither the caller's array nor
                // masterKeyBytes changes.
                key = ToggleKey((byte[])key.Clone());
                string errMsg;
                // Takes the card through request, anticollision and select again before the retry;
                // the warm-up's own result and message are discarded.
                WarmUpProcess(out errMsg);
                response = LowLevelAPI.DEA_Authkey(PORT, mode, key, blockNo) == 0;
            }

            return response;
        }

        /// <summary>
        /// Swaps between two keys. A six-byte key whose first byte is 0xFF becomes bytes 49..54,
        /// which Encoding.ASCII gives for "123456"; any other key becomes six 0xFF bytes. Only the
        /// first byte is tested, so FF 01 02 03 04 05 also turns into 49..54. The array is edited
        /// in place. A key shorter than six bytes throws partway; the exception is swallowed and
        /// the partly changed array is returned.
        /// </summary>
        private byte[] ToggleKey(byte[] key)
        {
            try
            {
                if (key.Length == 6 && key[0] == 0xFF)
                {
                    key[0] = 49;
                    key[1] = 50;
                    key[2] = 51;
                    key[3] = 52;
                    key[4] = 53;
                    key[5] = 54;
                    return key;
                }

                key[0] = 0xFF;
                key[1] = 0xFF;
                key[2] = 0xFF;
                key[3] = 0xFF;
                key[4] = 0xFF;
                key[5] = 0xFF;
                return key;
            }
            catch (Exception) { }

            return key;
        }

        /// <summary>
        /// Reads the first four bytes as an Int32 in the machine's byte order, the inverse of
        /// IntToBytes; null or fewer than four bytes gives 0, the same value as a stored 0.
        /// </summary>
        private Int32 BytesToInt(byte[] bytes)
        {
            Int32 response;
            if (bytes != null && bytes.Length >= 4)
            {
                response = BitConverter.ToInt32(bytes, 0);
            }
            else
            {
                response = 0;
            }

            return response;
        }

        /// <summary>
        /// Decodes as ASCII. Zero bytes in a block come through as '\0' characters, which the
        /// TrimEnd in Read removes only when trimCharacter is '\0'.
        /// </summary>
        private string BytesToString(byte[] bytes)
        {
            string output = bytes == null || bytes.Length == 0 ? String.Empty : Encoding.ASCII.GetString(bytes);
            return output;
        }

        /// <summary>
        /// Checks the old key, the new key, the block number and the connection in that order, and
        /// errMsg gets the first failing check's message. It then optionally warms up and hands
        /// over to ChangeKeyA. A null old key means the six-0xFF default, while an empty array is
        /// rejected.
        /// </summary>
        public bool ChangeKey(int blockNumber, byte[] oldKeyBytes, byte[] newKeyBytes, out string errMsg, bool withWarmup = true)
        {
            errMsg = "";

            if (oldKeyBytes == null)
            {
                oldKeyBytes = new byte[6];
                for (int i = 0; i < 6; i++)
                {
                    oldKeyBytes[i] = 0xFF;
                }
            }
            else if (oldKeyBytes.Length == 0)
            {
                errMsg = Resources.Messages.Old_Key_Is_Empty;
                return false;
            }

            if (newKeyBytes == null)
            {
                errMsg = Resources.Messages.No_New_Key_Provided;
                return false;
            }

            if (!IsKeyValid(newKeyBytes))
            {
                errMsg = Resources.Messages.Invalid_New_Key;
                return false;
            }

            // Blocks 1 to 63, sector trailers (3, 7, 11 and so on) included: the key of the
            // block's sector is changed.
            if (!IsBlockNumberValid(blockNumber))
            {
                errMsg = Resources.Messages.Invalid_Block_Nember_Read_Write_Key;
                return false;
            }

            if (!connected)
            {
                errMsg = Resources.Messages.Device_Is_Disconnected;
                return false;
            }

            // Without the warm-up, the first authentication relies on a selection made by an
            // earlier WarmUpProcess call.
            if (withWarmup)
            {
                var warmUpResult = WarmUpProcess(out errMsg);

                if (!warmUpResult)                
                    return false;
                
            }

            return ChangeKeyA(blockNumber, oldKeyBytes, newKeyBytes, out errMsg);          
        }

        /// <summary>
        /// StringToBytes turns null or "" into null. So an empty old key string gets the six-0xFF
        /// default rather than Old_Key_Is_Empty, and an empty new key string gets
        /// No_New_Key_Provided.
        /// </summary>
        public bool ChangeKey(int blockNumber, string oldKey, string newKey, out string errMsg, bool withWarmup = true)
        {
            byte[] oldKeyBytes = StringToBytes(oldKey);
            byte[] newKeyBytes = StringToBytes(newKey);
            errMsg = "";
            return ChangeKey(blockNumber, oldKeyBytes, newKeyBytes, out errMsg, withWarmup);
        }

        /// <summary>
        /// Only the new key is converted; an empty oldKey array still fails with Old_Key_Is_Empty.
        /// </summary>
        public bool ChangeKey(int blockNumber, byte[] oldKey, string newKey, out string errMsg, bool withWarmup = true)
        {
            byte[] newKeyBytes = StringToBytes(newKey);
            errMsg = "";
            return ChangeKey(blockNumber, oldKey, newKeyBytes, out errMsg, withWarmup);
        }

        /// <summary>
        /// Only the old key is converted; an empty string there selects the six-0xFF default.
        /// </summary>
        public bool ChangeKey(int blockNumber, string oldKey, byte[] newKey, out string errMsg, bool withWarmup = true)
        {
            byte[] oldKeyBytes = StringToBytes(oldKey);
            errMsg = "";
            return ChangeKey(blockNumber, oldKeyBytes, newKey, out errMsg, withWarmup);
        }

        /// <summary>
        /// Builds a 16-byte block: new key in bytes 0-5, four fixed access bytes in 6-9, and the
        /// new key again in 10-15. It then authenticates with the old key as key A and writes the
        /// block to the trailer of blockNumber's sector.
        /// </summary>
        private bool ChangeKeyA(int blockNumber, byte[] oldKey, byte[] newKey, out string errMsg)
        {
            errMsg = "";
            var response = true;

            if (oldKey == null)
            {
                oldKey = masterKeyBytes;
            }

            byte[] accessBitsBytes = new byte[] { 0xFF, 0x07, 0x80, 0x69 };

            byte[] combinedKeys = new byte[16];
            // ChangeKey has already checked that newKey is six bytes, so the two copies fill bytes
            // 0-5 and 10-15 exactly.
            Buffer.BlockCopy(newKey, 0, combinedKeys, 0, newKey.Length);
            Buffer.BlockCopy(accessBitsBytes, 0, combinedKeys, 6, accessBitsBytes.Length);
            Buffer.BlockCopy(newKey, 0, combinedKeys, 10, newKey.Length);

            // Authenticates against blockNumber itself, which lies in the same group of four as
            // the trailer written below.
            response = Authentication(oldKey, Enums.KeyType.A, blockNumber);

            if (response)
            {
                // Rounds down to the first block of the group of four and adds 3 to reach its
                // trailer, e.g. block 5 -> 4 + 3 = 7, block 7 -> 7, block 60 -> 63.
                var writeResult = WriteToMifare(blockNumber / 4 * 4 + 3, combinedKeys);
                
                if(writeResult)
                    return writeResult;

                errMsg = Resources.Messages.Writing_Failed;
                return false;
            }

            errMsg = Resources.Messages.Authentication_Failed;
            return false;
        }

        #endregion private methods

        #region public methods

        /// <summary>
        /// COM{0} : [com1..com10]
        /// USB{1} : USB port number 100
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        public void ConfigureComConnection(int port, int baudRate)
        {
            // Port numbers of 100 or more are stored as 1, and smaller ones as given, e.g. 100 ->
            // 1, 3 -> 3; the baud rate is kept for Connect in both cases.
            if (port >= 100)
            {
                PORT = 1;
                this.baudRate = baudRate;
            }
            else
            {
                PORT = port;
                this.baudRate = baudRate;
            }
        }
        /// <summary>
        /// Drops the first three characters and parses the rest, e.g. "COM4" -&gt; 4. A name under
        /// three characters, or one with a non-numeric tail, throws from Substring or Int32.Parse.
        /// </summary>
        public void ConfigureComConnection(string portName, int baudRate)
        {
            ConfigureComConnection(Int32.Parse(portName.Substring(3)), baudRate);
        }

        /// <summary>
        /// COM{0} : [com1..com10]
        /// USB{1} : USB port number 100
        /// </summary>
        /// <param name="port"></param>
        public void ConfigureUsbConnection(int port = 100)
        {
            // Numbers below 100 are raised to 100, e.g. 5 -> 100, while 101 stays 101; baudRate is
            // left as it was.
            if (port < 100)
            {
                PORT = 100;
            }
            else
            {
                PORT = port;
            }
        }

        /// <summary>
        /// Returns true at once when already connected. DE_InitPort counts as success only when it
        /// returns the same port number it was given; the buzzer is then pulsed once before the
        /// flag is set.
        /// </summary>
        public bool Connect()
        {
            if (connected)
                return true;

            if (LowLevelAPI.DE_InitPort(PORT, baudRate) != PORT)
            {
                return false;
            }

            LowLevelAPI.DE_BuzzerOn(PORT);
            LowLevelAPI.DE_BuzzerOff(PORT);
            connected = true;
            return true;
        }

        /// <summary>
        /// Returns false only if FreeResources throws; calling it while already disconnected still
        /// returns true.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                FreeResources();
                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Same release as Disconnect without a result; after a Disconnect it does nothing.
        /// </summary>
        public void Dispose()
        {
            FreeResources();
        }

        /// <summary>
        /// Acts only while connected, so repeated calls do nothing. The connected port is closed,
        /// and PORT is left at 0 afterwards: Connect uses that value unless a Configure call
        /// changes it.
        /// </summary>
        void FreeResources()
        {
            if (connected)
            {
                LowLevelAPI.DE_ClosePort(PORT);
                LowLevelAPI.DE_BuzzerOn(PORT);
                LowLevelAPI.DE_BuzzerOff(PORT);
                LowLevelAPI.DE_BuzzerOn(PORT);
                LowLevelAPI.DE_BuzzerOff(PORT);
                PORT = 0;
                connected = false;
            }
        }

        /// <summary>
        /// Puts the four BitConverter bytes of number at the start of a 16-byte block and leaves
        /// the other twelve as zero, matching the length WriteToMifare sends. E.g. 42 on a
        /// little-endian machine gives 2A 00 00 00 followed by twelve zero bytes.
        /// </summary>
        private byte[] IntToBytes(int number)
        {
            var output = new byte[16];
            Buffer.BlockCopy(BitConverter.GetBytes(number),0, output, 0, 4);
            return output;
        }
        /// <summary>
        /// Block 0 and anything above 63 are rejected here; Read and Write also reject trailers
        /// themselves, ChangeKey does not.
        /// </summary>
        private bool IsBlockNumberValid(int blockN)
        {
            return blockN >= 1 && blockN <= 63;
        }

        public bool IsConnected()
        {
            return connected;
        }

        /// <summary>
        /// Counts ASCII bytes, one per character, so the string must be exactly 16 characters long.
        /// </summary>
        private bool IsDataValid(string data)
        {
            var response = StringToBytes(data).Length == 16;
            return response;
        }

        private bool IsKeyValid(byte[] key)
        {
            var response = key != null && key.Length == 6;
            return response;
        }

        /// <summary>
        /// Reads the block as ASCII text and trims the trailing trimCharacter, which removes the
        /// padding Write adds. E.g. a block written from "ABC" with ' ' padding reads back as
        /// "ABC". data stays "" on every failure.
        /// </summary>
        public bool Read(int blockNumber, byte[] key, out string data, out string errMsg, bool withWarmup = true, char trimCharacter = ' ')
        {
            if (key == null) key = masterKeyBytes;

            errMsg = "";
            data = "";
            // E.g. 7 and 11 are rejected as trailers, while 8 is accepted.
            if (!IsBlockNumberValid(blockNumber) || (blockNumber % 4) == 3)
            {
                errMsg = Resources.Messages.Invalid_Block_Nember_Read_Write_Data;
                return false;
            }

            if (!IsKeyValid(key))
            {
                errMsg = Resources.Messages.Invalid_Key + " " + Resources.Messages.Key_Length_Limitation;
                return false;
            }

            if (!connected)
            {
                errMsg = Resources.Messages.Device_Is_Disconnected;
                return false;
            }

            if (withWarmup)
            {
                if (!WarmUpProcess(out errMsg))
                {
                    return false;
                }
            }

            if (!Authentication(key, Enums.KeyType.A, blockNumber))
            {
                errMsg = Resources.Messages.Authentication_Failed;
                return false;
            }

           

            byte[] byteData;
            if (ReadFromMifare(blockNumber, out byteData))            
            {
                data = BytesToString(byteData).TrimEnd(trimCharacter);
                return true;
            }

            errMsg = Resources.Messages.Reading_Failed;

            return false;
        }

        /// <summary>
        /// A null or empty key string becomes null and so uses masterKeyBytes; any other string
        /// must convert to six bytes.
        /// </summary>
        public bool Read(int blockNumber, string key, out string data, out string errMsg, bool withWarmup = true, char trimCharacter = ' ')
        {
            byte[] keyBytes = StringToBytes(key);
            var result = Read(blockNumber, keyBytes, out data, out errMsg, withWarmup, trimCharacter);
            return result;
        }

        /// <summary>
        /// Integer form of Read: same checks and steps, with the block's first four bytes decoded
        /// by BytesToInt; data stays 0 on every failure.
        /// </summary>
        public bool Read(int blockNumber, byte[] key, out int data, out string errMsg, bool withWarmup = true)
        {
            if (key == null) key = masterKeyBytes;

            errMsg = "";
            data = 0;
            if (!IsBlockNumberValid(blockNumber) || (blockNumber % 4) == 3)
            {
                errMsg = Resources.Messages.Invalid_Block_Nember_Read_Write_Data;
                return false;
            }

            if (!IsKeyValid(key))
            {
                errMsg = Resources.Messages.Invalid_Key + " " + Resources.Messages.Key_Length_Limitation;
                return false;
            }

            if (!connected)
            {
                errMsg = Resources.Messages.Device_Is_Disconnected;
                return false;
            }

            if (withWarmup)
            {
                if (!WarmUpProcess(out errMsg))
                {                    
                    return false;
                }
            }            

            if (!Authentication(key, Enums.KeyType.A, blockNumber))
            {
                errMsg = Resources.Messages.Authentication_Failed;
                return false;
            }

            
            byte[] byteData;
            if (ReadFromMifare(blockNumber, out byteData))
            {
                data = BytesToInt(byteData); 
                return true;
            }

            errMsg = Resources.Messages.Reading_Failed;
            return false;
        }

        public bool Read(int blockNumber, string key, out int data, out string errMsg, bool withWarmup = true)
        {
            byte[] keyBytes = StringToBytes(key);
            return Read(blockNumber, keyBytes, out data, out errMsg, withWarmup);
        }

        /// <summary>
        /// Strips the first reply byte as AntiCollision does, so the returned array holds rRevLen -
        /// 1 bytes.
        /// </summary>
        private bool ReadFromMifare(int blockNumber, out byte[] data)
        {
            
            byte blockNo = Convert.ToByte(blockNumber);

            byte[] rDataBuffer = new byte[0x100];
            int rRevLen;
            if (LowLevelAPI.DEA_Read(PORT, blockNo, out rRevLen, rDataBuffer) != 0)
            {
                data = null;
                return false;
            }

            data = new byte[rRevLen - 1];
            Buffer.BlockCopy(rDataBuffer, 1, data, 0, rRevLen - 1);
            return true;
    }

        /// <summary>
        /// Only the return code matters; the reply buffer is discarded.
        /// </summary>
        private bool ReqA()
        {
            int rRevLen;
            byte[] rDataBuffer = new byte[0x100];
            var response = LowLevelAPI.DEA_Idle_Req(PORT, out rRevLen, rDataBuffer) == 0;

            return response;
        }

        /// <summary>
        /// Selects the card by the UID from AntiCollision; a null or empty UID fails without
        /// calling the reader.
        /// </summary>
        private bool Selection(byte[] uid)
        {
            int rRevLen;
            if (uid == null || uid.Length == 0) return false;

            byte[] rDataBuffer = new byte[0x100];
            var response = LowLevelAPI.DEA_Select(PORT, uid, out rRevLen, rDataBuffer) == 0;
            return response;
        }

        /// <summary>
        /// Null restores the six-0xFF default, and a wrong-length key is refused with
        /// masterKeyBytes unchanged. A valid array is stored by reference, unlike in the
        /// constructor, so later changes the caller makes to it change the master key.
        /// </summary>
        public bool SetMasterKey(byte[] key)
        {
            if (key == null)
            {
                masterKeyBytes = new byte[6];
                for (int i = 0; i < 6; i++)
                {
                    masterKeyBytes[i] = 0xFF;
                }
                return true;
            }

            if (!IsKeyValid(key)) return false;

            masterKeyBytes = key;
            return true;
        }

        public bool SetMasterKey(string key)
        {
            return SetMasterKey(StringToBytes(key));
        }

        /// <summary>
        /// Null and "" both map to null, which the key-taking callers treat as "use the default
        /// key".
        /// </summary>
        private byte[] StringToBytes(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            return System.Text.Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// Runs request, anticollision and select in that order and stops at the first failure,
        /// with that step's message in errMsg. The request is tried a second time before giving up.
        /// Read, Write and ChangeKey call it when withWarmup is true, and Authentication calls it
        /// before its retry.
        /// </summary>
        public bool WarmUpProcess(out string errMsg)
        {
            errMsg = "";
            var response = ReqA();

            if (!response)
            {
                response = ReqA();
                if (!response)
                {
                    errMsg = Resources.Messages.ReqA_Failed;
                    return false;
                }
            }

            byte[] uid;
            response = AntiCollision(out uid);
            if (response)
            {
                response = Selection(uid);
                if (response)
                    return response;

                errMsg = Resources.Messages.Selection_Failed;
                return false;
            }

            errMsg = Resources.Messages.Anti_Collision_Failed;
            return false;
        }

        /// <summary>
        /// The text is right-padded to 16 characters and must then be exactly 16 ASCII bytes, e.g.
        /// "AB" -&gt; "AB" plus 14 spaces; longer strings fail with Invalid_Data. This length check
        /// runs before the connection check, and a null data string throws at data.Length.
        /// </summary>
        public bool Write(int blockNumber, byte[] key, string data, out string errMsg, bool withWarmup = true, char paddingCharachter =' ')
        {
            if (key == null) key = masterKeyBytes;

            errMsg = "";
            if (!IsBlockNumberValid(blockNumber) || (blockNumber % 4) == 3)
            {
                errMsg = Resources.Messages.Invalid_Block_Nember_Read_Write_Data;
                return false;
            }

            if (!IsKeyValid(key))
            {
                errMsg = Resources.Messages.Invalid_Key + " " + Resources.Messages.Key_Length_Limitation;
                return false;
            }

            if (data.Length<16)
                data = data.PadRight(16, paddingCharachter);

            if (!IsDataValid(data))
            {
                errMsg = Resources.Messages.Invalid_Data + " " + Resources.Messages.Data_Length_Limitation;
                return false;
            }

            if (!connected)
            {
                errMsg = Resources.Messages.Device_Is_Disconnected;
                return false;
            }

            if (withWarmup)
            {
                if (!WarmUpProcess(out errMsg))
                {                    
                    return false;
                }
            }

            if (!Authentication(key, Enums.KeyType.A, blockNumber))
            {
                errMsg = Resources.Messages.Authentication_Failed;
                return false;
            }

            

            if (WriteToMifare(blockNumber, StringToBytes(data)))
            {
                return true;
            }

            errMsg = Resources.Messages.Writing_Failed;

            return false;
        }

        public bool Write(int blockNumber, string key, string data, out string errMsg, bool withWarmup = true, char paddingCharachter = ' ')
        {
            byte[] keyBytes = StringToBytes(key);
            var result = Write(blockNumber, keyBytes, data, out errMsg, withWarmup, paddingCharachter);
            return result;
        }
        /// <summary>
        /// Integer form of Write: same checks and steps, and the value goes into the first four
        /// bytes of a 16-byte block built by IntToBytes.
        /// </summary>
        public bool Write(int blockNumber, byte[] key, int data, out string errMsg, bool withWarmup = true)
        {
            if (key == null) key = masterKeyBytes;

            errMsg = "";
            if (!IsBlockNumberValid(blockNumber) || (blockNumber % 4) == 3)
            {
                errMsg = Resources.Messages.Invalid_Block_Nember_Read_Write_Data;
                return false;
            }

            if (!IsKeyValid(key))
            {
                errMsg = Resources.Messages.Invalid_Key + " " + Resources.Messages.Key_Length_Limitation;
                return false;
            }           

            if (!connected)
            {
                errMsg = Resources.Messages.Device_Is_Disconnected;
                return false;
            }

            if (withWarmup)
            {
                if (!WarmUpProcess(out errMsg))
                {                    
                    return false;
                }
            }

            if (!Authentication(key, Enums.KeyType.A, blockNumber))
            {
                errMsg = Resources.Messages.Authentication_Failed;
                return false;
            }

            
            if (WriteToMifare(blockNumber, IntToBytes(data)))
            {
                return true;
            }

            errMsg = Resources.Messages.Writing_Failed;

            return false;
        }

        public bool Write(int blockNumber, string key, int data, out string errMsg, bool withWarmup = true)
        {
            byte[] keyBytes = StringToBytes(key);
            return Write(blockNumber, keyBytes, data, out errMsg, withWarmup);
        }

        /// <summary>
        /// Sends 0x10 (16) as the data length; every caller passes a 16-byte array.
        /// </summary>
        private bool WriteToMifare(int blockNumber, byte[] data)
        {
            bool response;
            byte blockNo = Convert.ToByte(blockNumber);            
            response = LowLevelAPI.DEA_Write(PORT, blockNo, 0x10, data) == 0;
            return response;
        }       
        #endregion
    }
}
