/*
 * Serializable record of one window's kind, size and position, optionally with a port path, RS-485
 * detector ID and video flag; each wider constructor chains to the narrower one and sets one more
 * field.
 */
using System;
using System.Drawing;

namespace IxviRen
{
	[Serializable]
	public class FormTypePosNSize
	{
		public enum FormTypeEnum : byte
		{
			MainView,
			Logger,
			PassiveLogger,
			Sniffer,
			Graph,
			ProfileViewer
		}

		public string PortPath;

		public FormTypeEnum FormType;

		public Size FormSize;

		public Point FormPosition;

		public int RS485ID;

		public bool video;

		/// <summary>
		/// Fields that the chosen constructor does not set keep their defaults: null path, ID 0,
		/// video false.
		/// </summary>
		public FormTypePosNSize(FormTypeEnum fte, Size size, Point pos)
		{
			FormType = fte;
			FormSize = size;
			FormPosition = pos;
		}

		public FormTypePosNSize(FormTypeEnum fte, Size size, Point pos, string path)
			: this(fte, size, pos)
		{
			PortPath = path;
		}

		public FormTypePosNSize(FormTypeEnum fte, Size size, Point pos, string path, int DetID)
			: this(fte, size, pos, path)
		{
			RS485ID = DetID;
		}

		public FormTypePosNSize(FormTypeEnum fte, Size size, Point pos, string path, int DetID, bool vid)
			: this(fte, size, pos, path, DetID)
		{
			video = vid;
		}
	}
}
