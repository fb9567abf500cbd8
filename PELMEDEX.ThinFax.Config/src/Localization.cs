/*
 * Looks up localized strings by ID from the assembly's embedded string resources through one
 * shared, privately constructed instance.
 */
#region Using Directives

using System.Resources;

#endregion

namespace PELMEDEX.ThinFax.Config
{
	internal class Localization
	{

		#region Constructors

		private Localization()
		{
			_resman = new ResourceManager("PELMEDEX.ThinFax.Config.Strings", GetType().Assembly);
		}

		#endregion

		#region Public Methods

		public static string LoadString(string p_strResourceID)
		{
			// Resolves against the current UI culture; an ID missing from the resources returns
			// null.
			return _instance._resman.GetString(p_strResourceID);
		}

		#endregion

		private ResourceManager _resman;

		private static Localization _instance = new Localization();
	}
}
