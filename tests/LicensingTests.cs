using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using BrateNix.Ellipter;
using BrateNix.Licensing;
using Xunit;

namespace NetBalancer.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void SerialsCarryTheirIdInfoAndDate()
        {
            var manager = new SerialsManager(null, null, KeyStrength.Use160Bits);
            manager.CreatePrivatePublicKeys();
            Assert.False(string.IsNullOrEmpty(manager.PublicKey));
            var created = new List<string>();
            // The event fires once per serial, in creation order, as checked below.
            manager.SerialCreated += (sender, e) => created.Add(e.Serial);
            DateTime date = new DateTime(2030, 5, 17);

            string plain = manager.CreateSerial(5);
            string info = manager.CreateSerial(6, "PRO");
            string dated = manager.CreateSerial(7, date, null);
            string both = manager.CreateSerial(8, date, "X2");

            Assert.Equal(new[] { plain, info, dated, both }, created);
            Assert.Equal(new long[] { 5, 6, 7, 8 }, new[] { plain, info, dated, both }.Select(manager.GetID));
            Assert.Null(manager.GetInfo(plain));
            Assert.Equal("PRO", manager.GetInfo(info));
            Assert.Null(manager.GetInfo(dated));
            Assert.Equal("X2", manager.GetInfo(both));
            Assert.False(manager.HasExpirationDate(info));
            // Only the day is compared, since the stored date may carry a time part.
            Assert.Equal(date, manager.GetExpirationDate(dated).Date);
            Assert.Equal(date, manager.GetExpirationDate(both).Date);
            // Dates before MinExpirationDate are refused with an exception rather than an invalid
            // serial.
            Assert.Throws<SerialException>(() => manager.CreateSerial(9, manager.MinExpirationDate.AddDays(-1), null));
        }

        [Fact]
        public void CreatingSerialsStopsWhenCancelled()
        {
            var manager = new SerialsManager();
            manager.CreatePrivatePublicKeys();
            // The handler runs before CreateSerials returns, so serials 10, 11 and 12 are kept: 3
            // in all.
            manager.SerialCreated += (sender, e) => { if (manager.GetID(e.Serial) == 12) manager.StopCreatingSerials(); };
            Assert.Equal(3, manager.CreateSerials(10, 100, null).Length);
            Assert.False(manager.IsCreatingSerials);
        }

        [Fact]
        public void SignatureRefusesOneChangedCharacterAndOtherKeys()
        {
            string priv, pub, otherPriv, otherPub;
            CurveCrypto.CreatePrivatePublicKeys(KeyStrength.Use256Bits, out priv, out pub);
            CurveCrypto.CreatePrivatePublicKeys(KeyStrength.Use256Bits, out otherPriv, out otherPub);
            byte[] hash = CurveCrypto.ComputeHash(new byte[] { 1, 2, 3 });
            string signature = CurveCrypto.Sign(priv, hash);

            Assert.True(CurveCrypto.CompareSignatures(pub, hash, signature));
            // The replacement always differs from the character it replaces.
            char changed = signature[4] == 'A' ? 'B' : 'A';
            Assert.False(CurveCrypto.CompareSignatures(pub, hash, signature.Remove(4, 1).Insert(4, changed.ToString())));
            Assert.False(CurveCrypto.CompareSignatures(otherPub, hash, signature));
            // A signature of other data fails too.
            Assert.False(CurveCrypto.CompareSignatures(pub, CurveCrypto.ComputeHash(new byte[] { 1, 2 }), signature));
        }

        [Fact]
        public void ValidationIsRefusedWithoutARegisteredDeveloper()
        {
            var manager = new SerialsManager();
            manager.CreatePrivatePublicKeys();
            string serial = manager.CreateSerial(3, "me");
            // Without a registered developer, IsValid throws rather than returning false.
            Assert.Throws<SecurityException>(() => manager.IsValid(serial));
            // a serial of one's own key is no developer serial
            Assert.False(manager.RegisterDeveloper("me", serial));
            Assert.False(manager.IsDeveloperRegistered());
            Assert.Throws<SecurityException>(() => manager.IsValid(serial));
        }

        [Fact]
        public void TrialRunsOutAndCatchesAClockSetBack()
        {
            // Expiry 5 days back within 30 grace days, and a last check an hour ago, gives Trial.
            var store = new LicenseStore { GraceDays = 30 };
            DateTime now = DateTime.Now;
            store.ExpiryDate = now.AddDays(-5);
            store.InstallDate = now.AddDays(25).AddHours(1);
            store.LastCheck = now.AddHours(-1);
            store.UpdateState();
            Assert.Equal(LicenseEdition.Trial, store.State);
            Assert.Equal(25, store.RunCount);

            // 31 days past expiry exceeds the 30 grace days.
            store.ExpiryDate = now.AddDays(-31);
            store.InstallDate = now.AddDays(-1);
            store.LastCheck = now.AddDays(-2);
            store.UpdateState();
            Assert.Equal(LicenseEdition.Expired, store.State);

            store = new LicenseStore { GraceDays = 30, ExpiryDate = now.AddDays(-5), InstallDate = now.AddDays(25) };
            // A last check two hours ahead of now reads as a clock set back: Hacked, and Expired
            // too.
            store.LastCheck = now.AddHours(2);
            store.UpdateState();
            Assert.Equal(LicenseEdition.Hacked, store.State);
            Assert.True(store.Expired);
        }

        [Fact]
        public void ChecksumsOfTheStandardCheckString()
        {
            // These pin the variant: 0xCBF43926 is the standard CRC-32 check value and 0xBB3D that
            // of CRC-16/ARC.
            Assert.Equal(0xCBF43926L, Crc32Calculator.ComputeCrc32("123456789"));
            Assert.Equal(0xBB3D, Crc16Calculator.ComputeChecksum16("123456789"));
            // Empty input gives 0.
            Assert.Equal(0L, Crc32Calculator.ComputeCrc32(new byte[0]));
        }

        [Fact]
        public void MachineIdIsTheChecksumOfTheChosenIdentifiers()
        {
            Assert.Equal(Crc32Calculator.ComputeCrc32(Environment.MachineName), MachineInfoReader.ReadMachineID(MachineInfo.MachineName));
            Assert.Equal(Crc16Calculator.ComputeChecksum16(Environment.UserName), MachineInfoReader.ReadMachineID16(MachineInfo.UserName));
            Assert.True(MachineInfoReader.GetMemoryAmount() > 0);
            Assert.NotEqual("", MachineInfoReader.GetProcessorID());
            // The ID must not change between calls, since the service compares it with one
            // computed elsewhere.
            Assert.Equal(SerialsManager.GetMachineID(), SerialsManager.GetMachineID());
        }
    }
}
