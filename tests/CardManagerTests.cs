/*
 * Exercises CardManager against a card image file named by DUALCARD_FILE, on port 101. Each test
 * makes its own temp path. The tests cover round trips of whole models, appending a barcode, the
 * threshold check against the stored time, refusal of wrong keys, bad block numbers and over-long
 * data, and rekeying of every sector trailer.
 */
using System;
using System.IO;
using System.Linq;
using TestComData.Resources;
using Xunit;

namespace TestComData.Tests
{
    public class CardManagerTests
    {
        [Fact]
        public void ModelsRoundTripThroughTheCard()
        {
            var path = Card.NewPath();
            // An empty file is a card with no stored data, and the writes below still succeed on
            // it.
            Card.PutBlank(path);
            var card = Card.Manager(path);
            var paperless = new CardDataModel
            {
                ApplicationType = Enums.DualiApplication.PAPERLESS,
                StoreName = "Store 7",
                CustomerCode = "C-42",
                LastAddRecordTime = new DateTime(2026, 1, 31, 23, 59, 58),
                NumberOfRecords = 4,
                Barcodes = { "6260001", "6260002", "6260003", "6260004" }
            };
            // errMsg is passed as the assertion message, so a failed write shows the manager's own
            // reason.
            Assert.True(card.WriteModelToCard(paperless, out var errMsg), errMsg);
            var read = card.ReadModelFromCard(out var ok, out errMsg);
            Assert.True(ok, errMsg);
            Assert.Equal(Enums.DualiApplication.PAPERLESS, read.ApplicationType);
            Assert.Equal("Store 7", read.StoreName);
            Assert.Equal("C-42", read.CustomerCode);
            // An exact match shows that the stored form keeps the time to the second.
            Assert.Equal(paperless.LastAddRecordTime, read.LastAddRecordTime);
            Assert.Equal(paperless.Barcodes, read.Barcodes);

            var polling = new CardDataModel { ApplicationType = Enums.DualiApplication.POLLING, EmployeeId = "E-1234" };
            Assert.True(card.WriteModelToCard(polling, out errMsg), errMsg);
            read = card.ReadModelFromCard(out ok, out errMsg);
            Assert.Equal(Enums.DualiApplication.POLLING, read.ApplicationType);
            Assert.Equal("E-1234", read.EmployeeId);

            // One record with zero barcodes is refused. The message lists both counts, joined by
            // CRLF.
            polling.NumberOfRecords = 1;
            Assert.False(card.WriteModelToCard(polling, out errMsg));
            Assert.Equal($"{Messages.Barcodes_length} 0\r\n{Messages.Number_Of_Records} 1", errMsg);

            // Deleting the file removes the card, so the read gives null, with ok false and
            // No_Card_Detected.
            File.Delete(path);
            Assert.Null(card.ReadModelFromCard(out ok, out errMsg));
            Assert.False(ok);
            Assert.Equal(Messages.No_Card_Detected, errMsg);
        }

        [Fact]
        public void AddBarcodeAppendsAndThresholdUsesStoredTime()
        {
            var path = Card.NewPath();
            // Put fills block 9 with 41 and every key with 0xFF but leaves the model blocks empty.
            // The threshold check therefore fails first with Invalid_Data.
            Card.Put(path, 41);
            var card = Card.Manager(path);
            Assert.Null(card.HasThresholdExpired(DateTime.Now, TimeSpan.FromHours(1), out var errMsg));
            Assert.Equal(Messages.Invalid_Data, errMsg);
            var stored = new DateTime(2026, 3, 1, 8, 0, 0);
            var model = new CardDataModel
            {
                ApplicationType = Enums.DualiApplication.PAPERLESS,
                LastAddRecordTime = stored,
                NumberOfRecords = 3,
                Barcodes = { "A1", "A2", "A3" }
            };
            Assert.True(card.WriteModelToCard(model, out errMsg), errMsg);

            // The barcode is appended after the three stored ones and lands in block 13. Block 9
            // still holds 41.
            Assert.True(card.AddBarcode("B4", out errMsg), errMsg);
            var read = card.ReadModelFromCard(out var ok, out errMsg);
            Assert.Equal(new[] { "A1", "A2", "A3", "B4" }, read.Barcodes);
            Assert.Equal("B4", card.ReadBlockAsString(13, out ok, out errMsg));
            Assert.Equal(41, card.ReadEltarelUniqueNumber(out ok, out errMsg));

            // Stored time 08:00 plus 2h gives 10:00, which is past a 1h threshold, so the result
            // is true. At 09:00 the elapsed time equals the threshold and the result is false, so
            // only strictly longer spans count.
            Assert.True(card.HasThresholdExpired(stored.AddHours(2), TimeSpan.FromHours(1), out errMsg));
            Assert.False(card.HasThresholdExpired(stored.AddHours(1), TimeSpan.FromHours(1), out errMsg));
        }

        [Fact]
        public void RefusesWrongKeysBlocksAndData()
        {
            var path = Card.NewPath();
            // Keys of 0x00 do not match the key used by a manager built with an empty master key,
            // so reading block 9 fails authentication.
            Card.Put(path, 41, 0x00);
            var card = Card.Manager(path);

            Assert.Null(card.ReadEltarelUniqueNumber(out var ok, out var errMsg));
            Assert.Equal(Messages.Authentication_Failed, errMsg);

            // A failed read leaves the master key as it was.
            var keyed = new CardManager("AAAAAA", false, 101);
            Assert.Null(keyed.ReadEltarelUniqueNumber(out ok, out errMsg));
            File.Delete(path);
            // Key bytes of 'A' x6 match the master key "AAAAAA" taken as ASCII, so the same
            // manager now reads 42.
            Card.Put(path, 42, (byte)'A');
            Assert.Equal(42, keyed.ReadEltarelUniqueNumber(out ok, out errMsg));

            // Blocks 7 and 11 are sector trailers in this image. They are refused by block number
            // even though this manager's key would fail authentication here, so that check comes
            // first.
            Assert.False(card.WriteBarcodeUsingBlockNumber(7, "6260001", out errMsg));
            Assert.Equal(Messages.Wrong_Barcode_Block_Number, errMsg);
            Assert.False(card.WriteBarcodeUsingBlockNumber(11, "6260001", out errMsg));
            Assert.Equal(Messages.Wrong_Barcode_Block_Number, errMsg);

            // The name is 17 characters, more than one 16-byte block holds. Both messages come
            // back, joined by a space.
            Assert.False(card.WriteStoreName("Seventeen chars!!", out errMsg));
            Assert.Equal(Messages.Invalid_Data + " " + Messages.Data_Length_Limitation, errMsg);
        }

        [Fact]
        public void ResetAllAKeysRekeysEverySectorWithHexKey()
        {
            var path = Card.NewPath();
            Card.PutBlank(path);
            var card = Card.Manager(path);

            // Starting from a blank card, trailers 3, 7, and so on up to 63 must each begin with
            // A0 to A5. Only the first six bytes are compared.
            Assert.True(card.ResetAllAKeys("", "0xA0A1A2A3A4A5", 0, out var errMsg), errMsg);
            for (int trailer = 3; trailer < 64; trailer += 4)
                Assert.Equal(new byte[] { 0xA0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5 }, Card.Block(path, trailer).Take(6));
        }
    }
}
