/*
 * Keeps one shared cache of fax configuration made of three layers: server-wide fax settings, the
 * current user's fax preferences, and pending local overrides written through the property
 * setters. Each preference getter first returns an override whose bit is set in
 * _UpdatedUserPreferences, then a present user preference, then the server value where a setting
 * has one. ConnManager callbacks drive the lifecycle: a new connection starts watching six
 * directory attributes of the user, and a new or restored connection reloads both caches on a
 * worker thread, which sets DataSyncCompleteEvent when it ends. Flush merges the overrides into
 * the user preferences and sends them on another thread; when the server reports an error, it
 * keeps a Base64 copy of the request in local settings. A later refresh falls back to that copy
 * when the server read also fails. Most cached reads assume a refresh has already filled the
 * underlying objects.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading;

using PELMEDEX.ThinBridge;
using PELMEDEX.ThinBridge.Types;

using PELMEDEX.IceLib;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.Internal;
using PELMEDEX.IceLib.Interactions;
using PELMEDEX.IceLib.UnifiedMessaging;
using PELMEDEX.IceLib.People;
using PELMEDEX.IceLib.Interactions.SimpleObjects;
using PELMEDEX.IceLib.People.Configuration.Settings;

using PELMEDEX.Windows.Forms;
using PELMEDEX.ThinFax.Desktop;

namespace PELMEDEX.ThinFax.Config
{
	/// <summary>
	/// A single instance exists: the constructor is private and the static _Instance field creates
	/// it during type initialization, after which ConnManager calls the connection callbacks on it.
	/// </summary>
	public sealed class ConfigurationManager  : IConnManagerCallback
	{
    #region private fields

	/// <summary>
	/// Guards only _DataAvailable, so DataAvailable can be polled without waiting on the longer
	/// refresh and flush locks.
	/// </summary>
	private object _SyncRoot = new object();
	/// <summary>
	/// Serializes the refresh and flush worker threads, so preferences are never sent while a
	/// refresh is replacing _FaxUserPreferences, and a refresh never reads while a flush is
	/// merging.
	/// </summary>
	private object _readWriteLock = new object();
	/// <summary>
	/// Setters take this lock to write a value and its flag together; the flush thread holds it
	/// while merging, so no setter can slip a value in between copying the overrides and clearing
	/// the flags. Getters read without it.
	/// </summary>
	private object _userPreferenceLock = new object();

	#region cached FaxUserPreferences

	/// <summary>
	/// These starting values are never returned as they stand: a getter uses an override field only
	/// when its flag is set, and the setter that sets the flag writes the field first.
	/// </summary>
	private int _TransmissionSpeed = -1;
	private int _RetryAttempts = -1;
	private int _RetryDelay = -1;
	private DateTime _EarliestDelivery = ConvertTime.Origin;
	private DateTime _OffPeakBegin = ConvertTime.Origin;
	private DateTime _OffPeakEnd = ConvertTime.Origin;
	private int _Pagination = -1;
	private bool _NotifyOnFailure = true;
	private bool _DisplayMonitor = true;
	
	#endregion

	/// <summary>
	/// Attribute names handed to UserSettings.StartWatching; the User* getters look up the same
	/// names.
	/// </summary>
	ArrayList _userAttributeNames = new ArrayList();

	#endregion private fields

    #region constructors
    /// <summary>
    /// Runs from the initializer of the static _Instance field, so only statics declared above that
    /// field are set here; the storage keys declared further down are still null at this point.
    /// </summary>
    private ConfigurationManager()
    {
	    // Starts signaled so Synchronizing reads false and waiters do not block before the first
	    // refresh; the watch event starts unsignaled, so a refresh that begins before any
	    // StartWatching waits for it.
	    _DataSyncCompleteEvent = new ManualResetEvent(true);
	    _StartWatchingCompleteEvent = new ManualResetEvent(false);
	    
	    _userAttributeNames.Add(DISPLAY_NAME);
	    _userAttributeNames.Add(EXTENSION);
	    _userAttributeNames.Add(EMAIL_ADDRESS);
	    _userAttributeNames.Add(PRIMARY_FAX);
	    _userAttributeNames.Add(DEPARTMENT_NAME);
	    _userAttributeNames.Add(BUSINESS_PHONE);
	
	    // Subscribing comes last, after the events and attribute names that the callbacks depend
	    // on have been created.
	    ConnManager.Subscribe(this);
    }
    #endregion constructors

    #region public properties

	// readonly

	#region Config methods

		public static ConfigurationManager Instance
		{
			// Never null for callers, because the instance is built during type initialization
			// before this getter can run.
			get
			{
				return _Instance;
			}
		}
	
		public static bool Synchronizing
		{
			get
			{
				// WaitOne with a zero timeout only polls: it returns true when the event is set.
				// So Synchronizing is true from the moment RefreshCache resets the event until the
				// refresh thread's finally block sets it again.
				return !_Instance._DataSyncCompleteEvent.WaitOne(0, false);
			}
		}
		
		public static ManualResetEvent DataSyncCompleteEvent
		{
			get
			{
				// Callers can block on this until a refresh ends. It is set after a failed refresh
				// too, so DataAvailable must still be checked afterwards.
				return _Instance._DataSyncCompleteEvent;
			}
		}
		
		public static bool DataAvailable
		{
			get
			{
				// True only after a refresh that loaded the server settings and the user
				// preferences without an exception and passed the watch gate; each refresh clears
				// it first.
				bool available;
				lock(_Instance._SyncRoot)
				{
					available =_Instance._DataAvailable;
				}
				return available;
			}
		}
	
		public ReadOnlyCollection<string> CoverPages
		{
			get
			{
				// Comes from the server settings of the last refresh only; until a refresh assigns
				// _FaxServerSettings the field is null and this access throws.
				return _FaxServerSettings.CoverPages;
			}
		}
		
		public ReadOnlyCollection<string> FaxGroups
		{
			get
			{
				return _FaxServerSettings.FaxGroups;
			}
		}
		
	#endregion
	
	// read and write
	
	#region FaxServerSettings

	#region PageHeader

		public string PageHeader
		{
			get
			{
				// An override wins even when it is null, then a non-null user preference, then the
				// server default; the other string settings follow the same order. Example: after
				// PageHeader = null the mask gains 0x01, so null is returned instead of the server
				// header until a flush clears the flag.
				if((_UpdatedUserPreferences & UpdatedUserPreference.PageHeader) != 0)
					return _PageHeader;
					
				if(_FaxUserPreferences.PageHeader != null)
					return _FaxUserPreferences.PageHeader;
				
				return _FaxServerSettings.PageHeader;
			}
			set
			{
				// Every setter has this shape: store the value and OR in its bit under one lock.
				// The value reaches the server only on the next Flush; until then it lives only in
				// this process.
				lock(_userPreferenceLock)
				{
					_PageHeader = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.PageHeader;
				}
			}
		}

	#endregion

	#region DefaultFromName

		public string DefaultFromName
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.FromName) != 0)
					return _FromName;
				
				if(_FaxUserPreferences.DefaultFromName != null)
					return _FaxUserPreferences.DefaultFromName;
				
				return _FaxServerSettings.DefaultFromName;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_FromName = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.FromName;
				}
			}
		}
		
	#endregion

	#region DefaultFromCompany

		public string DefaultFromCompany
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.FromCompany) != 0)
					return _FromCompany;

				if(_FaxUserPreferences.DefaultFromCompany != null)
					return _FaxUserPreferences.DefaultFromCompany;
				
				return _FaxServerSettings.DefaultFromCompany;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_FromCompany = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.FromCompany;
				}
			}
		}
		
	#endregion

	#region DefaultFromFax

		public string DefaultFromFax
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.FromFax) != 0)
					return _FromFax;
				
				if(_FaxUserPreferences.DefaultFromFax != null)
					return _FaxUserPreferences.DefaultFromFax;
				
				return _FaxServerSettings.DefaultFromFax;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_FromFax = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.FromFax;
				}
			}
		}
		
	#endregion

	#region DefaultFromVoice

		public string DefaultFromVoice
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.FromVoice) != 0)
					return _FromVoice;
				
				if(_FaxUserPreferences.DefaultFromVoice != null)
					return _FaxUserPreferences.DefaultFromVoice;

				return _FaxServerSettings.DefaultFromVoice;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_FromVoice = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.FromVoice;
				}
			}
		}
		
	#endregion

	#region DefaultCoverPage

		public string DefaultCoverPage
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.CoverPage) != 0)
					return _CoverPage;
				
				if(_FaxUserPreferences.DefaultCoverPage != null)
					return _FaxUserPreferences.DefaultCoverPage;
								
				return _FaxServerSettings.DefaultCoverPage;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_CoverPage = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.CoverPage;
				}
			}
		}
		
	#endregion

	#region TransmissionSpeed

		public int TransmissionSpeed
		{
			get
			{
				// Numeric settings decide whether the user tier applies by its Valid flag instead
				// of by null, since an int cannot be null.
				if((_UpdatedUserPreferences & UpdatedUserPreference.TransmissionSpeed) != 0)
					return _TransmissionSpeed;
				
				if(_FaxUserPreferences.TransmissionSpeedValid)
					return _FaxUserPreferences.TransmissionSpeed;
					
				return _FaxServerSettings.TransmissionSpeed;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_TransmissionSpeed = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.TransmissionSpeed;
				}
			}
		}
		
		public bool TransmissionSpeedValid
		{
			get
			{
				// True when any of the three tiers holds a value. When it is false, the getter
				// still returns the server's TransmissionSpeed, so callers should test this first.
				if(( (_UpdatedUserPreferences & UpdatedUserPreference.TransmissionSpeed) != 0 ) ||
					_FaxUserPreferences.TransmissionSpeedValid ||
					_FaxServerSettings.TransmissionSpeedValid)
				{
					return true;
				}
				
				return false;
			}
		}

	#endregion
	
	#region DefaultFaxGroup

		public string DefaultFaxGroup
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.FaxGroup) != 0)
					return _FaxGroup;
				
				if(_FaxUserPreferences.DefaultFaxGroup != null)
					return _FaxUserPreferences.DefaultFaxGroup;
					
				return _FaxServerSettings.DefaultFaxGroup;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_FaxGroup = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.FaxGroup;
				}
			}
		}
		
	#endregion
	
	#region RetryAttempts
	
		public int RetryAttempts
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.RetryAttempts) != 0)
					return _RetryAttempts;
					
				// Example: with no override and RetryAttemptsValid false on the user preferences,
				// the server's RetryAttempts is returned even if the user object carries some
				// number.
				if(_FaxUserPreferences.RetryAttemptsValid)
					return _FaxUserPreferences.RetryAttempts;
					
				return _FaxServerSettings.RetryAttempts;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_RetryAttempts = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.RetryAttempts;
				}
			}
		}
		
		public bool RetryAttemptsValid
		{
			get
			{
				if( ((_UpdatedUserPreferences & UpdatedUserPreference.RetryAttempts) != 0) ||
					_FaxUserPreferences.RetryAttemptsValid ||
					_FaxServerSettings.RetryAttemptsValid)
				{
					return true;
				}
				
				return false;
			}
		}
		
	#endregion
	
	#region RetryDelay

		public int RetryDelay
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.RetryDelay) != 0)
					return _RetryDelay;
					
				if(_FaxUserPreferences.RetryDelayValid)
					return _FaxUserPreferences.RetryDelay;
					
				return _FaxServerSettings.RetryDelay;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_RetryDelay = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.RetryDelay;
				}
			}
		}

		public bool RetryDelayValid
		{
			get
			{
				// Same three-tier check as TransmissionSpeedValid, with the RetryDelay bit 0x200.
				if( ((_UpdatedUserPreferences & UpdatedUserPreference.RetryDelay) != 0) ||
					_FaxUserPreferences.RetryDelayValid ||
					_FaxServerSettings.RetryDelayValid)
				{
					return true;
				}
				
				return false;
			}
		}

	#endregion

	#region AnswerTimeout ( Read Only )

		public int AnswerTimeout
		{
			get
			{
				// Read-only and taken straight from the server settings: it has no override bit,
				// no user tier, and Flush never sends it.
				return _FaxServerSettings.AnswerTimeout;
			}
		}
		
		public bool AnswerTimeoutValid
		{
			get
			{
				return _FaxServerSettings.AnswerTimeoutValid;
			}
		}

	#endregion

	#region StationId

		public string StationId
		{
			get
			{
				// StationId uses the same three-tier rule; a non-null user value, even an empty
				// one, hides the server's station id.
				if((_UpdatedUserPreferences & UpdatedUserPreference.StationId) != 0)
					return _StationId;
				
				if( _FaxUserPreferences.StationId != null)
					return _FaxUserPreferences.StationId;
				
				return _FaxServerSettings.StationId;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_StationId = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.StationId;
				}
			}
		}

	#endregion
	
	#endregion
	#region FaxUserPreferences

	#region DeliveryType
	
		public FaxDeliveryType DeliveryType
		{
			get
			{
				// From here on the settings have no server tier: without an override, the user
				// preference is returned as it stands, even when its Valid flag is false.
				if((_UpdatedUserPreferences & UpdatedUserPreference.DeliveryType) != 0)
					return _DeliveryType;
					
				return _FaxUserPreferences.DeliveryType;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_DeliveryType = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.DeliveryType;
				}
			}
		}
		
		public bool DeliveryTypeValid
		{
			get
			{
				// Two tiers only: a pending override or a valid user value. No server setting
				// stands behind it.
				if((_UpdatedUserPreferences & UpdatedUserPreference.DeliveryType) != 0 ||
					_FaxUserPreferences.DeliveryTypeValid)
				{
					return true;
				}

				return false;
			}
		}

	#endregion

	#region EarliestDelivery

		public DateTime EarliestDelivery
		{
			get
			{
				// DateTime preferences keep their override in a field that starts at
				// ConvertTime.Origin; only the set flag makes it visible.
				if((_UpdatedUserPreferences & UpdatedUserPreference.EarliestDelivery) != 0)
					return _EarliestDelivery;
					
				return _FaxUserPreferences.EarliestDelivery;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_EarliestDelivery = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.EarliestDelivery;
				}
			}
		}
		
		public bool EarliestDeliveryValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.EarliestDelivery) != 0 ||
					_FaxUserPreferences.EarliestDeliveryValid)
				{
					return true;
				}
				
				return false;
			}
		}
		
	#endregion
	
	#region OffPeakBegin

		public DateTime OffPeakBegin
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.OffPeakBegin) != 0)
					return _OffPeakBegin;
					
				// When no refresh has loaded user preferences yet and no override is set,
				// _FaxUserPreferences is null and this read throws.
				return _FaxUserPreferences.OffPeakBegin;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_OffPeakBegin = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.OffPeakBegin;
				}
			}
		}
		
		public bool OffPeakBeginValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.OffPeakBegin) != 0 ||
					_FaxUserPreferences.OffPeakBeginValid)
				{
					return true;
				}
				
				return false;
			}
		}
		
	#endregion

	#region OffPeakEnd

		public DateTime OffPeakEnd
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.OffPeakEnd) != 0)
					return _OffPeakEnd;
					
				return _FaxUserPreferences.OffPeakEnd;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_OffPeakEnd = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.OffPeakEnd;
				}
			}
		}
		
		public bool OffPeakEndValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.OffPeakEnd) != 0 ||
					_FaxUserPreferences.OffPeakEndValid)
				{
					return true;
				}
				
				return false;
			}
		}
		
		#endregion

	#region Pagination

		public int Pagination
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.Pagination) != 0)
					return _Pagination;
					
				// Pagination has no server default; PaginationValid tells whether the returned
				// value comes from an override or a valid user entry.
				return _FaxUserPreferences.Pagination;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_Pagination = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.Pagination;
				}
			}
		}
			
		public bool PaginationValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.Pagination) != 0 ||
					_FaxUserPreferences.PaginationValid)
				{
					return true;
				}
				
				return false;
			}
		}

	#endregion

	#region NotifyOnSuccess

		public bool NotifyOnSuccess
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.NotifyOnSuccess) != 0)
					return _NotifyOnSuccess;
				
				// The override starts false, but that value never shows, because the bit 0x10000
				// is set only together with a real assignment.
				return _FaxUserPreferences.NotifyOnSuccess;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_NotifyOnSuccess = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.NotifyOnSuccess;
				}
			}
		}
		
		public bool NotifyOnSuccessValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.NotifyOnSuccess) != 0 ||
					_FaxUserPreferences.NotifyOnSuccessValid)
				{
					return true;
				}
				
				return false;
			}
		}
		
	#endregion
				
	#region NotifyOnFailure

		public bool NotifyOnFailure
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.NotifyOnFailure) != 0)
					return _NotifyOnFailure;
				
				return _FaxUserPreferences.NotifyOnFailure;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_NotifyOnFailure = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.NotifyOnFailure;
				}
			}
		}
		
		public bool NotifyOnFailureValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.NotifyOnFailure) != 0 ||
					_FaxUserPreferences.NotifyOnFailureValid)
				{
					return true;
				}
					
				return false;
			}
		}

	#endregion

	#region NotificationEmail

		public string NotificationEmail
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.NotificationEmail) != 0)
					return _NotificationEmail;
					
				// NotificationEmail has no Valid property, so a null user value passes straight
				// through to the caller.
				return _FaxUserPreferences.NotificationEmail;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_NotificationEmail = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.NotificationEmail;
				}
			}
		}
			
	#endregion
		
	#region FailureEmail
	
		public string FailureEmail
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.FailureEmail) != 0)
					return _FailureEmail;
					
				// Like NotificationEmail, a null or empty value is returned unchanged; it is not
				// replaced by anything else.
				return _FaxUserPreferences.FailureEmail;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_FailureEmail = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.FailureEmail;
				}
			}
		}

	#endregion

	#region SaveSentItems

		public bool SaveSentItems
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.SaveSentItems) != 0)
					return _SaveSentItems;
				
				return _FaxUserPreferences.SaveSentItems;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_SaveSentItems = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.SaveSentItems;
				}
			}
		}
			
		public bool SaveSentItemsValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.SaveSentItems) != 0 ||
					_FaxUserPreferences.SaveSentItemsValid)
				{
					return true;
				}
				
				return false;
			}
		}
		
	#endregion

	#region DefaultComment

		public string DefaultComment
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.DefaultComment) != 0)
					return _DefaultComment;
					
				// No Valid property and no server tier; without an override the user's stored
				// comment is returned as it stands.
				return _FaxUserPreferences.DefaultComment;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_DefaultComment = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.DefaultComment;
				}
			}
		}

	#endregion
	
	#region DisplayMonitor

		public bool DisplayMonitor
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.DisplayMonitor) != 0)
					return _DisplayMonitor;
				
				// The override starts true, but it is returned only after a setter has set the
				// DisplayMonitor bit.
				return _FaxUserPreferences.DisplayMonitor;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_DisplayMonitor = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.DisplayMonitor;
				}
			}
		}

		public bool DisplayMonitorValid
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.DisplayMonitor) != 0 ||
					_FaxUserPreferences.DisplayMonitorValid)
				{
					return true;
				}

				return false;
			}
		}
		
	#endregion
		
	#region DefaultAccountCode

	public string DefaultAccountCode
		{
			get
			{
				if((_UpdatedUserPreferences & UpdatedUserPreference.DefaultAccountCode) != 0)
					return _DefaultAccountCode;
					
				// This is the last overridable preference, bit 0x800000 in UpdatedUserPreference.
				return _FaxUserPreferences.DefaultAccountCode;
			}
			set
			{
				lock(_userPreferenceLock)
				{
					_DefaultAccountCode = value;
					_UpdatedUserPreferences |= UpdatedUserPreference.DefaultAccountCode;
				}
			}
		}
	#endregion

	#endregion

	#region UserSettings
	
		#region Identities

		/// <summary>
		/// These names serve both as the watch list built in the constructor and as the lookup keys
		/// of the User* getters, so changing one changes both.
		/// </summary>
		private readonly static string DISPLAY_NAME = "displayName";
		
		private readonly static string EXTENSION = "Extension";
		
		private readonly static string EMAIL_ADDRESS = "emailAddress";
		private readonly static string PRIMARY_FAX = "phonePrimaryFax";
		private readonly static string DEPARTMENT_NAME = "departmentName";
		private readonly static string BUSINESS_PHONE = "phoneBusiness1";
		private static ConfigurationManager _Instance = new ConfigurationManager(); // after the names above, which the constructor reads
		
		#endregion
		
		#region UserDisplayName
		
		public string UserDisplayName
		{
			get
			{
				// Reads through _UserSettings, which StartWatching creates and the stop completion
				// can set back to null; before the first StartWatching this access throws.
				return _UserSettings.GetAttributeAsString(DISPLAY_NAME);
			}
		}
		
		#endregion

		#region UserExtension
		
		public string UserExtension
		{
			get
			{
				return _UserSettings.GetAttributeAsString(EXTENSION);
			}
		}

		#endregion
		
		#region UserEmail
		
		public string UserEmail
		{
			get
			{
				return _UserSettings.GetAttributeAsString(EMAIL_ADDRESS);
			}
		}
		
		#endregion
		
		#region UserFax
		
		public string UserFax
		{
			get
			{
				return _UserSettings.GetAttributeAsString(PRIMARY_FAX);
			}
		}

		#endregion
		
		#region UserPhone
		
		public string UserPhone
		{
			get
			{
				// The phone number is read from the attribute named by BUSINESS_PHONE, one of the
				// six attributes watched.
				return _UserSettings.GetAttributeAsString(BUSINESS_PHONE);
			}
		}
		
		#endregion
		
		#region UserDepartment
		
		public string UserDepartment
		{
			get
			{
				return _UserSettings.GetAttributeAsString(DEPARTMENT_NAME);
			}
		}
		
		#endregion

	#endregion
    #endregion public properties

    #region private properties
    #endregion private properties

    #region public accessors
    #endregion public accessors

    #region private accessors
	#endregion private accessors

    #region public functions

	#region UpdatedUserPreference Enum
		/// <summary>
		/// One bit per overridable preference, 24 in all, from 0x01 to 0x800000; AnswerTimeout and
		/// the lists have none. Example: setting DefaultFromName and RetryAttempts leaves the mask
		/// at 0x02 | 0x100 = 0x102. A new preference needs a new bit, an override field, the
		/// property and a branch in FlushCacheThreadOperation.
		/// </summary>
		[FlagsAttribute]
		private enum UpdatedUserPreference : uint
		{
			None = 0x00,
			PageHeader = 0x01,
			FromName = 0x02,
			FromCompany = 0x04,
			FromFax = 0x08,
			FromVoice = 0x10,
			CoverPage = 0x20,
			TransmissionSpeed = 0x40,
			FaxGroup = 0x80,
			RetryAttempts = 0x100,
			RetryDelay = 0x200,
			StationId = 0x400,
			DeliveryType = 0x800,
			EarliestDelivery = 0x1000,
			OffPeakBegin = 0x2000,
			OffPeakEnd = 0x4000,
			Pagination = 0x8000,
			NotifyOnSuccess = 0x10000,
			NotifyOnFailure = 0x20000,
			NotificationEmail = 0x40000,
			FailureEmail = 0x80000,
			SaveSentItems = 0x100000,
			DefaultComment = 0x200000,
			DisplayMonitor = 0x400000,
			DefaultAccountCode = 0x800000
		}
	#endregion
		
	#region FlushCacheThreadOperation()
		/// <summary>
		/// Runs on the thread started by Flush. It merges every flagged override into a copy of the
		/// user preferences, sends the result, and then adopts the copy as the new cache and clears
		/// the flags.
		/// </summary>
		private void FlushCacheThreadOperation()
		{
			using(ScopeTrace trace = TraceTopics.Config.scope("FlushCacheThreadOperation"))
			{
				// The only place that holds both locks, always in this order. Setters therefore
				// block for the whole network round trip, and a refresh cannot interleave with it.
				lock(_readWriteLock)
				{
					lock(_userPreferenceLock)
					{
						try
						{	
	                        FaxUserPreferences userPreferences;
	                        Message faxUserConfigurationMessage, response;
	                        int result;
	                        string problemMessage;
	                        string[] groups;

	                        // A copy is merged so the cache stays untouched if anything below
	                        // throws. With no preferences loaded yet, this call throws instead and
	                        // the catch logs it.
	                        userPreferences = _FaxUserPreferences.Clone() as FaxUserPreferences;
	                            
	                        // Each of the 24 flags has a branch like this one. Fields whose flag
	                        // is clear keep the value from the last refresh.
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.FromName) != 0)
	                        {
	                            userPreferences.DefaultFromName = _FromName;
	                        }
	                        
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.FromCompany) != 0)
	                        {
	                            userPreferences.DefaultFromCompany = _FromCompany;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.FromFax) != 0)
	                        {
	                            userPreferences.DefaultFromFax = _FromFax;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.FromVoice) != 0)
	                        {
	                            userPreferences.DefaultFromVoice = _FromVoice;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.PageHeader) != 0)
	                        {
	                            userPreferences.PageHeader = _PageHeader;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.RetryAttempts) != 0)
	                        {
	                            userPreferences.RetryAttempts = _RetryAttempts;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.RetryDelay) != 0)
	                        {
	                            userPreferences.RetryDelay = _RetryDelay;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.StationId) != 0)
	                        {
	                            userPreferences.StationId = _StationId;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.DeliveryType) != 0)
	                        {
	                            userPreferences.DeliveryType = _DeliveryType;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.EarliestDelivery) != 0)
	                        {
	                            userPreferences.EarliestDelivery = _EarliestDelivery;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.OffPeakBegin) != 0)
	                        {
	                            userPreferences.OffPeakBegin = _OffPeakBegin;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.OffPeakEnd) != 0)
	                        {
	                            userPreferences.OffPeakEnd = _OffPeakEnd;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.TransmissionSpeed) != 0)
	                        {
	                            userPreferences.TransmissionSpeed = _TransmissionSpeed;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.FaxGroup) != 0)
	                        {
	                            userPreferences.DefaultFaxGroup = _FaxGroup;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.Pagination) != 0)
	                        {
	                            userPreferences.Pagination = _Pagination;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.NotifyOnSuccess) != 0)
	                        {
	                            userPreferences.NotifyOnSuccess = _NotifyOnSuccess;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.NotifyOnFailure) != 0)
	                        {
	                            userPreferences.NotifyOnFailure = _NotifyOnFailure;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.NotificationEmail) != 0)
	                        {
	                            userPreferences.NotificationEmail = _NotificationEmail;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.FailureEmail) != 0)
	                        {
	                            userPreferences.FailureEmail = _FailureEmail;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.CoverPage) != 0)
	                        {
	                            userPreferences.DefaultCoverPage = _CoverPage;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.SaveSentItems) != 0)
	                        {
	                            userPreferences.SaveSentItems = _SaveSentItems;
	                        }
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.DefaultComment) != 0)
	                        {
	                            userPreferences.DefaultComment = _DefaultComment;
	                        }
							if((_UpdatedUserPreferences & UpdatedUserPreference.DisplayMonitor) != 0)
							{
								userPreferences.DisplayMonitor = _DisplayMonitor;
							}                            
	                        if ((_UpdatedUserPreferences & UpdatedUserPreference.DefaultAccountCode) != 0)
	                        {
	                            userPreferences.DefaultAccountCode = _DefaultAccountCode;
	                        }
                        
	                        // The request payload carries only the merged preferences that Write
	                        // serializes into it.
	                        faxUserConfigurationMessage = ConnManager.IceLibSession.CreateMessage(333);
	                        userPreferences.Write(faxUserConfigurationMessage.Payload.Writer);
	                        
	                        // EndSendMessage is called at once, so this thread waits for the
	                        // server's reply just like a synchronous send.
	                        IAsyncResult asyncResult = ConnManager.IceLibSession.BeginSendMessage(faxUserConfigurationMessage, null, null);
	                        response = (Message)ConnManager.IceLibSession.EndSendMessage(asyncResult);
	                        // A negative result means the server reported an error for the
	                        // request.
	                        StreamErrorInformation.ReadLastError(response.Payload.Reader, out result, out problemMessage, false, out groups);
	                        if(result < 0)
	                        {
		                        // The request itself is saved, not the response, so a later
		                        // refresh can parse the preferences straight from its payload.
		                        SaveToLocalStore(FaxUserConfigurationKey, faxUserConfigurationMessage);
	                        }
	                        else
	                        {
		                        // The server holds these values now, so an older refused copy is dropped.
		                        LocalSettings.SetValue(MessageKeyPrefix + "." + FaxUserConfigurationKey, String.Empty);
	                        }
	                        
	                        // Reached on both branches: the cache adopts the merged values and the
	                        // overrides are cleared even when the server refused them. The copy in
	                        // local settings is then the only place those values are kept outside
	                        // memory.
	                        _FaxUserPreferences = userPreferences;
	                        _UpdatedUserPreferences = UpdatedUserPreference.None;
						}
						catch(Exception ex)
						{
							// An exception before the two assignments leaves the cache and the
							// flags unchanged, so the overrides stay pending for the next Flush.
							TraceTopics.Config.exception(ex, "Failed to flush cache");
						}
	                }
				}
			}
		}
	#endregion

    #region Flush()
        /// <summary>
        /// Returns at once and gives no completion signal. The worker's UI culture comes from the
        /// configured document language.
        /// </summary>
        public void Flush()
        {
			using(ScopeTrace trace = TraceTopics.Config.scope("Flush"))
			{
				Thread thread;
			    
				thread = new Thread(new ThreadStart(FlushCacheThreadOperation));
				thread.CurrentUICulture = new CultureInfo(ConnManager.DocSettings.Language);
				thread.Start();
			}
		}
    #endregion

    #region RefreshCacheThreadOperation()
		/// <summary>
		/// Runs on the thread started by RefreshCache. It reloads server settings and user
		/// preferences, waits for the watch gate, and marks data available. DataSyncCompleteEvent
		/// is set when it ends, even after a failure.
		/// </summary>
		private void RefreshCacheThreadOperation()
		{
			using(ScopeTrace trace = TraceTopics.Config.scope("RefreshCacheThreadOperation"))
			{
	            UnifiedMessagingManager unifiedMessagingManager;
	            Message faxUserConfigurationMessage;
	            int result;
	            string problemMessage;
	            string[] groups;
	        
	            lock(_readWriteLock)
	            {
					// Reset again under the lock, because a refresh queued behind another one may
					// find the event already set by the earlier thread.
					_DataSyncCompleteEvent.Reset();
					lock(_SyncRoot)
					{
						// Readers see DataAvailable as false for the whole reload.
						_DataAvailable = false;
					}
												
					try
					{
			            unifiedMessagingManager = UnifiedMessagingManager.GetInstance(ConnManager.IceLibSession);
			            
			            // Replaced first; if a later step throws, the new server settings stay in
			            // place while DataAvailable remains false.
			            _FaxServerSettings = unifiedMessagingManager.GetFaxServerSettings();
			            
			            faxUserConfigurationMessage = ConnManager.IceLibSession.CreateMessage(332);
			            // The request variable is overwritten with the server's reply.
			            faxUserConfigurationMessage = ConnManager.IceLibSession.SendMessage(faxUserConfigurationMessage);
			            StreamErrorInformation.ReadLastError(faxUserConfigurationMessage.Payload.Reader, out result, out problemMessage, false, out groups);
			            
			            // When the server reports an error, the copy saved by a failed flush is
			            // used instead, unless a later flush was accepted. If nothing is saved,
			            // LoadFromLocalStore returns null and defaults are used.
			            if (result < 0)
			            {                
				            faxUserConfigurationMessage = LoadFromLocalStore(FaxUserConfigurationKey);
			            }
			            
			            if(faxUserConfigurationMessage != null)
			            {
				            // When the message came from the local store, it is the saved flush
				            // request, whose payload holds only what FaxUserPreferences.Write put
				            // there, so no error block is read from it first.
				            _FaxUserPreferences = FaxUserPreferences.Read(faxUserConfigurationMessage.Payload.Reader);
			            }
			            else
			            {
				            _FaxUserPreferences = new FaxUserPreferences();
			            }

						// The wait happens while holding _readWriteLock. After NewConn,
						// StartWatching has already set the event; a ConnUp that arrives before
						// any NewConn keeps this thread, and any Flush, waiting until
						// StartWatching runs.
						_StartWatchingCompleteEvent.WaitOne();

						lock(_SyncRoot)
						{
							_DataAvailable = true;
						}
					}
					catch(Exception ex)
					{
						TraceTopics.Config.exception(ex, "Failed to refresh cache");
					}
					finally
					{
						// Waiters on DataSyncCompleteEvent wake after a success or a failure
						// alike.
						_DataSyncCompleteEvent.Set();
					}
	            }
			}
		}
	#endregion

    #region RefreshCache()
        /// <summary>
        /// The event is reset on the calling thread before the worker starts, so Synchronizing
        /// turns true at once rather than only when the worker gets the lock.
        /// </summary>
        private void RefreshCache()
        {
            Thread thread;
            
            using(ScopeTrace trace = TraceTopics.Config.scope("RefreshCache"))
            {
				_DataSyncCompleteEvent.Reset();
				
		        thread = new Thread(new ThreadStart(RefreshCacheThreadOperation));
		        thread.CurrentUICulture = new CultureInfo(ConnManager.DocSettings.Language);
		        thread.Start();
		    }
        }
    #endregion

    #region ConnManager callbacks
		/// <summary>
		/// Watching starts first, so the watch event is already set when the refresh thread reaches
		/// its wait.
		/// </summary>
		public void NewConn()
		{
			StartWatching();
			RefreshCache();
		}
		
		/// <summary>
		/// Only the attribute watch is stopped; the cached settings and any pending overrides are
		/// kept.
		/// </summary>
		public void ConnKilled()
		{
			StopWatching();
		}
		
		/// <summary>
		/// No action is taken, so cached values and pending overrides stay readable while the
		/// connection is down.
		/// </summary>
		public void ConnDown()
		{
		}
		
		/// <summary>
		/// Reloads the caches only; the _UserSettings object created by NewConn is kept.
		/// </summary>
		public void ConnUp()
		{
			RefreshCache();
		}
    #endregion
    
    #region UserSettings functions

		private void StartWatching()
		{
			try
			{
				PeopleManager peopleManager = PeopleManager.GetInstance(ConnManager.IceLibSession);
			
				// A new settings object is created for each connection, and its change handler is
				// attached before watching starts.
				_UserSettings = new UserSettings(peopleManager);
				_UserSettings.WatchedAttributesChanged += UserSettingsChanged;
				
				// The event is reset before the call and set in the finally block, so a refresh
				// waiting on it continues whether watching started or failed.
				_StartWatchingCompleteEvent.Reset();
				// The ArrayList is copied into a new string[] on each call.
				_UserSettings.StartWatching((string[])_userAttributeNames.ToArray(typeof(string)));
			}
			catch(System.Exception ex)
			{
				TraceTopics.Config.exception(ex, "StartWatching");
			}
			finally
			{
				_StartWatchingCompleteEvent.Set();
			}
		}
		
		/// <summary>
		/// Logs any error and then sets the event anyway, so a refresh waiting on it is never left
		/// blocked by a failed start.
		/// </summary>
		private void UserSettingsStartWatchingCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if(e.Error != null)
			{
				TraceTopics.Config.exception(e.Error, "UserSettingsStartWatchingCompleted");
			}
			
			_StartWatchingCompleteEvent.Set();
		}

		/// <summary>
		/// The handler is detached first, so no further change events reach this object. The
		/// settings object is passed as the user state so that the completion can tell which object
		/// has finished.
		/// </summary>
		private void StopWatching()
		{
			if(_UserSettings != null)
			{
				_UserSettings.WatchedAttributesChanged -=UserSettingsChanged;
				
				try
				{
					_UserSettings.StopWatchingAsync(new AsyncCompletedEventHandler(UserSettingsStopWatchingCompleted), _UserSettings);
				}
				catch(Exception ex)
				{
					TraceTopics.Config.exception(ex, "StopWatching");
				}
			}
		}

		private void UserSettingsStopWatchingCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if(e.Error != null)
			{
				TraceTopics.Config.exception(e.Error, "UserSettingsStopWatchingCompleted");
			}
			
			// After this, the User* properties have no settings object until the next
			// StartWatching. A newer connection's settings object is kept.
			if(e.UserState == _UserSettings)
			{
				_UserSettings = null;
			}
		}
		
		/// <summary>
		/// No action is needed here: the User* getters keep no copy of their own and query
		/// _UserSettings on each call.
		/// </summary>
		private void UserSettingsChanged(object sender, WatchedAttributesEventArgs e)
		{
		}

	#endregion
    
    #region Storage Functions

		/// <summary>
		/// Stored under the combined key "BridgeClientMessage.FaxUserConfiguration". It is declared
		/// after _Instance, so it is still null while the constructor runs.
		/// </summary>
		private static string FaxUserConfigurationKey = "FaxUserConfiguration";
		private static readonly string MessageKeyPrefix = "BridgeClientMessage";

		/// <summary>
		/// Returns the message saved under key, or null when nothing is stored or the stored text
		/// cannot be decoded. A null or empty key throws.
		/// </summary>
		private Message LoadFromLocalStore(string key)
		{
			if(key == null || key.Length == 0)
			{
				throw new ArgumentException("A key must be specified", "key");
			}

			// A missing entry yields the empty default, and so does the empty string written after
			// an accepted flush; both lead to a null result.
			string value = LocalSettings.GetValue(MessageKeyPrefix + "." + key, String.Empty);

			try
			{
				Message message = null;
				if(value.Length > 0)
				{
					// Text that is not valid Base64 makes FromBase64String throw a
					// FormatException, which the catch below logs before null is returned.
					byte[] messageArray = Convert.FromBase64String(value);
					if(messageArray != null)
					{
						message = new Message();
						// The whole decoded array is used as the message body.
						message.FromArray(messageArray, messageArray.Length);
					}
				}

				return message;
			}
			catch(System.Exception ex)
			{
				TraceTopics.Config.exception(ex, "Failed to read a bridgeclient message from the local store");
			}

			return null;
		}

		/// <summary>
		/// Serializes message to Base64 and stores it under the prefixed key. A null message does
		/// nothing; a null or empty key throws.
		/// </summary>
		private void SaveToLocalStore(string key, Message message)
		{
			// This check runs before the key check, so a null message returns quietly even when
			// the key is empty.
			if(message == null)
				return;

			if(key == null || key.Length == 0)
			{
				// Thrown outside the try, so the ArgumentException reaches the caller; in a flush,
				// the flush's own catch logs it.
				throw new ArgumentException("A key must be specified", "key");
			}

			try
			{
				byte[] messageArray = message.ToArray();
				string value = Convert.ToBase64String(messageArray);

				// A zero-length message encodes to an empty string and is not stored, so any
				// earlier stored value stays.
				if(value != null && value.Length > 0)
				{
					LocalSettings.SetValue(MessageKeyPrefix + "." + key, value);
				}
			}
			catch(System.Exception ex)
			{
				TraceTopics.Config.exception(ex, "Failed to save the bridgeclient message to the local store");
			}
		}
	#endregion
    #endregion public functions
    #region private functions
     #endregion private functions
    #region Events
    #endregion Events
    #region Event functions
    #endregion Event functions
    #region EventHandlers
    #endregion EventHandlers
    #region EventHandler functions
    #endregion EventHandler functions
    #region internal data access functions
    #endregion internal data access functions
    #region exterior data access functions
    #endregion exterior data access functions
    #region commandline functions
    #endregion commandline functions
    #region State
     #endregion State
    #region utilities
    #endregion utilities
    #region UI and related
    #endregion UI and related
    #region attachments
    #endregion attachments
    #region no longer used functions
    #endregion no longer used functions

	/// <summary>
	/// Reset by RefreshCache and by the refresh thread, set in the refresh thread's finally block,
	/// and exposed through the static DataSyncCompleteEvent property.
	/// </summary>
	private ManualResetEvent _DataSyncCompleteEvent;
	/// <summary>
	/// The gate between StartWatching and the refresh thread: the refresh thread waits on it before
	/// it marks data available.
	/// </summary>
	private ManualResetEvent _StartWatchingCompleteEvent;
	
	/// <summary>
	/// Read and written only under _SyncRoot.
	/// </summary>
	private bool _DataAvailable;
	
	#region FaxServerSettings
	/// <summary>
	/// Replaced as a whole by each refresh and null until the first one assigns it.
	/// </summary>
	private FaxServerSettings _FaxServerSettings;
	#endregion
	
	#region FaxUserPreferences
	/// <summary>
	/// Replaced by each refresh and by each flush that gets past its send, whatever result the
	/// server reported.
	/// </summary>
	private FaxUserPreferences _FaxUserPreferences;
	#endregion
	
	/// <summary>
	/// Assigned by StartWatching and set back to null by the stop completion when its user state
	/// matches this field.
	/// </summary>
	private UserSettings _UserSettings;

	#region UpdatedUserPreferences
		/// <summary>
		/// Pending override values; each one counts only while its bit is set in
		/// _UpdatedUserPreferences.
		/// </summary>
		private string _PageHeader;
		private string _FromName;
		private string _FromCompany;
		private string _FromFax;
		private string _FromVoice;
		private string _CoverPage;
		private string _FaxGroup;
		
		private string _StationId;
		private FaxDeliveryType _DeliveryType;
		private bool _NotifyOnSuccess;
		private string _NotificationEmail;
		private string _FailureEmail;
		private bool _SaveSentItems;
		private string _DefaultComment;
		private string _DefaultAccountCode;
		
		/// <summary>
		/// Written under _userPreferenceLock and cleared to None only after a flush gets past its
		/// send. A refresh leaves it alone, so pending overrides still win after a reload.
		/// </summary>
		private UpdatedUserPreference _UpdatedUserPreferences;
	#endregion
	}
}
