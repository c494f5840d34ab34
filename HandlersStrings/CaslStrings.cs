/*
 * Looks up localized strings in this assembly's embedded "HandlersStrings.Resources.string"
 * resources, using a culture picked at construction. When a key or the resources are missing, it
 * returns a bracketed placeholder message instead of throwing.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace HandlersStrings
{
	public class CaslStrings {

		const int ZH_TW = 0x404;
		const int ZH_SAR = 0x0C04;
		System.Resources.ResourceManager rmStrings;
		System.Globalization.CultureInfo ci;

		/// <summary>
		/// Setting this changes the culture used by every later GetString call.
		/// </summary>
		public CultureInfo CI {get {return ci;} set {ci = value;}}


		public CaslStrings() {
			try {
				ci = Thread.CurrentThread.CurrentUICulture;
				if (ZH_SAR == ci.LCID)		// Change Hong Kong to TW
				{
					ci = new System.Globalization.CultureInfo(ZH_TW);
				}
			}
			catch (System.Exception) {	  // Get default culture
				ci =  new System.Globalization.CultureInfo(System.Globalization.CultureInfo.InstalledUICulture.LCID);
			}

			try {
				System.Reflection.Assembly asmCurrent;
				asmCurrent = this.GetType().Assembly;
				// If this fails, rmStrings stays null, and each GetString call then lands in the
				// final catch and returns the not-found placeholder.
				rmStrings = new ResourceManager("HandlersStrings.Resources.string", asmCurrent);
			}
			catch (System.Exception) {
			}

		}


		// This returns the string with key sID.
		public string GetString(string sID) {
			string  sRes = "<<<String for '" + sID + "' not found.>>>";
			try {
				sRes = rmStrings.GetString(sID, ci);
				// A null result means no culture in the resource fallback chain holds the key.
				if(null == sRes)
				{
					sRes = "<<<String for '" + sID + "' where culture is " + ci.EnglishName + " not found.>>>";
				}
			} catch(System.Resources.MissingManifestResourceException) {
				sRes = "<<<String for '" + sID + "' not found.>>>";
			}catch {
				sRes = "<<<String for '" + sID + "' not found.>>>";
			}

			return sRes;
		}


	}
}
