/*
 * Keeps one in-memory copy of the application's settings and persists it under
 * HKEY_LOCAL_MACHINE\SOFTWARE\Welveno\Settings. The first call to instance() builds the object,
 * which creates the Welveno and Settings keys with default values when they are missing and then
 * reads every value into the private fields. Callers change fields through the properties, then
 * call save() to write them all back, or reload() to drop unsaved changes by reading the registry
 * again. The four login values (username, password, client name, client password) go through UTF-8
 * and RC2 encryption and are stored as binary values, while everything else is stored as plain
 * registry values.
 */
using System;
using Microsoft.Win32;
using System.Text;
using Encryption;

namespace Welveno.Preferences
{
	public partial class UserPreferences
	{
		/// <summary>
		/// Opened writable by loadPreferences; doPreferencesExist and createDefaults both read it,
		/// so it must be set before either runs.
		/// </summary>
		private RegistryKey welvenoKey;
		/// <summary>
		/// The Settings subkey that every read and write goes through; save() relies on the
		/// constructor having already opened it.
		/// </summary>
		private RegistryKey preferencesKey;
		/// <summary>
		/// Its ASCII bytes are the RC2 key for both encrypt and decrypt, so if it changes, values
		/// already written with the old key no longer decrypt to their text.
		/// </summary>
		private static string KEY = "changeme";

		/// <summary>
		/// Placeholder that createDefaults writes into every unset text value. It is also the
		/// plaintext behind the default username and password, so after a first run Username reads
		/// back as this string rather than as null or empty.
		/// </summary>
		public static string NOT_SET = "not set";

		/// <summary>
		/// The existence checks compare these names case-insensitively, as the registry itself
		/// does.
		/// </summary>
		private static string welvenoKeyName = "Welveno";
		private static string preferencesKeyName = "Settings";

		// connection settings
		private string hostname;
		private string clientName;
		private string clientPassword;
		private string referralMedium;

		// user settings
		private string name;
		private string businessName;
		private string emailAddress;
		private string username;
		private string password;
		private string primaryPhone;
		private string primaryFax;
		private bool useDefaultCountry;
		private int defaultCountryIndex;
		private bool disableAutoCoverPage;
		private bool useAltEmailAddress;
		private string altEmailAddress;

		// credit card bits
		private int topUpAmountIndex;
		private string billingName;
		private string billingAddress;
		private string billingZipCode;

		// update setting
		private int updateCheckInterval;
		/// <summary>
		/// Persisted as DateTime.Ticks under the value name lastUpdate.
		/// </summary>
		private DateTime lastUpdateCheck;

		public string HostName
		{
			get { return hostname; }
			set{ this.hostname = value; }
		}

		public string ClientName
		{
			get { 	return this.clientName; }
			set { this.clientName = value; }
		}

		/// <summary>
		/// EvbeBexClient reads this together with ClientName to build its Basic authorization
		/// header.
		/// </summary>
		public string ClientPassword
		{
			get { return clientPassword; }
			set { this.clientPassword = value; }
		}

		public string ReferralMedium 
		{ 
			get { return referralMedium; } 
			set { referralMedium = value; }
		}

		public string Name
		{
			get { return name; }
			set { this.name = value; }
		}

		public string BusinessName
		{
			get { return businessName; }
			set { this.businessName = value; }
		}

		public string EmailAddress
		{
			get { return emailAddress; }
			set { this.emailAddress = value; }
		}

		public string Username
		{
			get { return username; }
			set  { this.username = value; }
		}

		/// <summary>
		/// Held as plain text in memory; only the registry copy is encrypted, by save().
		/// </summary>
		public string Password
		{
			get  { return password; }
			set { this.password = value; }
		}

		public string PrimaryPhone
		{
			get { return this.primaryPhone; }
			set { this.primaryPhone = value; }
		}

		public string PrimaryFax
		{
			get { return this.primaryFax; }
			set { this.primaryFax = value; }
		}

		public bool UseDefaultCountry
		{
			get { return this.useDefaultCountry; }
			set { this.useDefaultCountry = value; }
		}

		public int DefaultCountryIndex
		{
			get { return this.defaultCountryIndex; }
			set { this.defaultCountryIndex = value; }
		}

		public bool DisableAutoCoverPage
		{
			get { return this.disableAutoCoverPage; }
			set { this.disableAutoCoverPage = value; }
		}

		public bool UseAltEmailAdddress
		{
			get { return this.useAltEmailAddress; }
			set { this.useAltEmailAddress = value; }
		}

		public string AltEmailAddress
		{
			get { return this.altEmailAddress; }
			set { this.altEmailAddress = value; }
		}

		public int TopUpAmountIndex
		{
			get { return this.topUpAmountIndex; }
			set { this.topUpAmountIndex = value; }
		}

		public string BillingName
		{
			get { return this.billingName; }
			set { this.billingName = value; }
		}

		public string BillingAddress
		{
			get { return this.billingAddress; }
			set { this.billingAddress = value; }
		}

		public string BillingZipCode
		{
			get { return this.billingZipCode; }
			set { this.billingZipCode = value; }
		}

		public int UpdateCheckInterval
		{
			get { return this.updateCheckInterval; }
			set { this.updateCheckInterval = value; }
		}

		public DateTime LastUpdateCheck
		{
			get { return this.lastUpdateCheck; }
			set { this.lastUpdateCheck = value; }
		}


		/// <summary>
		/// Created lazily by instance(); because the constructor is private, instance() is the only
		/// way to get an object.
		/// </summary>
		private static UserPreferences theInstance;
		/// <summary>
		/// Synchronized on a static method locks on the type, so two threads calling at once cannot
		/// both see null and each build and load a separate object.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static UserPreferences instance()
		{
			if (theInstance == null)
			{
				theInstance = new UserPreferences();
			}

			return theInstance;
		}

		/// <summary>
		/// RC2 with the ASCII bytes of KEY as the key and the eight ASCII bytes of "init vec" as
		/// the IV, which matches RC2's eight-byte block; decrypt must use the same key and IV to
		/// get the input back.
		/// </summary>
		private byte[] encrypt(byte[] data)
		{
			Encryptor encryptor = new Encryptor(Encryption.EncryptionAlgorithm.Rc2);
			byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(KEY);
			byte[] initVec = System.Text.Encoding.ASCII.GetBytes("init vec");
			
			encryptor.IV = initVec;
			return encryptor.Encrypt(data,keyBytes);
		}

		/// <summary>
		/// Mirror of encrypt with the same algorithm, key and IV, so decrypt(encrypt(x)) gives back
		/// x.
		/// </summary>
		private byte[] decrypt(byte[] data)
		{
			Decryptor decryptor = new Decryptor(Encryption.EncryptionAlgorithm.Rc2);
			decryptor.IV = System.Text.Encoding.ASCII.GetBytes("init vec");
			return decryptor.Decrypt(data,System.Text.Encoding.ASCII.GetBytes(KEY));
		}

		private UserPreferences()
		{
			// Loading here means the single instance already holds the registry values when
			// instance() returns it.
			this.loadPreferences();
		}

		/// <summary>
		/// Replaces every field with what the registry holds now, so any property changes not yet
		/// saved are lost.
		/// </summary>
		public void reload()
		{
			this.loadPreferences();
		}

		private void loadPreferences()
		{

			// Needs write access to HKEY_LOCAL_MACHINE\SOFTWARE, since that key is opened writable
			// even just to check for Welveno.
			if (!doesWelvenoKeyExist())
			{
				// then create it
				welvenoKey = Registry.LocalMachine.OpenSubKey("SOFTWARE",true).CreateSubKey(welvenoKeyName);
			}

			// Opened again writable whether or not it was just created, so welvenoKey is a
			// writable handle before the Settings checks below use it.
			welvenoKey = Registry.LocalMachine.OpenSubKey("SOFTWARE",true).OpenSubKey(welvenoKeyName,true);

			// On a first run, or after Settings was removed, the defaults are written before the
			// read, so a fresh key holds every value the loader expects.
			if (!doPreferencesExist())
			{
				this.createDefaults();
			}
				// Reopened even after createDefaults set preferencesKey, which leaves a writable
				// handle in place for save().
				preferencesKey = welvenoKey.OpenSubKey(preferencesKeyName,true);
				this.loadPreferencesFromRegistry();
		}

		private void createDefaults()
		{
			this.preferencesKey = this.welvenoKey.CreateSubKey(preferencesKeyName);
			
			// encrypt the username and password
			byte[] notSetByteArray = this.convertCharsToBytes(NOT_SET.ToCharArray());
			// One ciphertext of NOT_SET serves both username and password. They are stored as
			// binary values, so the byte[] cast in readEncryptedValue succeeds on them.
			byte[] encryptedStringBytes = this.encrypt(notSetByteArray);

			this.preferencesKey.SetValue("name",NOT_SET);
			this.preferencesKey.SetValue("businessName",NOT_SET);
			this.preferencesKey.SetValue("emailAddress",NOT_SET);
			this.preferencesKey.SetValue("username",encryptedStringBytes);
			this.preferencesKey.SetValue("password",encryptedStringBytes);
			this.preferencesKey.SetValue("primaryPhone",NOT_SET);
			this.preferencesKey.SetValue("primaryFax",NOT_SET);
			// Booleans and indexes start out as strings here, while save() writes them as bool and
			// int. The loader accepts both, because Convert.ToBoolean and Convert.ToInt32 parse
			// strings and also convert boxed values.
			this.preferencesKey.SetValue("useDefaultCountry","false");
			this.preferencesKey.SetValue("defaultCountryIndex","0");
			this.preferencesKey.SetValue("disableAutoCoverPage","false");
			this.preferencesKey.SetValue("useAltEmailAddress","false");
			this.preferencesKey.SetValue("altEmailAddress",NOT_SET);
			// This hostname is an XMLRPC endpoint
			this.preferencesKey.SetValue("hostname","https://xmlrpc.faxservice.example");
			// The client credentials start as encrypted literal placeholders, and EvbeBexClient
			// sends whatever these decrypt to.
			this.preferencesKey.SetValue("clientName",encrypt(convertCharsToBytes("CLIENT_NAME".ToCharArray())));
			this.preferencesKey.SetValue("clientPassword",encrypt(convertCharsToBytes("CLIENT_PASSWORD".ToCharArray())));
			this.preferencesKey.SetValue("referralMedium","www.faxapp.example");
			this.preferencesKey.SetValue("topUpAmountIndex","0");
			this.preferencesKey.SetValue("billingName",NOT_SET);
			this.preferencesKey.SetValue("billingAddress",NOT_SET);
			this.preferencesKey.SetValue("billingZipCode",NOT_SET);
			// A long is not an int, so RegistryKey.SetValue stores it as a string of digits, which
			// Convert.ToInt64 in the loader parses back into the tick count.
			this.preferencesKey.SetValue("lastUpdate",DateTime.Now.Ticks);
			// An int, so it is stored as a DWORD.
			this.preferencesKey.SetValue("updateInterval",30);
		}

		/// <summary>
		/// Reads back every value that createDefaults and save write. Booleans come back as the
		/// strings "false" or "True", numbers as ints or strings, lastUpdate as ticks.
		/// </summary>
		private void loadPreferencesFromRegistry()
		{
			this.name = (string)this.preferencesKey.GetValue("name");
			this.businessName = (string)this.preferencesKey.GetValue("businessName");
			this.emailAddress = (string)this.preferencesKey.GetValue("emailAddress");
			// Encrypted values go through readEncryptedValue. The other reads are plain casts,
			// which throw InvalidCastException if a value of another registry type sits under the
			// same name.
			this.username = this.readEncryptedValue("username");
			this.password = this.readEncryptedValue("password");
			this.primaryPhone = (string)this.preferencesKey.GetValue("primaryPhone");
			this.primaryFax = (string)this.preferencesKey.GetValue("primaryFax");
			this.useDefaultCountry = Convert.ToBoolean(this.preferencesKey.GetValue("useDefaultCountry"));
			this.defaultCountryIndex = Convert.ToInt32(this.preferencesKey.GetValue("defaultCountryIndex"));
			this.disableAutoCoverPage = Convert.ToBoolean(this.preferencesKey.GetValue("disableAutoCoverPage"));
			this.useAltEmailAddress = Convert.ToBoolean(this.preferencesKey.GetValue("useAltEmailAddress"));
			this.altEmailAddress = (string)this.preferencesKey.GetValue("altEmailAddress");
			this.hostname = (string)this.preferencesKey.GetValue("hostname");
			this.clientName = this.readEncryptedValue("clientName");
			this.clientPassword = this.readEncryptedValue("clientPassword");
			this.referralMedium = (string)this.preferencesKey.GetValue("referralMedium");
			this.topUpAmountIndex = Convert.ToInt32(this.preferencesKey.GetValue("topUpAmountIndex"));
			this.billingName = (string)this.preferencesKey.GetValue("billingName");
			this.billingAddress = (string)this.preferencesKey.GetValue("billingAddress");
			this.billingZipCode = (string)this.preferencesKey.GetValue("billingZipCode");
			// If lastUpdate is missing, GetValue returns null and Convert.ToInt64(null) gives 0,
			// so the field becomes DateTime.MinValue.
			this.lastUpdateCheck = new DateTime(Convert.ToInt64(this.preferencesKey.GetValue("lastUpdate")));
			this.updateCheckInterval = Convert.ToInt32(this.preferencesKey.GetValue("updateInterval"));
		}

		private string readEncryptedValue(string valueName)
		{
			// Reverses save's encoding in order: registry bytes, then decrypt, then UTF-8 or
			// byte-per-character text. The value must be binary, since the cast to byte[] throws
			// for a string.
			return new string(this.convertBytesToChars(this.decrypt((byte[])this.preferencesKey.GetValue(valueName))));
		}

		/// <summary>
		/// Writes every field back and re-encrypts the four login values. Username, Password,
		/// ClientName and ClientPassword must be non-null because ToCharArray is called on each,
		/// and the other text fields must be non-null because SetValue rejects null.
		/// </summary>
		public void save()
		{
			
			this.preferencesKey.SetValue("name",this.name);
			this.preferencesKey.SetValue("businessName",this.businessName);
			this.preferencesKey.SetValue("emailAddress",this.emailAddress);
			this.preferencesKey.SetValue("username",this.encrypt(this.convertCharsToBytes(this.username.ToCharArray())));
			this.preferencesKey.SetValue("password",this.encrypt(this.convertCharsToBytes(this.password.ToCharArray())));
			this.preferencesKey.SetValue("primaryPhone",this.primaryPhone);
			this.preferencesKey.SetValue("primaryFax",this.primaryFax);
			// A bool is stored as the string True or False and an int as a DWORD; the loader reads
			// both forms.
			this.preferencesKey.SetValue("useDefaultCountry",this.useDefaultCountry);
			this.preferencesKey.SetValue("defaultCountryIndex",this.defaultCountryIndex);
			this.preferencesKey.SetValue("disableAutoCoverPage",this.disableAutoCoverPage);
			this.preferencesKey.SetValue("useAltEmailAddress",this.useAltEmailAddress);
			this.preferencesKey.SetValue("altEmailAddress",this.altEmailAddress);
			this.preferencesKey.SetValue("clientName",encrypt(convertCharsToBytes(this.clientName.ToCharArray())));
			this.preferencesKey.SetValue("clientPassword",encrypt(convertCharsToBytes(this.clientPassword.ToCharArray())));
			this.preferencesKey.SetValue("hostname",this.hostname);
			this.preferencesKey.SetValue("referralMedium",this.referralMedium);
			this.preferencesKey.SetValue("topUpAmountIndex",this.topUpAmountIndex);
			this.preferencesKey.SetValue("billingName",this.billingName);
			this.preferencesKey.SetValue("billingAddress",this.billingAddress);
			this.preferencesKey.SetValue("billingZipCode",this.billingZipCode);
			this.preferencesKey.SetValue("lastUpdate",this.lastUpdateCheck.Ticks);
			this.preferencesKey.SetValue("updateInterval",this.updateCheckInterval);

			// debug only
			System.Console.Out.Write(this.toString());

		}


		/// <summary>
		/// Scans Welveno's subkey names for Settings, ignoring case. No match, including an empty
		/// list, gives false, and loadPreferences then writes defaults.
		/// </summary>
		private bool doPreferencesExist()
		{
			bool prefsExist = false;
			string [] subKeys = welvenoKey.GetSubKeyNames();
			foreach(String subkey in subKeys)
			{
				if (subkey.Equals(preferencesKeyName, StringComparison.OrdinalIgnoreCase))
				{
					prefsExist = true;
					break;
				}
			}
			return prefsExist;
		}

		/// <summary>
		/// The same scan one level up, looking for Welveno under SOFTWARE.
		/// </summary>
		private bool doesWelvenoKeyExist()
		{
			string [] keyNames = Registry.LocalMachine.OpenSubKey("SOFTWARE",true).GetSubKeyNames();
			
			bool exists = false;
			foreach(string keyName in keyNames)
			{
				if (keyName.Equals(welvenoKeyName, StringComparison.OrdinalIgnoreCase))
				{
					exists = true;
					break;
				}
			}

			return exists;

		}

		private char[] convertBytesToChars(byte [] bytes)
		{
			try
			{
				// The decoder built with throwOnInvalidBytes set to true throws on a bad sequence
				// instead of inserting replacement characters, which sends such input to the
				// byte-per-character loop below.
				return new UTF8Encoding(false, true).GetChars(bytes);
			}
			catch (DecoderFallbackException)
			{
				// stored one byte a character, as it was before any character could be stored
			}
			// Each byte becomes the character with the same code, so a lone 0xE9, which is invalid
			// as UTF-8, comes back as 'é' (U+00E9). Plain ASCII gives the same text on either
			// path.
			char [] chars = new char[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
			{
				chars[i] = Convert.ToChar(bytes[i]);
			}

			return chars;
		}

		/// <summary>
		/// UTF-8, so a character above 255 in a login can be stored too.
		/// </summary>
		private byte[] convertCharsToBytes(char [] chars)
		{
			return Encoding.UTF8.GetBytes(chars);
		}

		#region toString() for debugging
		/// <summary>
		/// Builds a multi-line listing of the current fields for save() to print; Password and
		/// ClientPassword are not included.
		/// </summary>
		public string toString()
		{
			String bucket ="User Settings:\r\n";
			bucket += "Host Name = " + this.hostname + "\r\n";
			bucket += "Client Name = " + this.clientName + "\r\n";
			bucket += "Referral Medium = " + this.referralMedium + "\r\n";
			bucket += "Name = " + this.name + "\r\n";
			bucket += "Business Name = " + this.businessName + "\r\n";
			bucket += "Email = " + this.emailAddress + "\r\n";
			bucket += "Username = " + this.username + "\r\n";
			bucket += "Phone = " + this.primaryPhone + "\r\n";
			bucket += "Fax = " + this.primaryFax + "\r\n";
			bucket += "Use Default Country = " + this.useDefaultCountry + "\r\n";
			bucket += "Default Country Index = " + this.defaultCountryIndex + "\r\n";
			bucket += "Disable Cover Page = " + this.disableAutoCoverPage + "\r\n";
			bucket += "Using Alt. Email = " + this.useAltEmailAddress + "\r\n";
			bucket += "Alt. Email = " + this.altEmailAddress + "\r\n";
			bucket += "Top Up Index = " + this.topUpAmountIndex + "\r\n";
			bucket += "Billing Name = " + this.billingName + "\r\n";
			bucket += "Billing Address = " + this.billingAddress + "\r\n";
			bucket += "Billing Zip = " + this.billingZipCode + "\r\n";
			bucket += "Update Interval = " + this.updateCheckInterval + " days \r\n";
			bucket += "Last Update Check = " + this.lastUpdateCheck.ToString() + "\r\n";
			return bucket;
		}



		#endregion
	}
}
