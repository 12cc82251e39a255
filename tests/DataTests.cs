using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Xunit;

namespace NetBalancer.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Taken once for the whole class.
        /// </summary>
        private static readonly DateTime Now = DateTime.Now;

        private static void FreshDatabase()
        {
            // SqlExecutor is static, so each test switches it to a new database file.
            SqlExecutor.Initialize(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db"));
        }

        private static List<List<object>> Rows(string sql, params object[] values)
        {
            // The two nulls are F#'s None for the timeout and the cancellation token.
            return FSharpAsync.RunSynchronously(SqlExecutor.QueryRowsAsync(sql, ListModule.OfArray(values)), null, null);
        }

        [Fact]
        public void FreshDatabaseGetsTheSchema()
        {
            FreshDatabase();
            Assert.Empty(Database.GetAdapters().Result);
            Assert.Equal("InsertTraffic", SqlExecutor.SqlCommand.InsertTraffic.ToString());
            // A fresh database holds its schema version as the text "4".
            Assert.Equal("4", FSharpAsync.RunSynchronously(SqlExecutor.QueryObjectAsync("SELECT value FROM settings WHERE name = 'schema_version'", FSharpList<object>.Empty), null, null));
        }

        [Fact]
        public void TrafficComesBackPerBucket()
        {
            FreshDatabase();
            Guid connection = Guid.NewGuid();
            DateTime start = new DateTime(2026, 3, 10, 12, 0, 0);
            Database.AddTraffic("eth0", connection, 6, "out", 10, start, 100, 1, 1);
            Database.AddTraffic("eth0", connection, 6, "out", 10, start.AddSeconds(10), 200, 2, 1);
            Database.AddTraffic("eth0", connection, 6, "out", 10, start.AddSeconds(70), 400, 4, 1);

            var seconds = Database.QueryTraffic(start, start.AddHours(1), TimeUtil.Resolution.Seconds).Result;
            var minutes = Database.QueryTraffic(start, start.AddHours(1), TimeUtil.Resolution.Minutes).Result;
            var months = Database.QueryTraffic(start.AddDays(-30), start.AddDays(1), TimeUtil.Resolution.Months).Result;

            // At second resolution each row stays apart.
            Assert.Equal(new long[] { 100, 200, 400 }, seconds.Select(r => (long)r[5]));
            // At minute resolution 12:00:00 and 12:00:10 share a bucket (100+200 = 300), while
            // 12:01:10 stands alone at 400.
            Assert.Equal(new long[] { 300, 400 }, minutes.Select(r => (long)r[5]));
            // The month bucket starts at midnight on the first: the 10th at noon minus 9 days and
            // 12 hours.
            Assert.Equal(TimeUtil.ToUnix(start) - 60 * 60 * 24 * 9 - 12 * 3600, (long)months.Single()[0]);
            Assert.Equal(700L, (long)months.Single()[5]);
        }

        [Fact]
        public void AggregationMergesOldRowsAndPruningRemovesThem()
        {
            FreshDatabase();
            Guid connection = Guid.NewGuid();
            DateTime old = new DateTime(2026, 1, 1, 10, 0, 0);
            Database.AddTraffic("eth0", connection, 17, "in", 10, old, 1, 10, 1);
            Database.AddTraffic("eth0", connection, 17, "in", 10, old.AddSeconds(20), 1, 20, 1);
            Database.AddTraffic("eth0", connection, 17, "in", 10, Now, 1, 5, 1);

            Database.AggregateOldTraffic(3600, 86400);
            // The two old rows, 20 seconds apart, become one row of 10+20 = 30. The row at Now is
            // left alone, giving 2 rows and 35 in all.
            Assert.Equal(new object[] { 2L, 35L }, Rows("SELECT COUNT(*), SUM(down) FROM traffic")[0]);
            Assert.Equal(30L, Rows("SELECT down FROM traffic WHERE at < @1", TimeUtil.ToUnix(Now) - 86400)[0][0]);

            Database.PruneOldData(86400);
            // Pruning at one day leaves only the row at Now.
            Assert.Equal(new object[] { 1L, 5L }, Rows("SELECT COUNT(*), SUM(down) FROM traffic")[0]);
        }

        [Fact]
        public void SavedSettingsAreLoadedAgain()
        {
            FreshDatabase();
            Database.SaveSetting("db_flush_interval", 45);
            Database.SaveSetting("db_enabled", false);
            // A saved setting takes effect at once.
            Assert.Equal(45, SqlExecutor.ThrottleSeconds);
            SqlExecutor.ThrottleSeconds = 10;

            // Reading the settings applies them again: 45 comes back over the 10 set above.
            var settings = FSharpAsync.RunSynchronously(Database.GetEvents(), null, null).ToList();

            Assert.Contains(settings, s => s.Item1 == "db_flush_interval" && Convert.ToInt32(s.Item2) == 45);
            Assert.Equal(45, SqlExecutor.ThrottleSeconds);
            Assert.False(SqlExecutor.DatabaseEnabled);
            // while the database is off, recording commands are dropped
            Database.AddUser("S-1", "someone");
            Assert.Empty(Rows("SELECT * FROM users"));
            // The static switches are put back for the tests that follow.
            SqlExecutor.DatabaseEnabled = true;
            SqlExecutor.ThrottleSeconds = 10;
        }

        [Fact]
        public void EventsComeBackWithTheirFilesAndIcons()
        {
            FreshDatabase();
            byte[] icon = { 1, 2, 3 };
            DateTime started = new DateTime(2026, 2, 1, 8, 0, 0);
            Database.AddIcon("icon1", icon);
            Database.AddExecutable("app.exe", "icon1", "/opt/app.exe", started.AddDays(-9), started.AddDays(-2), "An app", "1.0", 1000, " ", "me");
            Database.AddProcess(42, "/opt/app.exe", "me", "", started.AddDays(-2), started, started.AddMinutes(5));
            Database.AddSession(started, "me");
            Database.UpdateSession(started, started.AddHours(1));

            var events = Database.QueryEvents(started.AddHours(-1), started.AddHours(2), true, false, false, false, true, 0).Result;

            Assert.Equal(new long[] { 8, 1, 0, 7 }, events.Select(e => (long)e[0]));
            // The second event carries the process's pid, 42.
            Assert.Equal(42L, events[1][2]);
            Assert.Equal(icon, (byte[])Database.GetIcons().Result.Single()[1]);
            Assert.Equal("app.exe", Database.GetFileNames().Result.Single()[1]);
        }

        [Fact]
        public void SqlFunctionsAnswer()
        {
            FreshDatabase();
            // IPTOSTR turns the four address bytes into dotted form, and FILENAME keeps the last
            // part of the path.
            var row = Rows("SELECT IPTOSTR(@1), FILENAME(@2)", new byte[] { 10, 0, 0, 7 }, "/opt/tools/app.exe")[0];
            Assert.Equal("10.0.0.7", row[0]);
            Assert.Equal("app.exe", row[1]);
        }
    }
}
