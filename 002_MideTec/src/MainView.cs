using System.Windows.Forms;
using System.Timers;
using System.Net;

using TelmeTro;
using IxviRen.Data;
using IxviRen.Params;
using IxviRen.Tree;
using MideTec.Properties;
using ParamGridView;
using IxviRen.Communication;
using IxviRen.Communication.Protocol;
using IxviRen.Communication.Protocol.RENVINEX.ADVProtocols;
using IxviRen.Communication.Protocol.ModBus;
using System.Drawing.Drawing2D;
using System.Windows.Forms.DataVisualization.Charting;
using CloudInterface.InfrastructureAPI;
using IxviRen.Communication.Legacy;
using System.Net.NetworkInformation;
using HistoryView;

using CloudInterface.InfrastructureAPI.Resources;
using WebResponse = System.Net.WebResponse;
using WebRequest = System.Net.WebRequest;
using IxviRen.Communication.Protocol.RENVINEX;
