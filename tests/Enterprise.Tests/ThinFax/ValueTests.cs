/*
 * Tests the ThinFax value helpers that need no server. It covers how a date format list item
 * displays and compares, how fax user preferences survive a write to a message and a read back,
 * and how ConvertTime maps local DateTime values to and from unsigned Unix seconds.
 */
using System;
using PELMEDEX.ThinBridge;
using PELMEDEX.ThinFax.Config;
using Xunit;

namespace Enterprise.Tests.ThinFax
{
    public class ValueTests
    {
        [Fact]
        public void DateTimeFormatListItemShowsTheDateInItsFormatAndComparesTheFormatOnly()
        {
            DateTime date = new DateTime(2024, 3, 1, 13, 5, 0);
            DateTimeFormatListItem item = new DateTimeFormatListItem(date, "yyyy-MM-dd");
            // The formats differ only in letter case and the dates differ entirely, yet the items
            // are expected to be equal with equal hash codes. So equality looks at the format
            // alone, ignoring case.
            DateTimeFormatListItem sameFormat = new DateTimeFormatListItem(new DateTime(1999, 12, 31), "YYYY-mm-DD");

            Assert.Equal("2024-03-01", item.ToString());
            // With a null format the item shows the date in the general "G" pattern.
            Assert.Equal(date.ToString("G"), new DateTimeFormatListItem(date, null).ToString());
            Assert.Equal(item, sameFormat);
            Assert.Equal(item.GetHashCode(), sameFormat.GetHashCode());
            Assert.NotEqual(item, new DateTimeFormatListItem(date, "HH:mm"));
            // Two null formats compare equal even though the dates differ.
            Assert.Equal(new DateTimeFormatListItem(date, null), new DateTimeFormatListItem(DateTime.MinValue, null));
        }

        [Fact]
        public void FaxUserPreferencesRoundTripThroughAMessage()
        {
            DateTime earliest = new DateTime(2024, 7, 15, 8, 30, 0);
            FaxUserPreferences preferences = new FaxUserPreferences
            {
                DefaultFromName = "Zoë Émile",
                PageHeader = null,
                RetryAttempts = 4,
                NotifyOnSuccess = true,
                EarliestDelivery = earliest
            };
            Message message = new Message();
            preferences.Write(message.Payload.Writer);
            byte[] data = message.ToArray();
            Message received = new Message();
            // The bytes go through a new Message, so the read exercises the real wire format
            // rather than shared writer state.
            received.FromArray(data, data.Length);

            FaxUserPreferences read = FaxUserPreferences.Read(received.Payload.Reader);

            Assert.Equal("Zoë Émile", read.DefaultFromName);
            Assert.Null(read.PageHeader);
            Assert.Equal(4, read.RetryAttempts);
            Assert.True(read.NotifyOnSuccess && read.NotifyOnSuccessValid);
            Assert.Equal(earliest, read.EarliestDelivery);
            // RetryDelay was never set, so after the read it is flagged as not valid. Likewise,
            // NotifyOnSuccessValid above shows that a set field is read back as valid.
            Assert.False(read.RetryDelayValid);
        }

        [Theory]
        [InlineData(2024, 1, 15, 12)]
        [InlineData(2024, 7, 15, 12)]
        [InlineData(2023, 11, 5, 3)]
        [InlineData(1970, 1, 1, 0)]
        public void ConvertTimeMapsLocalTimeToUnixTimeAcrossDaylightSaving(int year, int month, int day, int hour)
        {
            DateTime local = new DateTime(year, month, day, hour, 0, 0);
            // The expected value comes from DateTimeOffset's local conversion, so the test follows
            // the machine's time zone, including the summer and winter offsets of the dates
            // chosen.
            uint expected = (uint)new DateTimeOffset(local).ToUnixTimeSeconds();

            Assert.Equal(expected, ConvertTime.To_time_t(local));
            Assert.Equal(local, ConvertTime.ToDateTime(expected));
        }

        [Fact]
        public void ConvertTimeRefusesATimeBeforeTheOrigin()
        {
            Assert.Equal(0u, ConvertTime.To_time_t(ConvertTime.Origin));
            // One second before Origin throws rather than wrapping around the unsigned range,
            // while Origin itself maps to 0.
            Assert.Throws<ArgumentException>(() => ConvertTime.To_time_t(ConvertTime.Origin.AddSeconds(-1)));
        }
    }
}
