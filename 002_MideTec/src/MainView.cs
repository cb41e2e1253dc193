using System.Windows.Forms;
using System.Timers;
using System.Net;

using TelmeTro;
using MideTec.Properties;
using ParamGridView;
using System.Drawing.Drawing2D;
using System.Windows.Forms.DataVisualization.Charting;
using System.Net.NetworkInformation;
using HistoryView;

using WebResponse = System.Net.WebResponse;
using WebRequest = System.Net.WebRequest;
