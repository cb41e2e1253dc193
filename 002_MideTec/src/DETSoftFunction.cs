using System;
using System.Windows.Forms;
using System.Net.Sockets;
using HistoryView;
using LogView;
using HistogramView;
using IxviRen;
using IxviRen.Data;
using IxviRen.Params;
using IxviRen.Tree;
using MideTec.Properties;
using IxviRen.Communication;
using IxviRen.Communication.Protocol;
using IxviRen.Communication.Protocol.RENVINEX;
using IxviRen.Communication.Protocol.ModBus;
using GraphView;
using IxviRen.Communication.Protocol.RENVINEX.ADVProtocols;
using MapView;
using PDContainer;
using ParamGridView;
using VideoStream;
using System.Net.NetworkInformation;
using System.Drawing.Imaging;
using LorbeTec;
using CloudInterface.InfrastructureAPI;
using TelmeTro;
using Newtonsoft.Json;

namespace MideTec {
    /// <summary>
    /// Flags enum, so values combine bitwise; keep each new member a distinct power of two.
    /// NormalState is zero, so test it by equality, since HasFlag(NormalState) is always true.
    /// </summary>
    [Flags]
    public enum DETSoftFunction {
        NormalState         = 0,
        PickCloudDevice     = 1
    }
}
