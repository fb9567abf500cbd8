using System;
using System.Collections;

using PELMEDEX.Logging;
using PELMEDEX.ThinBridge;
using PELMEDEX.IceLib.UnifiedMessaging;

namespace PELMEDEX.ThinFax.Config
{

/// <summary>
/// Encapsulates user preferences.
/// </summary>
public class FaxUserPreferences : ICloneable
{
    #region Constructors

        /// <summary>
        /// Constructor
        /// Intended to be called internally by the API only.
        /// </summary>
        internal FaxUserPreferences()
        {
        }

    #endregion

    #region Interface

        /// <summary>
        /// Reads user preferences off the wire.
        /// </summary>
        /// <param name="p_Reader"></param>
        /// <returns></returns>
        internal static FaxUserPreferences Read(NotifierReader p_Reader)
        {
            // Any read failure is traced and swallowed; the caller gets whatever settings were
            // read before the failure.
            using (ScopeTrace t = TraceTopics.Config.scope("FaxUserPreferences.Read"))
            {
                FaxUserPreferences preferences = new FaxUserPreferences();
                try
                {
                    uint settingsCount = p_Reader.ReadUInt32();
                    // Each setting arrives as a name string followed by a value string,
                    // settingsCount times.
                    for (uint i = 0; i < settingsCount; i++)
                    {
                        string settingName = p_Reader.ReadString();
                        string settingValue = p_Reader.ReadString();
                        // Hashtable.Add throws on a duplicate name, which ends the loop through
                        // the catch below with the later settings unread.
                        preferences._Values.Add(settingName, settingValue);
                    }
                }
                catch (Exception e)
                {
                    TraceTopics.Config.exception(e);
                }

                return preferences;
            }	
        }

        /// <summary>
        /// Writes user preferences.
        /// </summary>
        /// <param name="writer"></param>
        internal void Write(NotifierWriter writer)
        {
            // The count is written first so Read can loop over exactly this many name/value pairs.
            writer.Write((uint)_Values.Count);

            // Enumeration order of a Hashtable is not fixed, so pair order on the wire may differ
            // from the order read.
            IDictionaryEnumerator enumerator = _Values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                writer.Write((string)(enumerator.Key));
                writer.Write((string)(enumerator.Value));
            }
        }

        private string GetValue(string settingName)
        {
            // Every stored value is a string, so the cast below yields null only for a missing
            // key.
            object value = _Values[settingName];
            if (value == null)
                return null;
            else
                return value as string;
        }

        private void SetValue(string settingName, string settingValue)
        {
            // A null value is stored as an entry, yet it reads back as missing, so the matching
            // Valid property reports false.
            _Values[settingName] = settingValue;
        }

        private void SetValue(string settingName, int settingValue)
        {
            // Integers and flags are stored as their decimal text, for example 3 becomes "3".
            _Values[settingName] = settingValue.ToString();
        }

        private void SetValue(string settingName, DateTime settingValue)
        {
            // A time before the origin is traced and the previous value is left unchanged, not
            // cleared.
            try
            {
                uint time_t = ConvertTime.To_time_t(settingValue);
                _Values[settingName] = time_t.ToString();
            }
            catch (Exception e)
            {
                TraceTopics.Config.exception(e, "Unable to convert {} into a time_t value", settingValue);
            }
        }

        /// <summary>
        /// Returns 0 both for a missing setting and for text that does not parse, so callers
        /// needing to tell these apart use the Valid properties.
        /// </summary>
        private int GetIntegerValue(string settingName)
        {
            using (ScopeTrace t = TraceTopics.Config.scope("FaxUserPreferences.GetIntegerValue"))
            {
                TraceTopics.Config.note("settingName={}", settingName);
                string value = GetValue(settingName);
                int answer = 0;
                if (value != null)
                {
                    try
                    {
                        answer = int.Parse(value);
                    }
                    catch (Exception e)
                    {
                        TraceTopics.Config.exception(e, "Unable to parse value {} into a valid integer", value);
                    }
                }

                return answer;
            }
        }

        /// <summary>
        /// Returns 0 for a missing or unparsable value; time getters treat 0 as unset.
        /// </summary>
        private UInt32 GetUnsignedIntegerValue(string settingName)
        {
            using (ScopeTrace t = TraceTopics.Config.scope("FaxUserPreferences.GetUnsignedIntegerValue"))
            {
                TraceTopics.Config.note("settingName={}", settingName);
                string value = GetValue(settingName);
                UInt32 answer = 0;
                if (value != null)
                {
                    try
                    {
                        answer = UInt32.Parse(value);
                    }
                    catch (Exception e)
                    {
                        TraceTopics.Config.exception(e, "Unable to parse value {} into a valid unsigned integer", value);
                    }
                }

                return answer;
            }

        }
    #endregion

    #region Properties

        /// <summary>
        /// Gets or sets the default fax from name.
        /// </summary>
        public string DefaultFromName
        {
            get { return GetValue(FaxUserPreferences.FROM_NAME); }
            set { SetValue(FaxUserPreferences.FROM_NAME, value); }
        }

        /// <summary>
        /// Gets or sets the default fax from company.
        /// </summary>
        public string DefaultFromCompany
        {
            get { return GetValue(FaxUserPreferences.FROM_COMPANY); }
            set { SetValue(FaxUserPreferences.FROM_COMPANY, value); }
        }

        /// <summary>
        /// Gets or sets the default fax from fax phone number.
        /// </summary>
        public string DefaultFromFax
        {
            get { return GetValue(FaxUserPreferences.FROM_PHONE_FAX); }
            set { SetValue(FaxUserPreferences.FROM_PHONE_FAX, value); }
        }

        /// <summary>
        /// Gets or sets the default fax from voice phone number.
        /// </summary>
        public string DefaultFromVoice
        {
            get { return GetValue(FaxUserPreferences.FROM_PHONE_VOICE); }
            set { SetValue(FaxUserPreferences.FROM_PHONE_VOICE, value); }
        }

        /// <summary>
        /// Gets or sets the default page header.
        /// </summary>
        public string PageHeader
        {
            get { return GetValue(FaxUserPreferences.HEADER); }
            set { SetValue(FaxUserPreferences.HEADER, value); }
        }

        /// <summary>
        /// Gets or sets the default retry attempts.
        /// </summary>
        public int RetryAttempts
        {
            get { return GetIntegerValue(FaxUserPreferences.RETRIES); }
            set { SetValue(FaxUserPreferences.RETRIES, value); }
        }

        /// <summary>
        /// Gets a value indicating if retry attempt is valid.
        /// </summary>
        public bool RetryAttemptsValid
        {
            // True whenever the setting is present, even if its text would not parse as an
            // integer.
            get { return GetValue(FaxUserPreferences.RETRIES) != null; }
        }

        /// <summary>
        /// Gets or sets the default retry delay.
        /// </summary>
        public int RetryDelay
        {
            get { return GetIntegerValue(FaxUserPreferences.RETRY_DELAY); }
            set { SetValue(FaxUserPreferences.RETRY_DELAY, value); }
        }

        /// <summary>
        /// Gets a value indicating if retry delay is valid.
        /// </summary>
        public bool RetryDelayValid
        {
            get { return GetValue(FaxUserPreferences.RETRY_DELAY) != null; }
        }

        /// <summary>
        /// Gets or sets the default station ID.
        /// </summary>
        public string StationId
        {
            get { return GetValue(FaxUserPreferences.SENDER_ID); }
            set { SetValue(FaxUserPreferences.SENDER_ID, value); }
        }

        /// <summary>
        /// Gets or sets the default delivery type.
        /// </summary>
        public FaxDeliveryType DeliveryType
        {
            // The stored integer is cast without range checking, so an unknown number gives an
            // undefined FaxDeliveryType value.
            get { return (FaxDeliveryType)GetIntegerValue(FaxUserPreferences.SEND_TIME_OPTION); }
            set { SetValue(FaxUserPreferences.SEND_TIME_OPTION, (int)value); }
        }

        /// <summary>
        /// Gets a value indicating if delivery type is valid.
        /// </summary>
        public bool DeliveryTypeValid
        {
            get { return GetValue(FaxUserPreferences.SEND_TIME_OPTION) != null; }
        }

        /// <summary>
        /// Gets or sets the earliest delivery datetime.
        /// </summary>
        public DateTime EarliestDelivery
        {
            get 
            {
                // A stored 0, missing or unparsable value all yield ConvertTime.Origin rather than
                // a converted time.
                DateTime retVal = ConvertTime.Origin;
                uint t = GetUnsignedIntegerValue(FaxUserPreferences.SEND_TIME);
                if (t != 0)
                {
                    retVal = ConvertTime.ToDateTime(t);
                }

                return retVal;
            }
            set { SetValue(FaxUserPreferences.SEND_TIME, value); }
        }

        /// <summary>
        /// Gets a value indicating if earliest delivery is valid.
        /// </summary>
        public bool EarliestDeliveryValid
        {
            get { return GetValue(FaxUserPreferences.SEND_TIME) != null; }
        }

        /// <summary>
        /// Gets or sets the off peak begin datetime.
        /// </summary>
        public DateTime OffPeakBegin
        {
            get 
            {
                DateTime retVal = ConvertTime.Origin;
                uint t = GetUnsignedIntegerValue(FaxUserPreferences.CHEAP_BEGIN);
                if (t != 0)
                {
                    retVal = ConvertTime.ToDateTime(t);
                }

                return retVal;
            }
            set { SetValue(FaxUserPreferences.CHEAP_BEGIN, value); }
        }

        /// <summary>
        /// Gets a value indicating if off peak begin is valid.
        /// </summary>
        public bool OffPeakBeginValid
        {
            get { return GetValue(FaxUserPreferences.CHEAP_BEGIN) != null; }
        }

        /// <summary>
        /// Gets or sets the off peak end datetime.
        /// </summary>
        public DateTime OffPeakEnd
        {
            get 
            {
                DateTime retVal = ConvertTime.Origin;
                uint t = GetUnsignedIntegerValue(FaxUserPreferences.CHEAP_END);
                if (t != 0)
                {
                    retVal = ConvertTime.ToDateTime(t);
                }

                return retVal;
            }
            set { SetValue(FaxUserPreferences.CHEAP_END, value); }
        }

        /// <summary>
        /// Gets a value indicating if off peak end is valid.
        /// </summary>
        public bool OffPeakEndValid
        {
            get { return GetValue(FaxUserPreferences.CHEAP_END) != null; }
        }

        /// <summary>
        /// Gets or sets the transmission speed.
        /// </summary>
        public int TransmissionSpeed
        {
            get { return GetIntegerValue(FaxUserPreferences.FAX_SPEED); }
            set { SetValue(FaxUserPreferences.FAX_SPEED, value); }
        }

        /// <summary>
        /// Gets a value indicating if transmission speed is valid.
        /// </summary>
        public bool TransmissionSpeedValid
        {
            get { return GetValue(FaxUserPreferences.FAX_SPEED) != null; }
        }

        /// <summary>
        /// Gets or sets the default fax group.
        /// </summary>
        public string DefaultFaxGroup
        {
            get { return GetValue(FaxUserPreferences.FAX_GROUP); }
            set { SetValue(FaxUserPreferences.FAX_GROUP, value); }
        }

        /// <summary>
        /// Gets or sets the pagination setting.
        /// </summary>
        public int Pagination
        {
            get { return GetIntegerValue(FaxUserPreferences.PAGINATION); }
            set { SetValue(FaxUserPreferences.PAGINATION, value); }
        }

        /// <summary>
        /// Gets a value indicating if pagination setting is valid.
        /// </summary>
        public bool PaginationValid
        {
            get { return GetValue(FaxUserPreferences.PAGINATION) != null; }
        }

        /// <summary>
        /// Gets or sets the notify on success setting.
        /// </summary>
        public bool NotifyOnSuccess
        {
            // Only the exact value 1 reads as true; any other number, missing or bad text reads as
            // false.
            get { return GetIntegerValue(FaxUserPreferences.NOTIFY_ON_SUCCESS) == 1; }
            // Stores "1" for true and "0" for false.
            set { SetValue(FaxUserPreferences.NOTIFY_ON_SUCCESS, Convert.ToInt32(value)); }
        }

        /// <summary>
        /// Gets a value indicating if notify on success setting is valid.
        /// </summary>
        public bool NotifyOnSuccessValid
        {
            get { return GetValue(FaxUserPreferences.NOTIFY_ON_SUCCESS) != null; }
        }

        /// <summary>
        /// Gets or sets the notify on failure setting.
        /// </summary>
        public bool NotifyOnFailure
        {
            get { return GetIntegerValue(FaxUserPreferences.NOTIFY_ON_FAILURE) == 1; }
            set { SetValue(FaxUserPreferences.NOTIFY_ON_FAILURE, Convert.ToInt32(value)); }
        }

        /// <summary>
        /// Gets a value indicating if notify on failure setting is valid.
        /// </summary>
        public bool NotifyOnFailureValid
        {
            get { return GetValue(FaxUserPreferences.NOTIFY_ON_FAILURE) != null; }
        }

        /// <summary>
        /// Gets or sets the notification email address.
        /// </summary>
        public string NotificationEmail
        {
            get { return GetValue(FaxUserPreferences.NOTIFICATION_EMAIL); }
            set { SetValue(FaxUserPreferences.NOTIFICATION_EMAIL, value); }
        }

        /// <summary>
        /// Gets or sets the failure email address.
        /// </summary>
        public string FailureEmail
        {
            get { return GetValue(FaxUserPreferences.FAILURE_EMAIL); }
            set { SetValue(FaxUserPreferences.FAILURE_EMAIL, value); }
        }

        /// <summary>
        /// Gets or sets the default cover page.
        /// </summary>
        public string DefaultCoverPage
        {
            get { return GetValue(FaxUserPreferences.COVER_PAGE); }
            set { SetValue(FaxUserPreferences.COVER_PAGE, value); }
        }

        /// <summary>
        /// Gets or sets the save sent items setting.
        /// </summary>
        public bool SaveSentItems
        {
            get { return GetIntegerValue(FaxUserPreferences.SAVE_SENT_ITEMS) == 1; }
            set { SetValue(FaxUserPreferences.SAVE_SENT_ITEMS, Convert.ToInt32(value)); }
        }

        /// <summary>
        /// Gets a value indicationg if the save sent items setting is valid.
        /// </summary>
        public bool SaveSentItemsValid
        {
            get { return GetValue(FaxUserPreferences.SAVE_SENT_ITEMS) != null; }
        }

        /// <summary>
        /// Gets or sets the default comment.
        /// </summary>
        public string DefaultComment
        {
            get { return GetValue(FaxUserPreferences.DEFAULT_COMMENT); }
            set { SetValue(FaxUserPreferences.DEFAULT_COMMENT, value); }
        }

        /// <summary>
        /// Gets or sets the display monitor setting.
        /// </summary>
        public bool DisplayMonitor
        {
            get { return GetIntegerValue(FaxUserPreferences.DISPLAY_MONITOR) == 1; }
            set { SetValue(FaxUserPreferences.DISPLAY_MONITOR, Convert.ToInt32(value)); }
        }

        /// <summary>
        /// Gets a value indicatin if the display moniitor setting is valid.
        /// </summary>
        public bool DisplayMonitorValid
        {
            get { return GetValue(FaxUserPreferences.DISPLAY_MONITOR) != null; }
        }

        /// <summary>
        /// Gets or sets the default account code.
        /// </summary>
        public string DefaultAccountCode
        {
            get { return GetValue(FaxUserPreferences.ACCOUNT_CODE); }
            set { SetValue(FaxUserPreferences.ACCOUNT_CODE, value); }
        }

    #endregion

    #region Data

        private static readonly string FROM_NAME = "DefaultFromName";
        private static readonly string FROM_PHONE_VOICE = "DefaultFromVoicePhone";
        private static readonly string FROM_PHONE_FAX = "DefaultFromFaxPhone";
        private static readonly string FROM_COMPANY = "DefaultFromCompany";
        private static readonly string HEADER = "DefaultPageHeader";
        private static readonly string RETRIES = "DefaultRetries";
        private static readonly string RETRY_DELAY = "DefaultRetryDelay";
        private static readonly string SENDER_ID = "DefaultSenderID";
        private static readonly string SEND_TIME_OPTION = "DefaultSendTimeOption";
        private static readonly string SEND_TIME = "DefaultSendTime";
        private static readonly string CHEAP_BEGIN = "DefaultCheapBegin";
        private static readonly string CHEAP_END = "DefaultCheapEnd";
        private static readonly string FAX_GROUP = "DefaultDeviceGroup";
        private static readonly string FAX_SPEED = "DefaultBPS";
        private static readonly string PAGINATION = "FaxViewerPagination";
        private static readonly string NOTIFY_ON_SUCCESS = "FaxEmailNotifySuccess";
        private static readonly string NOTIFICATION_EMAIL = "FaxNotifyAddressSuccess";
        private static readonly string NOTIFY_ON_FAILURE = "FaxEmailNotifyFailure";
        private static readonly string FAILURE_EMAIL = "FaxNotifyAddressFailure";
        private static readonly string COVER_PAGE = "FaxCoverPage";
        private static readonly string SAVE_SENT_ITEMS = "FaxSaveSentItems";
        private static readonly string DEFAULT_COMMENT = "FaxDefaultComment";
        private static readonly string DISPLAY_MONITOR = "DisplayFaxMonitor";
        private static readonly string ACCOUNT_CODE = "DefaultFaxAccountCode";

        // The private data members...
        private System.Collections.Hashtable _Values = new System.Collections.Hashtable(); 

    #endregion

    #region System.ICloneable implementation
        /// <summary>
        /// Constructs an object of this type from another
        /// one of the same type.  This is the basic constructor
        /// used by the Clone() method.
        /// </summary>
        /// <param name="preferences">The original object.</param>
        protected FaxUserPreferences(FaxUserPreferences preferences)
        {
            // Cloning the table gives the copy its own set of entries; keys and values are
            // strings, so later changes to either object do not affect the other.
            _Values = (System.Collections.Hashtable)preferences._Values.Clone();
        }
        /// <summary>
        /// Creates a clone of this object.
        /// </summary>
        /// <returns>A clone of this object.</returns>
        public object Clone()
        {
            return new FaxUserPreferences(this);
        }
        #endregion
}
}
