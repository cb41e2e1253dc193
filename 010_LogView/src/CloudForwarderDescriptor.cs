using System;
using TelmeTro;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using IxviRen;
using LorbeTec;

namespace LogView
{
	#region Private clas - CloudForwarderDescriptor

	/// <summary>
	/// Holds one forwarding configuration, parsed from a comma-separated element whose first token
	/// is the interval and whose other tokens name the fields to send. It also keeps the
	/// per-detector running sums for interval summaries.
	/// </summary>
	class CloudForwarderDescriptor
	{
		/// <summary>
		/// Set to the last history index consumed by ComposeMessage. It is volatile because another
		/// thread reads it.
		/// </summary>
		internal volatile int HistoryResetIndex;
		internal DateTime mostRecentTransmission;
		internal DateTime nextTransmission;
		internal Dictionary<int, string> descriptorsByDetID;
		internal TimeSpan Interval;
		internal bool DayHasChanged;

		#region Private Members

		bool HasSpeed;
		bool HasLength;
		bool HasCount;
		bool HasClass;
		bool HasPosition;
		bool HasOccupancy;
		bool HasGap;
		bool HasFlags;
		bool HasLTC;
		Dictionary<int, int> _volumeByDetID;
		Dictionary<int, double> _speedSumByDetID;
		Dictionary<int, double> _lengthSumByDetID;
		/// <summary>
		/// Starts at -1 for each detector, so the first vehicle with a lifetime counter of 0 or
		/// more is taken. Later vehicles are taken only if their counter is higher.
		/// </summary>
		Dictionary<int, int> _lastTransmittedLTCByDetID;
		Dictionary<VehiclePosition, string> _vehiclePositionStringByVehiclePosition;
		// Separate dictionary for data per class per each channel:
		Dictionary<int, Dictionary<int, int>> _volumeByDetIDandClassID;
		Dictionary<int, Dictionary<int, double>> _speedSumByDetIDandClassID;
		Dictionary<int, Dictionary<int, double>> _lengthSumByDetIDandClassID;
		/// <summary>
		/// A detector's descriptor is marked sent only after the cloud write returns an empty
		/// response, so a failed write is tried again on a later call.
		/// </summary>
		Dictionary<int, bool> _dataDescriptorSentByDetID;
		HttpDataAPI _httpDataAPI;
		string _originalDescriptorUsedInConstructor;
		/// <summary>
		/// The first history key that has not been consumed yet. The next ComposeMessage call
		/// starts scanning from here.
		/// </summary>
		int _currentHistoryDictionaryIndex;
		DateTime _dateTimeOfLastCloudUpdate;

		#endregion

		public CloudForwarderDescriptor(string element)
		{
			_originalDescriptorUsedInConstructor = String.Copy(element);
			_volumeByDetID = new Dictionary<int, int>();
			_speedSumByDetID = new Dictionary<int, double>();
			_lengthSumByDetID = new Dictionary<int, double>();
			_lastTransmittedLTCByDetID = new Dictionary<int, int>();
			_vehiclePositionStringByVehiclePosition = new Dictionary<VehiclePosition, string>();
			_volumeByDetIDandClassID = new Dictionary<int, Dictionary<int, int>>();
			_speedSumByDetIDandClassID = new Dictionary<int, Dictionary<int, double>>();
			_lengthSumByDetIDandClassID = new Dictionary<int, Dictionary<int, double>>();
			_dataDescriptorSentByDetID = new Dictionary<int, bool>();
			_currentHistoryDictionaryIndex = 0;
			_dateTimeOfLastCloudUpdate = DateTime.MinValue;
			if (_httpDataAPI == null)
				_httpDataAPI = new HttpDataAPI(TelmeTro.Properties.TelmeTroSettings.Default.DataApiUrl, 3);
			String[] tokens = null;
			mostRecentTransmission = DateTime.MinValue;
			nextTransmission = DateTime.MinValue;
			DayHasChanged = false;
			HistoryResetIndex = 0;
			try
			{
				tokens = element.Split(','); // Hours, Minutes, Seconds
				int conversionFactor = 1;
				// A trailing "h" means hours. For example "2h" gives 2 * 60 = 120 minutes, while
				// "15" gives 15 minutes.
				if ((tokens != null) && (tokens.Length > 0) && (tokens[0].Contains("h")))
				{
					conversionFactor = 60;
					tokens[0] = tokens[0].Substring(0, tokens[0].Length - 1);
				}
				Interval = TimeSpan.FromMinutes(Convert.ToDouble(tokens[0]) * conversionFactor); // Interval
			}
			catch(Exception)
			{
				// A first token that does not parse as a number falls back to a zero interval,
				// which means one record per vehicle.
				Interval = TimeSpan.FromMinutes(0.0); // Real time
			}
			_vehiclePositionStringByVehiclePosition.Add(VehiclePosition.Left, "L");
			_vehiclePositionStringByVehiclePosition.Add(VehiclePosition.Middle, "M");
			_vehiclePositionStringByVehiclePosition.Add(VehiclePosition.Right, "R");
			_vehiclePositionStringByVehiclePosition.Add(VehiclePosition.Unknown, "M");
			// Tags are matched exactly and case-sensitively against every token. "CL" therefore
			// does not also set HasCount, and the interval token never matches a tag.
			HasSpeed = Find(tokens, "V");
			HasLength = Find(tokens, "L");
			HasCount = Find(tokens, "C");
			HasClass = Find(tokens, "CL");
			HasPosition = Find(tokens, "P");
			HasOccupancy = Find(tokens, "O");
			HasGap = Find(tokens, "G");
			HasFlags = Find(tokens, "STAT");
			HasLTC = Find(tokens, "LTC");
		}

		bool Find(string[] array, string tag)
		{
			bool found = false;
			if ((array != null) && (array.Length > 0))
				for (int i = 0; i < array.Length; i++)
					if (String.Compare(array[i], tag) == 0)
					{
						found = true;
						break;
					}
			return found;
		}

		/// <summary>
		/// Get accumulated historic data, calculate sums, and compose the message
		/// </summary>
		/// <param name="mutex"></param>
		/// <param name="history"></param>
		/// <param name="intervalEnd"></param>
		/// <returns></returns>
		internal String ComposeMessage(Mutex mutex, Dictionary<int, TrafficDataItem> history, DateTime intervalEnd)
		{
			// The due time is set before any data is read, so the schedule moves forward even when
			// nothing is sent.
			nextTransmission = GetNextDueTime(this.Interval);
			int historyCount = history.Count;
			int lastIndex = -1;
			DayHasChanged = false;
			Dictionary<int, StringBuilder> msgSegmentByDetID = new Dictionary<int, StringBuilder>();
            Dictionary<int, string> descriptorsByDetID = new Dictionary<int, string>();
			// Interval sums restart on every call. The lifetime counter map and the
			// descriptor-sent flags are not cleared here and persist across calls.
			ClearMemberDictionaries();
			LogSystem.AddToLog( new LogEntry( Severity.Info, this, 
				"processing indices " + _currentHistoryDictionaryIndex + " to " + ( _currentHistoryDictionaryIndex + historyCount ) + ", including" ) );
			// The scan covers history.Count consecutive keys, starting at the first unconsumed
			// index. Keys that are missing are skipped, but they still use up a slot in the range.
			for ( int i = _currentHistoryDictionaryIndex; i < _currentHistoryDictionaryIndex + historyCount; i++ )
			{
				try
				{
					if ( history.ContainsKey( i ) )
					{
						// These two lines shouldn't be more than 4-5 microseconds, so no need to suspend this thread for too long:
						mutex.WaitOne();
						// Only the reads from the shared history are done under the mutex. The
						// rest of the loop runs without it.
						CompleteVehicleRecord vehicle = history[ i ].cvr;
						int DetID = history[i].DetID;
						mutex.ReleaseMutex();
						if ( !_lastTransmittedLTCByDetID.ContainsKey( DetID ) )
							_lastTransmittedLTCByDetID.Add( DetID, -1 );
						if ( vehicle.lifetimeCounter > _lastTransmittedLTCByDetID[ DetID ] )
						{
							// Check if day changed:
							if ((_dateTimeOfLastCloudUpdate.DayOfYear < vehicle.timeStamp.DayOfYear) ||
								(_dateTimeOfLastCloudUpdate.Year < vehicle.timeStamp.Year))
								DayHasChanged = true;

							// Ready to compose new message segment for thjis channel:
							StringBuilder msgSegment = new StringBuilder();

							// If no interval is used, message should contain information of every vehicle:
							if (Interval.TotalMilliseconds == 0.0)
							{
								#region Compose vehicle record with all specified parts, include LTC

								msgSegment.Append(String.Format("[{0},{1},{2}", 
									vehicle.timeStamp.Hour, vehicle.timeStamp.Minute, vehicle.timeStamp.Second));
								if (this.HasSpeed) msgSegment.Append(String.Format(",{0}", vehicle.speed));
								// Length is divided by 10 in per-vehicle records. Interval means
								// further down send length without this scaling.
								if (this.HasLength) msgSegment.Append(String.Format(",{0}", vehicle.length / 10));
								if (this.HasClass) msgSegment.Append(String.Format(",{0}", vehicle.classID));
								if (this.HasGap) msgSegment.Append(String.Format(",{0}", vehicle.timegap));
								if (this.HasOccupancy) msgSegment.Append(String.Format(",{0}", vehicle.occupancy));
								if (this.HasPosition) msgSegment.Append(String.Format(",{0}", 
									_vehiclePositionStringByVehiclePosition[vehicle.position]));
								// Status is written as two uppercase hex digits, for example
								// status 10 becomes "0x0A".
								if (this.HasFlags) msgSegment.Append(String.Format(",0x{0,2:X2}", vehicle.status));
								if (this.HasLTC) msgSegment.Append(String.Format(",{0}", vehicle.lifetimeCounter));
								msgSegment.Append("],");

								// Descriptor - if not in constructor, and hasn't been sent yet:
								if (!_dataDescriptorSentByDetID.ContainsKey(DetID))
									_dataDescriptorSentByDetID.Add(DetID, false);
								if (!_dataDescriptorSentByDetID[DetID])
									// The reason why this is composed here, and not in a pre-loop,
									// is to make sure it is done only if there's at least one vehicle:
								{
									string descriptorForDetectorID = this.ComposeDescriptorMessage(
                                        DetID, 0); // Last argument is needed only for pulse counts, not sent now
									if (!descriptorsByDetID.ContainsKey(DetID))
                                        descriptorsByDetID.Add(DetID, descriptorForDetectorID);
									else
                                        descriptorsByDetID[DetID] = descriptorForDetectorID;
                                    this.descriptorsByDetID = descriptorsByDetID;
								}

								// Add the data segment composed here:
                                if (msgSegmentByDetID.ContainsKey(DetID))
									msgSegmentByDetID[DetID].Append(msgSegment.ToString());
								else
                                    msgSegmentByDetID.Add(DetID, msgSegment);
								// Remember this:
								_lastTransmittedLTCByDetID[DetID] = vehicle.lifetimeCounter;
								#endregion
							}
							else
							{
								// Otherwise update appropriate entries in appropriate dictionaries:
								#region Boring interval stuff
								if (!this._volumeByDetID.ContainsKey(DetID))
									this._volumeByDetID.Add(DetID, 1);
								else
									this._volumeByDetID[DetID]++;

								if (!this._volumeByDetIDandClassID.ContainsKey(DetID))
									this._volumeByDetIDandClassID.Add(DetID, new Dictionary<int, int>());
								if (!this._volumeByDetIDandClassID[DetID].ContainsKey(vehicle.classID))
									this._volumeByDetIDandClassID[DetID].Add(vehicle.classID, 1);
								else
									this._volumeByDetIDandClassID[DetID][vehicle.classID]++;

								if (!this._lengthSumByDetID.ContainsKey(DetID))
									this._lengthSumByDetID.Add(DetID, vehicle.length);
								else
									this._lengthSumByDetID[DetID] += vehicle.length;

								if (!this._lengthSumByDetIDandClassID.ContainsKey(DetID))
									this._lengthSumByDetIDandClassID.Add(DetID, new Dictionary<int, double>());
								if (!this._lengthSumByDetIDandClassID[DetID].ContainsKey(vehicle.classID))
									this._lengthSumByDetIDandClassID[DetID].Add(vehicle.classID, vehicle.length);
								else
									this._lengthSumByDetIDandClassID[DetID][vehicle.classID] += vehicle.length;

								if (!this._speedSumByDetID.ContainsKey(DetID))
									this._speedSumByDetID.Add(DetID, vehicle.speed);
								else
									this._speedSumByDetID[DetID] += vehicle.speed;

								if (!this._speedSumByDetIDandClassID.ContainsKey(DetID))
									this._speedSumByDetIDandClassID.Add(DetID, new Dictionary<int, double>());
								if (!this._speedSumByDetIDandClassID[DetID].ContainsKey(vehicle.classID))
									this._speedSumByDetIDandClassID[DetID].Add(vehicle.classID, vehicle.speed);
								else
									this._speedSumByDetIDandClassID[DetID][vehicle.classID] += vehicle.speed;
								_lastTransmittedLTCByDetID[DetID] = vehicle.lifetimeCounter;
								#endregion
							}
							// Only vehicles that were actually accepted advance lastIndex. Entries
							// skipped because of an old lifetime counter do not move the resume
							// point.
							lastIndex = i;
						}
					}
				}
				catch (Exception ex)
				{
					LogSystem.AddToLog(new LogEntry(Severity.ModerateError, this, 
						"Attempted to access historic data that has been deleted: " + ex.Message));
					// The first failed read ends the whole scan. Whatever was gathered up to that
					// point is still composed and sent.
					break;
				}
			}

			if (Interval.TotalMilliseconds > 0.0)
				// Compose sum data for all DetIDs (towards the end, for loop collects individual vehicle records)
				// New algorithm: all available data, attempting using historic data:
				foreach (int key in this._volumeByDetID.Keys)
				{
					// In interval mode the descriptor is rebuilt on every call, listing the exact
					// fields sent, such as V3 or CL2 for class 3 or class 2. Each field adds its
					// own leading comma after "S".
					string descriptorForDetectorID = string.Format("{{cmd:setTrafficDataDesc, {0}:[{1},[H,M,S",
						key, Convert.ToInt32(this.Interval.TotalMinutes)); // partial message first
					StringBuilder msgSegment = new StringBuilder();
					// Each summary starts with the interval in minutes and the intervalEnd time.
					// For example a 15-minute interval ending at 08:15:00 gives "[15,8,15,0".
					msgSegment.Append(string.Format("[{0},{1},{2},{3}", Convert.ToInt32(this.Interval.TotalMinutes),
						intervalEnd.Hour, intervalEnd.Minute, intervalEnd.Second));
					if (this.HasSpeed)
					{
						#region Speed
						descriptorForDetectorID += ",V";
						msgSegment.Append(string.Format(",{0}",
							Convert.ToInt32((Math.Round(this._speedSumByDetID[key] / this._volumeByDetID[key])))));
						foreach (int classKey in this._speedSumByDetIDandClassID[key].Keys)
							if (this._volumeByDetIDandClassID[key][classKey] > 0)
							{
								descriptorForDetectorID += (",V" + classKey.ToString());
								msgSegment.Append(string.Format(",{0}", Convert.ToInt32(
									(Math.Round(this._speedSumByDetIDandClassID[key][classKey] / this._volumeByDetIDandClassID[key][classKey])))));
							}
						#endregion
					}

					if (this.HasLength)
					{
						#region Length
						descriptorForDetectorID += ",L";
						msgSegment.Append(string.Format(",{0}",
							Convert.ToInt32((Math.Round(this._lengthSumByDetID[key] / this._volumeByDetID[key])))));
						foreach (int classKey in this._lengthSumByDetIDandClassID[key].Keys)
						{
							descriptorForDetectorID += ",L" + classKey.ToString();
							msgSegment.Append(string.Format(",{0}", Convert.ToInt32(
								(Math.Round(this._lengthSumByDetIDandClassID[key][classKey] / this._volumeByDetIDandClassID[key][classKey])))));
						}
						#endregion
					}

					if (this.HasCount)
					{
						#region Integer overall volume by detector ID
						descriptorForDetectorID += ",C";
						msgSegment.Append(string.Format(",{0}", this._volumeByDetID[key]));
						#endregion
					}

					if (this.HasClass)
					{
						#region Individual class volume counts by detector ID
						foreach (int classKey in this._volumeByDetIDandClassID[key].Keys)
						{
							descriptorForDetectorID += ",CL" + classKey.ToString();
							msgSegment.Append(string.Format(",{0}", this._volumeByDetIDandClassID[key][classKey]));
						}
						#endregion
					}

					if (this.HasLTC)
					{
						#region Integer LTC
						descriptorForDetectorID += ",LTC";
						// This is the lifetime counter of the last vehicle accepted for this
						// detector, not a count for the interval. It is padded to a width of 10.
						msgSegment.Append(string.Format(",{0,10:D}", this._lastTransmittedLTCByDetID[key]));
						#endregion
					}

					#region Complete message
					descriptorForDetectorID += "]]}";
					msgSegment.Append("],");
					if ( msgSegmentByDetID.ContainsKey( key ) )
						msgSegmentByDetID[key].Append(msgSegment.ToString());
                    else
                        msgSegmentByDetID.Add(key, msgSegment);

					if ( descriptorsByDetID.ContainsKey( key ) )
                        descriptorsByDetID[key] = descriptorForDetectorID;
                    else
                        descriptorsByDetID.Add(key, descriptorForDetectorID);
                    this.descriptorsByDetID = descriptorsByDetID;
					// The fields differ from one interval to the next, so each summary's descriptor is sent.
					_dataDescriptorSentByDetID[key] = false;
					#endregion
				}

			// Compose final message
			StringBuilder message = new StringBuilder();
			message.Append("{cmd:setTrafficData,");
			// When no detector has data, this produces "{," and the trim below turns it into "{}".
			if (msgSegmentByDetID != null && msgSegmentByDetID.Count == 0)
			{
				message.Clear(); // Clear {cmd:setTrafficData tag
				message.Append("{,");	// No data will be sent
			}
			else
				foreach (int key in msgSegmentByDetID.Keys)
				{
					message.Append(string.Format("{0}:[", key));
					StringBuilder voidStringBuilder = msgSegmentByDetID[key];
					// Drops the trailing comma after the last "]," record in this segment.
					voidStringBuilder.Length -= 1;	// Remove unnecessary "," at the end
					message.Append(string.Format("{0}],", msgSegmentByDetID[key].ToString()));
				}
			StringBuilder voidStringBuilder1 = message;
			// Drops the comma after the last detector block, or after "{" when there is no data.
			voidStringBuilder1.Length -= 1;	// Remove unnecessary "," at the end
			message.Append("}");
			if (lastIndex > -1)
			{
				// Advances only if a vehicle was accepted, so an empty pass re-reads the same
				// range next time.
				_currentHistoryDictionaryIndex = lastIndex + 1;
				HistoryResetIndex = lastIndex;
			}
			return message.ToString();
		}

		/// <summary>
		/// Finds the due time for the next message, based on the interval (in minutes) (i.e. if 27 is the 
		/// next interval, than returns the next clock time that is an integer multiple of 27)
		/// </summary>
		/// <param name="TimeSpanInterval"></param>
		/// <returns></returns>
		private DateTime GetNextDueTime(TimeSpan TimeSpanInterval)
		{
			// Need integer total minutes:
			int TotalMinutes = Convert.ToInt32(TimeSpanInterval.TotalMinutes);
			// An interval under 30 seconds rounds to 0 here and is treated as immediate.
			if (TotalMinutes == 0) return DateTime.Now;	// transmit ASAP, interval is zero
			// For all this to work then interval has to divide the period between 
			// midnight and 24:00 without reminder. So now find the minute count
			// since midnight:
			DateTime now = DateTime.Now;
			// The value is rounded to whole minutes. For example at 08:40 with a 15-minute
			// interval, 520 + 15 - 520 % 15 = 525, so the next due time is 08:45.
			int totalMinutesSinceMidnight = Convert.ToInt32((now - new DateTime(now.Year, now.Month, now.Day)).TotalMinutes);
			// Find the next time that is an integer multiple of the specified interval, 
			// counting from midnight
			// Be careful not to get something that is a previous interval - the next 
			// one has to be LATER than now
			int nextTotalMinutesSinceIntervalStart = totalMinutesSinceMidnight + 
				TotalMinutes - totalMinutesSinceMidnight % TotalMinutes;
			// Return next due time
			return now.Date + TimeSpan.FromMinutes(nextTotalMinutesSinceIntervalStart);
		}

		private void ClearMemberDictionaries()
		{
			this._volumeByDetID.Clear();
			this._speedSumByDetID.Clear();
			this._lengthSumByDetID.Clear();
			this._volumeByDetIDandClassID.Clear();
			this._speedSumByDetIDandClassID.Clear();
			this._lengthSumByDetIDandClassID.Clear();
		}

		#region Descriptors and message composition

		/// <summary>
		/// The interval argument only decides whether ",C" is included. The value written into the
		/// descriptor is Interval.Minutes, which is the minutes part of the interval, not its
		/// total.
		/// </summary>
		public string ComposeDescriptorMessage(int detID, int interval)
		{
			return string.Format("{{cmd:setTrafficDataDesc, {0}:[{1},[H,M,S",
				detID, Convert.ToInt32(this.Interval.Minutes)) +
				(this.HasSpeed ? ",V" : "") +								// Mean speed,
				(this.HasLength ? ",L" : "") +							// Mean length
				(((this.HasCount) && (interval > 0)) ? ",C" : "") +	// Pulses,
				(this.HasClass ? ",CL" : "") +							// Class without numeric suffix means volume per classID
				(this.HasPosition ? ",P" : "") +						// Vehicle position
				(this.HasOccupancy ? ",O" : "") +						// Occupancy
				(this.HasGap ? ",G" : "") +								// Gap
				(this.HasFlags ? ",STAT" : "") +						// Status flags
				(this.HasLTC ? ",LTC]]}" : "]]}");						// Lifetime counter
		}

		internal void TrafficDataToCloud(string cIK, string msg)
		{
			// Device keys are accepted only at exactly 40 characters. A null key throws here
			// before the try block.
			if (cIK == "" || cIK.Length != 40)
			{
				LogSystem.AddToLog(new LogEntry(Severity.Info, this, ".TrafficDataToCloud: Cannot send " + 
					"traffic data descriptor to cloud - CIK not set!"));
				return;
			}
			try
			{
				if (_httpDataAPI.write(cIK, "_input", msg) == "unauthorized")
					LogSystem.AddToLog(new LogEntry(Severity.ModerateError, this,
						".TrafficDataToCloud: Cannot send traffic data to cloud - device not authorized " +
						"(proably not activated or outdated CIK)"));
			}
			catch (Exception ex)
			{
				LogSystem.AddToLog(new LogEntry(Severity.ModerateError, this,
					".TrafficDataToCloud: exception whend sending traffic data to the cloud: " + ex.Message));
			}
		}

		internal void SendDescriptorToCloud(string cIK)
		{
			if (cIK == "" || cIK.Length != 40)
			{
				LogSystem.AddToLog(new LogEntry(Severity.Info, this, ".SendDescriptorToCloud: " + 
					"Cannot send traffic data descriptor to cloud - CIK not set!"));
				return;
			}
			try
			{
				// Descriptors go out only for detectors marked unsent in
				// _dataDescriptorSentByDetID. In interval mode every summary marks its detector
				// unsent.
				if (descriptorsByDetID != null && descriptorsByDetID.Count > 0)
					foreach (var detID in descriptorsByDetID.Keys)
						if (_dataDescriptorSentByDetID.ContainsKey(detID) && 
							!_dataDescriptorSentByDetID[detID] &&
							_httpDataAPI.write(cIK, "_input", descriptorsByDetID[detID]) == "") 
							_dataDescriptorSentByDetID[detID] = true;
			}
			catch (Exception ex)
			{
				LogSystem.AddToLog(new LogEntry(Severity.ModerateError, this,
					".SendDescriptorToCloud: exception whend sending traffic descriptor to the cloud: " + ex.Message));
			}
		}

		internal void SendDateUpdateMessage(string cIK)
		{
			if (cIK == "" || cIK.Length != 40)
			{
				LogSystem.AddToLog(new LogEntry(Severity.Info, this, ".SendDateUpdateMessage: " + 
					"Cannot send traffic data descriptor to cloud - CIK not set!"));
				return;
			}
			try
			{
				// The date is sent at most once per day, and only after a write that succeeds
				// with an empty response.
				if (_dateTimeOfLastCloudUpdate.Date < DateTime.Now.Date)
				{
					string responseMsg = _httpDataAPI.write(cIK, "_input", string.Format("{{cmd:setDate," +
					    "y:{0},m:{1},d:{2}}}",
					    (DateTime.Now.Year % 100), DateTime.Now.Month, DateTime.Now.Day));
					if (responseMsg == "")
					{
					    _dateTimeOfLastCloudUpdate = DateTime.Now;
					}
				}
			}
			catch (Exception ex)
			{
				LogSystem.AddToLog(new LogEntry(Severity.ModerateError, this, ".SendDateUpdateMessage: " + ex.Message));
			}
		}
		#endregion
	}
	#endregion
}
