/*
 * Loads a text firmware file, checks its header tags against the values a Detector reports, and
 * turns its address-and-hex-data lines into binary blocks that a sender walks through by index or
 * by Position. Read must run first, because Check and ConvertToBinary both work on the lines it
 * stores. Check throws ELRIVANException on a mismatch and can ask the UI through
 * UserDecisionNeeded. ConvertToBinary reports parse failures through LogEventOccured.
 * UpdateProgress maps a count of processed messages onto a percentage and a time estimate using
 * Length and StarTime.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxviRen
{
	internal class FirmwareData
	{
		private enum FirmwareFileSection
		{
			NULL,
			HEADER,
			ADDRESS,
			DATA
		}

		internal delegate void LogEventOccuredDelegate(object sender, string message);

		internal delegate bool UserDecisionNeededDelegate(object sender, string message);

		private string FirmwareFileFullPath;

		private int _position;

		/// <summary>
		/// Running total of processed messages kept by UpdateProgress, compared with
		/// _guiNeedsUpdate to throttle reports.
		/// </summary>
		private int _feedbackPosition;

		private int _guiNeedsUpdate;

		/// <summary>
		/// Raw lines from Read; the last entry is always null, because the read loop also adds the
		/// null that ends the stream.
		/// </summary>
		private string[] firmwareDataAscii;

		/// <summary>
		/// One array per '@' block: 4 address bytes big-endian, 2 checksum bytes, then data bytes;
		/// null until ConvertToBinary runs, or after it fails.
		/// </summary>
		private byte[][] firmwareDataBinary;

		internal DateTime StarTime;

		private Detector _det;

		internal int Position
		{
			get
			{
				return _position;
			}
			set
			{
				_position = value;
			}
		}

		internal byte[][] FirmwareDataBinary => firmwareDataBinary;

		internal int Length
		{
			get
			{
				if (firmwareDataBinary != null)
				{
					return firmwareDataBinary.Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// Returns null rather than throwing when the index is past the end or nothing has been
		/// converted.
		/// </summary>
		internal byte[] this[int index]
		{
			get
			{
				if (firmwareDataBinary != null && index < firmwareDataBinary.Length)
				{
					return firmwareDataBinary[index];
				}
				return null;
			}
		}

		internal byte[] AtCurrentPosition
		{
			get
			{
				if (firmwareDataBinary != null && _position < firmwareDataBinary.Length)
				{
					return firmwareDataBinary[_position];
				}
				return null;
			}
		}

		internal event UserDecisionNeededDelegate UserDecisionNeeded;

		internal event LogEventOccuredDelegate LogEventOccured;

		internal FirmwareData(string filename, Detector d)
		{
			FirmwareFileFullPath = filename;
			firmwareDataBinary = null;
			StarTime = DateTime.Now;
			_position = 0;
			_feedbackPosition = 0;
			_guiNeedsUpdate = 0;
			_det = d;
		}

		/// <summary>
		/// Reads until ReadLine returns null and adds that null as well, which Check treats as the
		/// end and ConvertToBinary skips.
		/// </summary>
		internal void Read()
		{
			List<string> lines = new List<string>();
			string line = null;
			StreamReader reader = null;
			reader = new StreamReader(FirmwareFileFullPath);
			do
			{
				line = reader.ReadLine();
				lines.Add(line);
			} while (line != null);
			reader.Close();
			firmwareDataAscii = lines.ToArray();
		}

		/// <summary>
		/// Either returns true or throws; it never returns false. Positions in tags match
		/// detectorValues, so index j pairs a file value with the detector's own value.
		/// </summary>
		internal bool Check()
		{
			int lineIndex = 0;
			int tagIndex = 0;
			int tagsFound = 0;
			int[] detectorValues = new int[6] { _det.BHDetType, _det.BHFamily, _det.BHHWID, _det.BHCustomerID, _det.BHVersion, _det.BHNoise };
			string[] tags = new string[6] { "<DetTyp><", "<Family><", "<HwId><", "<Customer><", "<Loader><", "<Noise><" };
			Dictionary<string, List<int>> fileValues = new Dictionary<string, List<int>>();
			Dictionary<string, string> fileTexts = new Dictionary<string, string>();
			string line = string.Empty;
			bool[] tagFlags = new bool[6];
			// Stops once all six tags are parsed or at the null that Read appended.
			while (fileValues.Count < tags.Length && lineIndex < firmwareDataAscii.Length && firmwareDataAscii[lineIndex] != null)
			{
				for (tagIndex = 0; tagIndex < tags.Length; tagIndex++)
				{
					line = firmwareDataAscii[lineIndex];
					// Every tag is tried against each line, so several tags on one line are all
					// taken; a tag seen twice makes fileTexts.Add throw ArgumentException outside
					// the try.
					if (line.Contains(tags[tagIndex]))
					{
						// Example: "<Customer><3,7>" loses its tag to give "3,7>", then the
						// trailing '>' goes, leaving "3,7", which parses to [3,7].
						line = line.Replace(tags[tagIndex], "");
						line = line.TrimEnd('>');
						fileTexts.Add(tags[tagIndex], line);
						try
						{
							if (line.Contains(",") || line.Contains(";"))
							{
								string[] parts = line.Split(',', ';');
								List<int> values = new List<int>();
								for (int i = 0; i < parts.Length; i++)
								{
									values.Add(Convert.ToInt32(parts[i]));
								}
								fileValues.Add(tags[tagIndex], values);
							}
							else
							{
								List<int> singleValue = new List<int>();
								singleValue.Add(Convert.ToInt32(line));
								fileValues.Add(tags[tagIndex], singleValue);
							}
						}
						catch (Exception ex)
						{
							throw new ELRIVANException(string.Format("924#This file may be a valid firmware but its header caused an exception when converting: {0}", ex.Message));
						}
						tagsFound++;
						tagFlags[tagIndex] = true;
					}
				}
				lineIndex++;
			}
			// This returns true when only the family tag is missing and the detector reports
			// family 0.
			if (tagsFound == tags.Length - 1 && !tagFlags[1] && _det.BHFamily == (int)Protocol.BHFamily.SYSAZA3X_Overhead)
			{
				return true;
			}
			if (tagsFound != tags.Length)
			{
				throw new ELRIVANException(string.Format("922#This file does not contain a valid firmware for this detector {0}", _det.FWDetectorTypeStr));
			}
			for (int j = 0; j < tags.Length; j++)
			{
				// Index 4, the loader tag, is not compared with the detector: the file's first
				// value must be 2 or less, whatever the detector reports.
				if (j == 4)
				{
					if (fileValues[tags[j]][0] > 2)
					{
						throw new ELRIVANException(string.Format("926#This DET-Soft version cannot correctly upload this firmware file: {0}Please contact RENVINEX to obtain a new DET-Soft.", fileTexts[tags[j]] + " (" + fileValues[tags[j]][0].ToString() + ") > " + Protocol.maxVersionsAllowed.bhVersion + Environment.NewLine));
					}
				}
				else if (!fileValues[tags[j]].Contains(detectorValues[j]))
				{
					// For a list, a match with any element passes. Non-engineers get an exception
					// on any mismatch; engineers are asked, except for the type tag at index 0,
					// which always throws.
					if (UserLevelManager.userLevel == UserLevel.Engineer)
					{
						// With no UserDecisionNeeded handler attached, an engineer's mismatch on
						// tags 1, 2, 3 or 5 passes without a prompt.
						if (j != 0 && this.UserDecisionNeeded != null)
						{
							string message = $"Apply Firmware Anyway? Detector {tags[j] + detectorValues[j].ToString() + ">"} != File {tags[j] + fileTexts[tags[j]] + ">"}";
							if (!this.UserDecisionNeeded(this, message))
							{
								throw new ELRIVANException($"921#This Firmware cannot be applied to this detector: Detector {tags[j] + detectorValues[j].ToString() + ">"} != File {tags[j] + fileTexts[tags[j]] + ">"}");
							}
						}
						else if (j == 0)
						{
							throw new ELRIVANException($"921#This Firmware cannot be applied to this detector: Detector {tags[j] + detectorValues[j].ToString() + ">"} != File {tags[j] + fileTexts[tags[j]] + ">"}");
						}
					}
					else
					{
						throw new ELRIVANException($"921#This Firmware cannot be applied to this detector: Detector {tags[j] + detectorValues[j].ToString() + ">"} != File {tags[j] + fileTexts[tags[j]] + ">"}");
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Makes two passes: the first counts lines starting with '@' to size the block array, and
		/// the second fills the blocks. A block is written out when the next '@' line or a 'q' line
		/// arrives, and its 16-bit checksum goes into bytes 4 and 5 at that point.
		/// </summary>
		internal void ConvertToBinary()
		{
			int blockIndex = 0;
			int posInBlock = 0;
			string addressText = string.Empty;
			// Staging area for one block; after the six header bytes it holds 250 data bytes, and
			// any more raise IndexOutOfRangeException, handled below.
			byte[] buffer = new byte[256];
			// 16-bit sum of the address bytes and every data byte, wrapping on overflow.
			ushort checksum = 0;
			FirmwareFileSection section = FirmwareFileSection.NULL;
			foreach (string line in firmwareDataAscii)
			{
				if (!string.IsNullOrEmpty(line) && line[0] == '@')
				{
					blockIndex++;
				}
			}
			firmwareDataBinary = new byte[blockIndex][];
			// Starts at -1 so that the first '@' line makes it block 0.
			blockIndex = -1;
			foreach (string line in firmwareDataAscii)
			{
				try
				{
					if (line != null && line[0] == '@')
					{
						if (posInBlock > 0)
						{
							firmwareDataBinary[blockIndex] = new byte[posInBlock];
							Buffer.BlockCopy(buffer, 0, firmwareDataBinary[blockIndex], 0, posInBlock);
							firmwareDataBinary[blockIndex][4] = Convert.ToByte((checksum & 0xFF00) >> 8);
							firmwareDataBinary[blockIndex][5] = Convert.ToByte(checksum & 0xFF);
						}
						posInBlock = 0;
						blockIndex++;
						section = FirmwareFileSection.ADDRESS;
						addressText = line.TrimStart('@');
						// Example: "@1A00" parses as 0x1A00, giving the bytes 00 00 1A 00 and a
						// starting checksum of 0x1A.
						long parsedAddress = Convert.ToInt32(addressText, 16);
						long address = parsedAddress;
						checksum = 0;
						buffer[posInBlock] = (byte)((address & 0xFF000000u) >> 24);
						checksum += buffer[posInBlock++];
						buffer[posInBlock] = (byte)((address & 0xFF0000) >> 16);
						checksum += buffer[posInBlock++];
						buffer[posInBlock] = (byte)((address & 0xFF00) >> 8);
						checksum += buffer[posInBlock++];
						buffer[posInBlock] = (byte)(address & 0xFF);
						checksum += buffer[posInBlock++];
						// Skips bytes 4 and 5, which are kept for the checksum written when the
						// block closes.
						posInBlock += 2;
						continue;
					}
					// Data lines count only after an address; header lines before the first '@'
					// are ignored because section is still NULL.
					if (line != null && line[0] != 'q' && (section == FirmwareFileSection.ADDRESS || section == FirmwareFileSection.DATA))
					{
						section = FirmwareFileSection.DATA;
						// Tokens are hex byte values; repeated spaces give empty tokens, which are
						// skipped.
						string[] tokens = line.Split(' ');
						foreach (string token in tokens)
						{
							if (token != string.Empty)
							{
								buffer[posInBlock] = Convert.ToByte(token, 16);
								checksum += buffer[posInBlock++];
							}
						}
					}
					else if (line != null && line[0] == 'q' && posInBlock > 0)
					{
						// The 'q' line closes the final block, since no later '@' will write it
						// out.
						firmwareDataBinary[blockIndex] = new byte[posInBlock];
						Buffer.BlockCopy(buffer, 0, firmwareDataBinary[blockIndex], 0, posInBlock);
						firmwareDataBinary[blockIndex][4] = Convert.ToByte((checksum & 0xFF00) >> 8);
						firmwareDataBinary[blockIndex][5] = Convert.ToByte(checksum & 0xFF);
					}
				}
				catch (IndexOutOfRangeException)
				{
					// A failure on any line logs that line and drops the whole result by setting
					// the array to null, while the loop goes on over the remaining lines. An empty
					// line also ends up here, because line[0] is read without a length check.
					if (this.LogEventOccured != null)
					{
						this.LogEventOccured(this, "IndexOutOfRangeException occured converting ASCII text firmware file to binary, s = " + ((line == null) ? "null" : (line + ", posInBlock = " + posInBlock + ". please provide this data to RENVINEX Support")));
					}
					firmwareDataBinary = null;
				}
				catch (Exception ex)
				{
					if (this.LogEventOccured != null)
					{
						this.LogEventOccured(this, "Other Exception occured converting ASCII text firmware file to binary, s = " + ((line == null) ? "null" : (line + ", posInBlock = " + posInBlock + ", message: " + ex.Message + ". Please provide this data to RENVINEX Support")));
					}
					firmwareDataBinary = null;
				}
			}
		}

		/// <summary>
		/// Called with the number of messages just handled. A report goes out only when the running
		/// total passes _guiNeedsUpdate, which then moves Length/40 ahead, giving about 40 updates
		/// per transfer, with percentages between 5 and 95.
		/// </summary>
		internal void UpdateProgress(COMPort.ProgressUpdateDelegate ProgUpdateEvent, COMPort sender, int numOfMsgsProcessed)
		{
			if (ProgUpdateEvent != null)
			{
				_feedbackPosition += numOfMsgsProcessed;
				if (_feedbackPosition > _guiNeedsUpdate && Length > 0)
				{
					_guiNeedsUpdate = _feedbackPosition + Length / 40;
					int percent = 5 + 90 * _feedbackPosition / Length;
					if (_feedbackPosition > 0)
					{
						// Example: Length 400 with 100 done after 20 s gives 5 + 9000/400 = 27
						// percent (integer division) and 20*300/100 = 60 seconds left.
						int secondsLeft = (int)(DateTime.Now - StarTime).TotalSeconds * (Length - _feedbackPosition) / _feedbackPosition;
						ProgUpdateEvent(sender, percent, secondsLeft);
					}
				}
			}
		}
	}
}
