/*
 * Checks the configuration manager against the shared server fixture. It covers how a new
 * connection starts a refresh and a watch on the user, and how each setting is found through an
 * edit, a stored user preference or the server default. It also checks what a flush writes to the
 * server, or to the local store when the server refuses it, how a refused or failed read is
 * handled, and that user attributes follow server edits until the connection drops. Each test
 * restarts the fixture with its own file edits and stored preferences, given as name and value
 * pairs, then reads the fixture's manager. Waits use SpinWait with the fixture's timeout or its
 * flush and wait helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PELMEDEX.IceLib.StandIn;
using PELMEDEX.IceLib.UnifiedMessaging;
using PELMEDEX.ThinBridge;
using PELMEDEX.ThinFax.Config;
using PELMEDEX.ThinFax.Desktop;
using Xunit;

namespace Enterprise.Tests.ThinFax
{
    [Collection("ThinFax")]
    public class ConfigurationManagerTests
    {
        private readonly ThinFaxServer _server;
        /// <summary>
        /// Taken from the fixture in the constructor; xUnit builds a new test instance for each
        /// test.
        /// </summary>
        private readonly ConfigurationManager _config;

        public ConfigurationManagerTests(ThinFaxServer server)
        {
            _server = server;
            _config = server.Config;
        }

        /// <summary>
        /// Gives seconds since the Unix epoch for a local time, the form the time preferences are
        /// stored in. DateTimeOffset applies the machine's local offset, so the round trip holds in
        /// any time zone.
        /// </summary>
        private static uint UnixTime(DateTime local)
        {
            return (uint)new DateTimeOffset(local).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Polled until the user watch has stopped. A null display name or a NullReferenceException
        /// counts as stopped, and an InvalidOperationException as still running. Any other
        /// exception escapes SpinUntil and fails the test.
        /// </summary>
        private bool WatchStopped()
        {
            try
            {
                return _config.UserDisplayName == null;
            }
            catch (NullReferenceException)
            {
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        [Fact]
        public void NewConnectionStartsTheWatchAndARefresh()
        {
            _server.Start();
            // The fixture is started first so that a connection exists; it is then dropped, and
            // the test waits for the watch to stop, so that the Connect below makes a new
            // connection.
            ConnManager.Disconnect();
            Assert.True(SpinWait.SpinUntil(WatchStopped, ThinFaxServer.Timeout));

            // The server is held, so the refresh that NewConn starts cannot finish yet.
            lock (Server.SyncRoot)
            {
                // Inside the lock, Connect must set Synchronizing at once, clear DataAvailable and
                // leave the sync event unset; WaitOne(0) only polls and does not block.
                ConnManager.Connect();
                Assert.True(ConfigurationManager.Synchronizing);
                Assert.True(SpinWait.SpinUntil(() => !ConfigurationManager.DataAvailable, ThinFaxServer.Timeout));
                Assert.False(ConfigurationManager.DataSyncCompleteEvent.WaitOne(0));
            }
            // Once the lock is released the refresh can finish, and the values then come from the
            // server.
            ThinFaxServer.WaitForData();
            Assert.False(ConfigurationManager.Synchronizing);
            Assert.True(ConfigurationManager.DataAvailable);
            Assert.Equal("John Doe", _config.UserDisplayName);
            Assert.Equal("EXAMPLE FAX", _config.StationId);
        }

        [Fact]
        public void ThreeLayerLookupTakesTheEditThenTheUserPreferenceThenTheServerDefault()
        {
            // Removes RetryDelay from the server settings and stores two user preferences, so
            // every layer is exercised. The stored preferences give the from name and speed, the
            // server defaults give the header, retry count and answer timeout, and the missing
            // delay makes RetryDelayValid false.
            _server.Start(null, settings => settings.DocumentElement.RemoveChild(settings.SelectSingleNode("*/RetryDelay")),
                "DefaultFromName", "Alice", "DefaultBPS", "14400");

            Assert.Equal("Alice", _config.DefaultFromName);
            Assert.Equal("Sent by the fax server", _config.PageHeader);
            Assert.Equal(14400, _config.TransmissionSpeed);
            Assert.Equal(3, _config.RetryAttempts);
            Assert.True(_config.RetryAttemptsValid);
            Assert.False(_config.RetryDelayValid);
            Assert.Equal(45, _config.AnswerTimeout);
            // The default group entry comes first, before the named groups.
            Assert.Equal(new[] { "<Default Fax Group>", "Sales", "Support" }, _config.FaxGroups);

            // Edits win over both lower layers, and editing a value the server lacked makes that
            // value valid.
            _config.DefaultFromName = "Bob";
            _config.PageHeader = "Edited";
            _config.RetryDelay = 30;
            Assert.Equal("Bob", _config.DefaultFromName);
            Assert.Equal("Edited", _config.PageHeader);
            Assert.Equal(30, _config.RetryDelay);
            Assert.True(_config.RetryDelayValid);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TwoLayerLookupTakesTheEditThenTheUserPreference(bool stored)
        {
            // These times have whole seconds, so they survive the round trip through UnixTime
            // unchanged.
            DateTime earliest = new DateTime(2024, 7, 15, 8, 30, 0);
            DateTime offPeakBegin = new DateTime(2024, 1, 15, 22, 0, 0);
            DateTime offPeakEnd = new DateTime(2024, 1, 16, 6, 0, 0);
            // When stored is false, no preferences are given, so every value must come out as its
            // empty default (0, Origin, false or null) and every Valid flag must be false.
            _server.Start(null, null, !stored ? new string[0] : new[]
            {
                "DefaultSendTimeOption", "2", "DefaultSendTime", UnixTime(earliest).ToString(),
                "DefaultCheapBegin", UnixTime(offPeakBegin).ToString(), "DefaultCheapEnd", UnixTime(offPeakEnd).ToString(),
                "FaxViewerPagination", "3", "FaxEmailNotifySuccess", "1", "FaxEmailNotifyFailure", "2",
                "FaxNotifyAddressSuccess", "ok@example.com", "FaxNotifyAddressFailure", "fail@example.com",
                "FaxSaveSentItems", "1", "FaxDefaultComment", "Hello", "DisplayFaxMonitor", "0", "DefaultFaxAccountCode", "42"
            });

            Assert.Equal(stored ? 2 : 0, (int)_config.DeliveryType);
            Assert.Equal(stored ? earliest : ConvertTime.Origin, _config.EarliestDelivery);
            Assert.Equal(stored ? offPeakBegin : ConvertTime.Origin, _config.OffPeakBegin);
            Assert.Equal(stored ? offPeakEnd : ConvertTime.Origin, _config.OffPeakEnd);
            Assert.Equal(stored ? 3 : 0, _config.Pagination);
            Assert.Equal(stored, _config.NotifyOnSuccess);
            // The stored failure flag is 2, and the test expects it to read as false while its
            // Valid flag still follows stored.
            Assert.False(_config.NotifyOnFailure);
            Assert.Equal(stored ? "ok@example.com" : null, _config.NotificationEmail);
            Assert.Equal(stored ? "fail@example.com" : null, _config.FailureEmail);
            Assert.Equal(stored, _config.SaveSentItems);
            Assert.Equal(stored ? "Hello" : null, _config.DefaultComment);
            // The stored DisplayMonitor value is 0, so the property reads false in both cases.
            Assert.False(_config.DisplayMonitor);
            Assert.Equal(stored ? "42" : null, _config.DefaultAccountCode);
            Assert.All(new[]
            {
                _config.DeliveryTypeValid, _config.EarliestDeliveryValid, _config.OffPeakBeginValid, _config.OffPeakEndValid,
                _config.PaginationValid, _config.NotifyOnSuccessValid, _config.NotifyOnFailureValid,
                _config.SaveSentItemsValid, _config.DisplayMonitorValid
            }, valid => Assert.Equal(stored, valid));

            // An edit makes a value valid even when no preference was stored; the enum is given by
            // its number because only the number is checked.
            _config.DeliveryType = (FaxDeliveryType)1;
            _config.OffPeakEnd = offPeakBegin;
            _config.DisplayMonitor = true;
            _config.DefaultComment = "Edited";
            Assert.Equal(1, (int)_config.DeliveryType);
            Assert.Equal(offPeakBegin, _config.OffPeakEnd);
            Assert.True(_config.DisplayMonitor && _config.DisplayMonitorValid && _config.DeliveryTypeValid);
            Assert.Equal("Edited", _config.DefaultComment);
        }

        [Fact]
        public void FlushStoresExactlyTheMergedPreferences()
        {
            // Only Alice and Keep are stored beforehand, so the expected dictionary shows that the
            // flush adds just the edits.
            _server.Start(null, null, "DefaultFromName", "Alice", "FaxDefaultComment", "Keep");
            _config.StationId = "NEW";
            _config.NotifyOnSuccess = true;
            _config.PageHeader = null;

            // The flush must send the stored preferences plus the edits: the StationId edit as
            // DefaultSenderID, NotifyOnSuccess as 1, and the cleared header as a null entry. The
            // wait ends once DefaultSenderID appears on the server.
            _server.FlushAndWait(() => ThinFaxServer.ServerPreferences().ContainsKey("DefaultSenderID"));

            Assert.Equal(new Dictionary<string, string>
            {
                { "DefaultFromName", "Alice" }, { "FaxDefaultComment", "Keep" }, { "DefaultSenderID", "NEW" },
                { "FaxEmailNotifySuccess", "1" }, { "DefaultPageHeader", null }
            }, ThinFaxServer.ServerPreferences());
            Assert.Equal("NEW", _config.StationId);
            // With the preference now null, PageHeader falls back to the server default.
            Assert.Equal("Sent by the fax server", _config.PageHeader);
            // A successful flush leaves the local store empty.
            Assert.Equal(String.Empty, LocalSettings.GetValue(ThinFaxServer.LocalStoreKey, String.Empty));
        }

        [Fact]
        public void RefusedFlushLandsInTheLocalStore()
        {
            // The user is made read-only on the server, so the flush is refused and the server
            // keeps its old preference.
            _server.Start(ThinFaxServer.SetReadOnly, null, "DefaultSenderID", "OLD");
            _config.StationId = "REFUSED";

            _server.FlushAndWait(() => LocalSettings.GetValue(ThinFaxServer.LocalStoreKey, String.Empty).Length > 0);

            Assert.Equal(new Dictionary<string, string> { { "DefaultSenderID", "OLD" } }, ThinFaxServer.ServerPreferences());
            // The local store holds the refused request as a base64 serialized message. It is
            // decoded here to check its Id and that its payload carries the edited StationId.
            byte[] data = Convert.FromBase64String(LocalSettings.GetValue(ThinFaxServer.LocalStoreKey, String.Empty));
            Message request = new Message();
            request.FromArray(data, data.Length);
            Assert.Equal(333, request.Id);
            Assert.Equal("REFUSED", FaxUserPreferences.Read(request.Payload.Reader).StationId);
        }

        [Fact]
        public void RefusedReadUsesTheLocalStoreCopy()
        {
            _server.Start(ThinFaxServer.SetReadOnly);
            _config.StationId = "LOCAL";
            _server.FlushAndWait(() => LocalSettings.GetValue(ThinFaxServer.LocalStoreKey, String.Empty).Length > 0);

            // After the refused flush has filled the local copy, removing the user makes the
            // server refuse the read as well.
            ThinFaxServer.Edit("users.xml", ThinFaxServer.RemoveUser);
            _server.Refresh();

            Assert.True(ConfigurationManager.DataAvailable);
            // The station id comes from the local copy, while the from name still comes from the
            // server settings.
            Assert.Equal("LOCAL", _config.StationId);
            Assert.Equal("Fax Server", _config.DefaultFromName);
        }

        [Fact]
        public void RefusedReadWithoutLocalCopyFallsThroughToTheServerSettings()
        {
            // With the user removed and no local copy, the stored UNREAD preference is not used,
            // so the station id and speed come from the server settings.
            _server.Start(ThinFaxServer.RemoveUser, null, "DefaultSenderID", "UNREAD");

            Assert.True(ConfigurationManager.DataAvailable);
            Assert.Equal("EXAMPLE FAX", _config.StationId);
            Assert.Equal(9600, _config.TransmissionSpeed);
        }

        [Fact]
        public void FailedRefreshLeavesDataUnavailableAndReleasesWaiters()
        {
            _server.Start();
            // A lone '<' makes the settings file unparseable, so the refresh fails.
            Server.WriteFile(new byte[] { (byte)'<' }, "faxsettings.xml");

            _server.Refresh();

            // Even when the refresh fails it must end Synchronizing, and it must leave
            // DataAvailable false.
            Assert.False(ConfigurationManager.Synchronizing);
            Assert.False(ConfigurationManager.DataAvailable);
        }

        [Fact]
        public void UserAttributesAreWatchedUntilTheConnectionIsKilled()
        {
            _server.Start();
            // The six attributes come from the server's user file.
            Assert.Equal(new[] { "John Doe", "2001", "jdoe@example.com", "+1 317 555 0101", "+1 317 555 0100", "Accounting" },
                new[] { _config.UserDisplayName, _config.UserExtension, _config.UserEmail, _config.UserFax, _config.UserPhone, _config.UserDepartment });
            ThinFaxServer.Edit("users.xml", users => users.SelectSingleNode("//attribute[@name='departmentName']").InnerText = "Sales");
            // The department edited on the server is expected to show on the next read, with no
            // refresh called.
            Assert.Equal("Sales", _config.UserDepartment);

            ConnManager.Disconnect();

            // Dropping the connection must end the watch, which WatchStopped detects.
            Assert.True(SpinWait.SpinUntil(WatchStopped, ThinFaxServer.Timeout));
        }
    }
}
