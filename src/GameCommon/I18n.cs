namespace GameCommon {
	/// <summary>
	/// Gettext-style translation calls. No catalogs are loaded, so every call returns the English
	/// text it was given.
	/// </summary>
	public static class I18n {
		/// <summary>
		/// Locale of the texts shown, gettext style (language_REGION).
		/// </summary>
		public static string currentLocale = "en_GB";

		public static string _(string msgid) {
			return msgid;
		}

		/// <summary>
		/// Translates msgid within a context such as "msg", "lbl" or "btn".
		/// </summary>
		public static string _(string context, string msgid) {
			return msgid;
		}

		/// <summary>
		/// Marks msgid for translation without translating it; translate it later with _.
		/// </summary>
		public static string _x(string context, string msgid) {
			return msgid;
		}

		/// <summary>
		/// The singular text when n is 1, else the plural text.
		/// </summary>
		public static string _n(string context, string singular, string plural, int n) {
			return n == 1 ? singular : plural;
		}
	}
}
