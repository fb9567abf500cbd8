using System;

namespace PELMEDEX.ThinFax.Config
{
    /// <summary>
    /// Encapsulates a date and a format for the date in displayed output
    /// </summary>
    public class DateTimeFormatListItem
    {

        /// <summary>
        /// Encapsulates a date and a format for the date in displayed output
        /// </summary>
        /// <param name="dateTime">A date that will be displayed.</param>
        /// <param name="format">The format in which the date will be displayed.</param>
        public DateTimeFormatListItem(DateTime dateTime, string format)
        {
            this.dateTime = dateTime;
            this.format = format;
        }

        /// <summary>
        /// The date that will be displayed.
        /// </summary>
        public DateTime DateTime
        {
            get { return this.dateTime; }
            set { this.dateTime = value; }
        }

        /// <summary>
        /// The format in which the date will be displayed.
        /// </summary>
        public string Format
        {
            get { return this.format; }
            set { this.format = value; }
        }

        #region Overrides

        /// <summary>
        /// Returns the formatted string for the date.
        /// </summary>
        /// <returns>String representation of Date Time formatted per the given Format.</returns>
        public override string ToString()
        {
            // A null or empty format gives the general "G" pattern. A malformed one makes
            // DateTime.ToString throw FormatException.
            return this.dateTime.ToString(this.format);
        }

        /// <summary>
        /// So the DateTimeFormatListItem is hashable.
        /// </summary>
        public override int GetHashCode()
        {
            // Only the format feeds the hash, matched case-insensitively in the current culture
            // like Equals, so equal items hash alike. A null format hashes to 0.
            return this.format == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.format);
        }

        /// <summary>
        /// Compares the format of the item to the format of another item.
        /// </summary>
        /// <returns>True if the format is the same.</returns>
        public override bool Equals(object obj)
        {
            DateTimeFormatListItem item = obj as DateTimeFormatListItem;

            // The date is ignored: items with the same format but different dates are equal, which
            // lets a list hold each format once. Two null formats compare equal.
            return item != null && string.Compare(this.format, item.format, true) == 0;
        }

        private DateTime dateTime;
        private string format;

        #endregion
    }
}
