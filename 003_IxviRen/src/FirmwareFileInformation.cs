/*
 * Finds the newest firmware file for each detector name in a folder by parsing version and
 * revision from file names, then tells whether a connected Detector has a newer file for its
 * customer. ScanForFiles fills version, revision and path maps keyed by the name cut from each
 * file name, then reads each chosen file's customer line into a fourth map. CheckDetectorForFile
 * compares a Detector with these maps and stores the chosen path on it, so it only finds something
 * after a scan. The static helpers parse a single file name and touch no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;

namespace IxviRen
{
	public class FirmwareFileInformation
	{
		private Dictionary<string, int> _FWVersionByDetectorName;

		private Dictionary<string, int> _FWRevisionByDetectorName;

		private Dictionary<string, List<int>> _FWCustomersByDetectorName;

		/// <summary>
		/// Keyed by the detector name cut from each file name, like the version and revision maps,
		/// and looked up by CheckDetectorForFile with FWDetectorTypeStr.
		/// </summary>
		private Dictionary<string, string> _FWFilePathByDetectorTypeStr;

		private string _path;

		private bool _firmwareFilesFound;

		public bool FirmwareFilesFound => _firmwareFilesFound;

		/// <summary>
		/// Runs the default constructor first, then replaces its folder with the given one.
		/// </summary>
		public FirmwareFileInformation(string path)
			: this()
		{
			_path = path;
		}

		/// <summary>
		/// The default folder is a Firmware subfolder beside the executing assembly, found by
		/// cutting the assembly's location at its last backslash.
		/// </summary>
		public FirmwareFileInformation()
		{
			_FWRevisionByDetectorName = new Dictionary<string, int>();
			_FWVersionByDetectorName = new Dictionary<string, int>();
			_FWCustomersByDetectorName = new Dictionary<string, List<int>>();
			_FWFilePathByDetectorTypeStr = new Dictionary<string, string>();
			_firmwareFilesFound = false;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string firmwarePath = executingAssembly.Location.Remove(executingAssembly.Location.LastIndexOf("\\"));
			firmwarePath += "\\Firmware";
			_path = firmwarePath;
		}

		/// <summary>
		/// Only resets the found flag; the maps keep their contents until the next ScanForFiles.
		/// </summary>
		public void SetPath(string path)
		{
			_firmwareFilesFound = false;
			_path = path;
		}

		/// <summary>
		/// Returns -1 for a name no scan has recorded, because the missing key throws and the
		/// exception is caught; FWRevision does the same.
		/// </summary>
		public int FWVersion(string detName)
		{
			try
			{
				return _FWVersionByDetectorName[detName];
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public int FWRevision(string detName)
		{
			try
			{
				return _FWRevisionByDetectorName[detName];
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public string FWFirmwareFileForDetector(string detTypeStr)
		{
			try
			{
				return _FWFilePathByDetectorTypeStr[detTypeStr];
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// If the folder does not exist, the earlier result and maps are kept and only the customer
		/// lists are refreshed. When matching files exist, the version and revision maps are
		/// cleared first, but paths and customer lists from earlier scans stay.
		/// </summary>
		public bool ScanForFiles()
		{
			bool found = _firmwareFilesFound;
			DirectoryInfo directory = new DirectoryInfo(_path);
			if (directory.Exists)
			{
				FileInfo[] files = null;
				try
				{
					files = directory.GetFiles("SYSAZA*_ENC.txt");
				}
				catch (SecurityException)
				{
					_firmwareFilesFound = false;
					found = false;
				}
				if (files != null && files.Length != 0)
				{
					string detName = string.Empty;
					string versionText = string.Empty;
					string revisionText = string.Empty;
					string rest = string.Empty;
					int dashIndex = 0;
					int revisionIndex = 0;
					int customerIndex = 0;
					ClearDictionaries();
					found = false;
					foreach (FileInfo file in files)
					{
						// Example: "X-V3R12C5_ENC.txt" splits at the last dash into "X" and
						// "V3R12C5_ENC.txt"; the last 'R' leaves "V3" (version 3) and
						// "12C5_ENC.txt", whose first 'C' leaves revision "12".
						if (!file.Name.Contains("-"))
						{
							continue;
						}
						try
						{
							dashIndex = file.Name.LastIndexOf('-');
							detName = file.Name.Substring(0, dashIndex);
							rest = file.Name.Substring(dashIndex + 1, file.Name.Length - dashIndex - 1);
							revisionIndex = rest.LastIndexOf('R');
							versionText = rest.Substring(0, revisionIndex);
							rest = rest.Substring(revisionIndex + 1, rest.Length - revisionIndex - 1);
							customerIndex = rest.IndexOf('C');
							revisionText = rest.Substring(0, customerIndex);
							int value = 0;
							int version = 0;
							bool versionFound = int.TryParse(versionText.Remove(versionText.IndexOf('V', 0), 1), out version);
							// A file counts only if both numbers parse, and only then does it set
							// found.
							if (!int.TryParse(revisionText, out value))
							{
								continue;
							}
							if (versionFound)
							{
								// Version and revision are kept as the pair of one file, the
								// newest so far, together with that file's path.
								if (!_FWVersionByDetectorName.ContainsKey(detName) || !_FWRevisionByDetectorName.ContainsKey(detName) || _FWVersionByDetectorName[detName] < version || (_FWVersionByDetectorName[detName] == version && _FWRevisionByDetectorName[detName] < value))
								{
									_FWVersionByDetectorName[detName] = version;
									_FWRevisionByDetectorName[detName] = value;
									_FWFilePathByDetectorTypeStr[detName] = file.FullName;
								}
								found = true;
							}
						}
						catch (Exception)
						{
							// A parse failure removes any version and revision already stored
							// under that name, though a later file with the same name can add them
							// back; the stored path is left in place.
							if (detName != null)
							{
								if (_FWVersionByDetectorName.ContainsKey(detName))
								{
									_FWVersionByDetectorName.Remove(detName);
								}
								if (_FWRevisionByDetectorName.ContainsKey(detName))
								{
									_FWRevisionByDetectorName.Remove(detName);
								}
							}
						}
					}
				}
			}
			GetSupportedCustomersFromFWFiles();
			_firmwareFilesFound = found;
			return found;
		}

		/// <summary>
		/// Works on every name that has a version. A file with no &lt;Customer&gt; line is read to
		/// its end and its last line is parsed instead, which gives an entry only if numbers turn
		/// up there. An empty file or an unreadable path skips that name.
		/// </summary>
		private void GetSupportedCustomersFromFWFiles()
		{
			foreach (string key in _FWVersionByDetectorName.Keys)
			{
				string customerLine;
				try
				{
					StreamReader reader = new StreamReader(_FWFilePathByDetectorTypeStr[key]);
					string line;
					do
					{
						line = reader.ReadLine();
						customerLine = line;
					}
					while (!line.Contains("<Customer>") && !reader.EndOfStream);
					reader.Close();
					reader.Dispose();
				}
				catch
				{
					continue;
				}
				// Example: "<Customer><3,7>" splits into "Customer", "3" and "7"; the first part
				// is the tag name and is skipped, giving [3,7].
				string[] parts = customerLine.Split(new string[3] { ">", "<", "," }, StringSplitOptions.RemoveEmptyEntries);
				List<int> customers = new List<int>();
				for (int i = 1; i < parts.Length; i++)
				{
					if (int.TryParse(parts[i], out var customerId))
					{
						customers.Add(customerId);
					}
				}
				if (customers.Count <= 0)
				{
					continue;
				}
				if (_FWCustomersByDetectorName.ContainsKey(key))
				{
					_FWCustomersByDetectorName[key] = customers;
				}
				else
				{
					_FWCustomersByDetectorName.Add(key, customers);
				}
			}
		}

		private void ClearDictionaries()
		{
			_FWVersionByDetectorName.Clear();
			_FWRevisionByDetectorName.Clear();
		}

		/// <summary>
		/// True only when a file with a higher version, or the same version and a higher revision,
		/// exists and lists the detector's customer ID; its path is then stored in
		/// det.newFirmwareFileName.
		/// </summary>
		public bool CheckDetectorForFile(Detector det)
		{
			bool fileAvailable = false;
			try
			{
				// A null det or a file that is not newer returns false here, without reaching the
				// fallback.
				if (det != null && (det.FWVersion < _FWVersionByDetectorName[det.FWDetectorTypeStr] || (det.FWVersion == _FWVersionByDetectorName[det.FWDetectorTypeStr] && det.FWRevision < _FWRevisionByDetectorName[det.FWDetectorTypeStr])))
				{
					if (!_FWCustomersByDetectorName[det.FWDetectorTypeStr].Contains(det.BHCustomerID))
					{
						throw new ELRIVANException("not found");
					}
					det.newFirmwareFileName = _FWFilePathByDetectorTypeStr[det.FWDetectorTypeStr];
					fileAvailable = true;
				}
			}
			catch
			{
				// Any failed lookup above, or an unsupported customer, leads here; the retry runs
				// the same test under the name Protocol.DetTypStringByFamily gives for the
				// detector's family and type.
				try
				{
					string detTypeStr = Protocol.DetTypStringByFamily[det.BHFamily, det.BHDetType];
					if (det.FWVersion < _FWVersionByDetectorName[detTypeStr] || (det.FWVersion == _FWVersionByDetectorName[detTypeStr] && det.FWRevision < _FWRevisionByDetectorName[detTypeStr]))
					{
						if (_FWCustomersByDetectorName[detTypeStr].Contains(det.BHCustomerID))
						{
							det.newFirmwareFileName = _FWFilePathByDetectorTypeStr[detTypeStr];
							fileAvailable = true;
						}
					}
				}
				catch
				{
					fileAvailable = false;
				}
			}
			return fileAvailable;
		}

		/// <summary>
		/// Returns -1 when the name has no dash or the revision is not a number, and throws
		/// ArgumentException when the expected markers are missing.
		/// </summary>
		public static int GetFirmwareRevFromFirmwareFilename(string fwFilename)
		{
			int revision = -1;
			string detName = string.Empty;
			string versionText = string.Empty;
			string revisionText = string.Empty;
			string rest = string.Empty;
			int dashIndex = 0;
			int revisionIndex = 0;
			int suffixIndex = 0;
			if (fwFilename.Contains("-"))
			{
				try
				{
					dashIndex = fwFilename.LastIndexOf('-');
					detName = fwFilename.Substring(0, dashIndex);
					rest = fwFilename.Substring(dashIndex + 1, fwFilename.Length - dashIndex - 1);
					revisionIndex = rest.LastIndexOf('R');
					versionText = rest.Substring(0, revisionIndex);
					rest = rest.Substring(revisionIndex + 1, rest.Length - revisionIndex - 1);
					// The revision here ends at 'C' or at "_ENC", whichever comes first.
					suffixIndex = rest.IndexOf("_ENC");
					// Example: "12C5_ENC.txt" becomes "12C5", then "12"; a name without "_ENC"
					// gives index -1, Substring throws, and the call raises ArgumentException.
					revisionText = rest.Substring(0, suffixIndex).Split('C')[0];
					if (int.TryParse(revisionText, out var value))
					{
						revision = value;
					}
				}
				catch (Exception)
				{
					throw new ArgumentException("Filename is not a valid for RENVINEX SYSAZA Firmwarefile");
				}
			}
			return revision;
		}

		/// <summary>
		/// Parses like ScanForFiles: the text between the last dash and the last 'R', with its 'V'
		/// removed, so "X-V3R12C5_ENC.txt" gives 3. The revision cut still needs a 'C' after the
		/// 'R'; without one it throws and the call raises ArgumentException.
		/// </summary>
		public static int GetFirmwareVersionFromFirmwareFilename(string fwFilename)
		{
			int version = -1;
			string detName = string.Empty;
			string versionText = string.Empty;
			string revisionText = string.Empty;
			string rest = string.Empty;
			int dashIndex = 0;
			int revisionIndex = 0;
			int customerIndex = 0;
			if (fwFilename.Contains("-"))
			{
				try
				{
					dashIndex = fwFilename.LastIndexOf('-');
					detName = fwFilename.Substring(0, dashIndex);
					rest = fwFilename.Substring(dashIndex + 1, fwFilename.Length - dashIndex - 1);
					revisionIndex = rest.LastIndexOf('R');
					versionText = rest.Substring(0, revisionIndex);
					rest = rest.Substring(revisionIndex + 1, rest.Length - revisionIndex - 1);
					customerIndex = rest.IndexOf('C');
					revisionText = rest.Substring(0, customerIndex);
					if (int.TryParse(versionText.Remove(versionText.IndexOf('V', 0), 1), out var value))
					{
						version = value;
					}
				}
				catch (Exception)
				{
					throw new ArgumentException("Filename is not a valid for RENVINEX SYSAZA Firmwarefile");
				}
			}
			return version;
		}
	}
}
