using System;

namespace IxviRen
{
	/// <summary>
	/// COMPortTaskArgs is used to pass parameters in the HardwareTaskDescription struct.
	/// </summary>
	public class COMPortTaskArgs
	{
		// a few private variables that keep everything together
		TaskType							_task;
		Detector							_det;
		string								_data = string.Empty;
		byte[]								_rawdata;
		object								_generalPurposeData;

		/// <summary>
		/// Constructor
		/// </summary>
		public COMPortTaskArgs()
		{
			// A default instance carries no task and no detector. Data and GPData stay null.
			_task = TaskType.TASK_NONE;
			_det = null;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="task">
		/// TaskType
		/// </param>
		/// <param name="det">
		/// Detector
		/// </param>
		public COMPortTaskArgs(TaskType task, Detector det)
		{
			_task = task;
			// A null detector leaves the field at its default of null.
			if (det != null)
				_det = det;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="task">
		/// TaskType
		/// </param>
        /// <param name="det">
        /// Detector
        /// </param>
		/// <param name="data">
		/// String
		/// </param>
		public COMPortTaskArgs(TaskType task, Detector det, string data)
		{
			_task = task;
			if (det != null)
				_det = det;
			// A null argument replaces the empty-string default, so DataString can be null after
			// this constructor.
			_data = data;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="task">
		/// TaskType
		/// </param>
		/// <param name="det">
		/// Detector
		/// </param>
		/// <param name="data">
		/// byte array
		/// </param>
		public COMPortTaskArgs(TaskType task, Detector det, byte[] data)
		{
			_task = task;
			if (det != null)
				_det = det;
			// Stores the caller's array itself rather than a copy, so later changes by the caller
			// show through Data.
			_rawdata = data;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="task">
		/// TaskType
		/// </param>
		/// <param name="data">
		/// general purpose object
		/// </param>
		public COMPortTaskArgs(TaskType task, object data)
		{
			_task = task;
			// This constructor leaves the detector null and DataString empty.
			_generalPurposeData = data;
		}

		/// <summary>
		/// gets or sets the TaskType
		/// </summary>
		public TaskType Task
		{
			get {return _task;}
			set {_task = value;}
		}

		/// <summary>
		/// gets or sets the detector
		/// </summary>
		public Detector Detector
		{
			get {return _det;}
			// A null assignment is ignored, so a detector, once set, cannot be cleared through
			// this property.
			set {if (value != null) _det = value;}
		}

		/// <summary>
		/// gets or sets the data as a string
		/// </summary>
		public string DataString
		{
			get {return _data;}
			set {_data = value;}
		}

		/// <summary>
		/// gets the raw data
		/// </summary>
		public byte[] Data
		{
			get {return _rawdata;}
		}

		/// <summary>
		/// gets the general purpose data
		/// </summary>
		public object GPData
		{
			get {return _generalPurposeData;}
		}
	}
}
